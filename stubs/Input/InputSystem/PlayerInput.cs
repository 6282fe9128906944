// Stand-in for UnityEngine.InputSystem.PlayerInput (com.unity.inputsystem): enables its actions while enabled and,
// as in "Send Messages" mode, calls On<ActionName> on the components of its GameObject, passing an InputValue or an
// InputAction.CallbackContext according to the handler's parameter type.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityStandIn;

namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        static readonly List<PlayerInput> s_All = new List<PlayerInput>();
        static readonly Dictionary<(Type, string), MethodInfo> s_Handlers = new Dictionary<(Type, string), MethodInfo>();

        [SerializeField] InputActionAsset m_Actions = null;

        InputActionAsset m_DefaultActions;
        InputActionAsset m_EnabledActions;

        public static IReadOnlyList<PlayerInput> all => s_All;

        public InputActionAsset actions
        {
            get
            {
                if (m_Actions != null)
                {
                    return m_Actions;
                }
                // With no asset assigned this falls back to a default set, where Unity's actions
                // property is null.
                return m_DefaultActions ?? (m_DefaultActions = InputActionAsset.CreateDefault());
            }
        }

        void OnEnable()
        {
            s_All.Add(this);
            m_EnabledActions = actions;
            foreach (var action in m_EnabledActions.AllActions.ToList())
            {
                action.Triggered += OnActionTriggered;
                action.Enable();
            }
        }

        void OnDisable()
        {
            s_All.Remove(this);
            if (m_EnabledActions == null)
            {
                return;
            }
            foreach (var action in m_EnabledActions.AllActions.ToList())
            {
                action.Triggered -= OnActionTriggered;
                action.Disable();
            }
            m_EnabledActions = null;
        }

        void OnActionTriggered(InputAction.CallbackContext context)
        {
            if (!this || !isActiveAndEnabled)
            {
                return;
            }
            var message = "On" + context.Action.Name.Replace(" ", "");
            foreach (var component in GetComponents<MonoBehaviour>())
            {
                if (!component)
                {
                    continue;
                }
                var handler = FindHandler(component.GetType(), message);
                if (handler == null)
                {
                    continue;
                }
                var parameters = handler.GetParameters();
                object[] args;
                if (parameters.Length == 0)
                {
                    if (context.Phase != ActionPhase.Performed)
                    {
                        continue;
                    }
                    args = null;
                }
                else if (parameters[0].ParameterType == typeof(InputAction.CallbackContext))
                {
                    args = new object[] { context };
                }
                else
                {
                    // Messages go out when the action performs, and for value actions also when they go back to rest.
                    var send = context.Phase == ActionPhase.Performed ||
                               (context.Phase == ActionPhase.Canceled && context.Action.IsVector);
                    if (!send)
                    {
                        continue;
                    }
                    args = new object[] { new InputValue(context.Value) };
                }
                Messages.Guard(() => handler.Invoke(component, args));
            }
        }

        static MethodInfo FindHandler(Type type, string name)
        {
            if (!s_Handlers.TryGetValue((type, name), out var method))
            {
                for (var t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && !m.IsGenericMethod && AcceptsInput(m.GetParameters()));
                }
                s_Handlers[(type, name)] = method;
            }
            return method;
        }

        static bool AcceptsInput(ParameterInfo[] parameters) =>
            parameters.Length == 0 ||
            (parameters.Length == 1 && (parameters[0].ParameterType == typeof(InputValue) ||
                                        parameters[0].ParameterType == typeof(InputAction.CallbackContext)));
    }
}
