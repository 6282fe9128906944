// Stand-in for the Unity Input System actions (com.unity.inputsystem): InputAction with its bindings, action maps,
// the action asset and the values handed to action callbacks and PlayerInput messages.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    internal enum ActionPhase { Started, Performed, Canceled }

    // A pass-through action performs on every change without going through Started first.
    internal enum InputActionType { Value, Button, PassThrough }

    [Serializable]
    public sealed class InputAction
    {
        // Binding paths separated by ';', e.g. "<Keyboard>/escape". A path prefixed "up:", "down:", "left:" or
        // "right:" is a part of a 2D vector composite, which makes the action's value a Vector2.
        [SerializeField] string m_Name;
        [SerializeField] string m_Binding;
        [SerializeField] InputActionType m_Type = InputActionType.Button;

        [NonSerialized] bool m_Enabled;
        [NonSerialized] bool m_Actuated;
        [NonSerialized] object m_Value;
        [NonSerialized] string m_ParsedBinding;
        [NonSerialized] List<(Vector2 direction, string path)> m_Parts;

        internal event Action<CallbackContext> Triggered;

        InputAction() { }

        internal InputAction(string name, string binding)
        {
            m_Name = name;
            m_Binding = binding;
        }

        internal string Name => m_Name ?? "";
        public bool enabled => m_Enabled;

        public void Enable()
        {
            if (m_Enabled)
            {
                return;
            }
            m_Enabled = true;
            InputRuntime.EnabledActions.Add(this);
        }

        public void Disable()
        {
            if (!m_Enabled)
            {
                return;
            }
            m_Enabled = false;
            InputRuntime.EnabledActions.Remove(this);
            if (m_Actuated)
            {
                m_Actuated = false;
                m_Value = IsVector ? (object)Vector2.zero : 0f;
                Notify(ActionPhase.Canceled);
            }
        }

        List<(Vector2 direction, string path)> Parts()
        {
            if (m_Parts == null || m_ParsedBinding != m_Binding)
            {
                m_ParsedBinding = m_Binding;
                m_Parts = new List<(Vector2, string)>();
                foreach (var entry in (m_Binding ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
                {
                    var colon = entry.IndexOf(':');
                    var part = colon < 0 ? "" : entry.Substring(0, colon).ToLowerInvariant();
                    var path = colon < 0 ? entry : entry.Substring(colon + 1).Trim();
                    var direction = part switch
                    {
                        "up" => Vector2.up,
                        "down" => new Vector2(0f, -1f),
                        "left" => new Vector2(-1f, 0f),
                        "right" => Vector2.right,
                        _ => Vector2.zero
                    };
                    m_Parts.Add((direction, path));
                }
            }
            return m_Parts;
        }

        internal bool IsVector => Parts().Any(p => p.direction != Vector2.zero);

        internal bool Binds(ButtonControl control) => Parts().Any(p => InputRuntime.Resolve(p.path) == control);

        internal void Refresh()
        {
            if (!m_Enabled)
            {
                return;
            }
            object value;
            bool actuated;
            if (IsVector)
            {
                var v = Vector2.zero;
                foreach (var (direction, path) in Parts())
                {
                    if (InputRuntime.Resolve(path)?.isPressed == true)
                    {
                        v += direction;
                    }
                }
                var length = InputRuntime.Magnitude(v);
                if (length > 1f)
                {
                    v /= length;
                }
                actuated = v != Vector2.zero;
                value = v;
            }
            else
            {
                actuated = Parts().Any(p => InputRuntime.Resolve(p.path)?.isPressed == true);
                value = actuated ? 1f : 0f;
            }

            if (actuated)
            {
                var wasActuated = m_Actuated;
                if (wasActuated && Equals(value, m_Value))
                {
                    return;
                }
                m_Actuated = true;
                m_Value = value;
                if (!wasActuated && m_Type != InputActionType.PassThrough)
                {
                    Notify(ActionPhase.Started);
                }
                if (m_Enabled)
                {
                    Notify(ActionPhase.Performed);
                }
            }
            else if (m_Actuated)
            {
                m_Actuated = false;
                m_Value = value;
                Notify(ActionPhase.Canceled);
            }
        }

        void Notify(ActionPhase phase) => Triggered?.Invoke(new CallbackContext(this, phase, m_Value));

        public struct CallbackContext
        {
            internal readonly InputAction Action;
            internal readonly ActionPhase Phase;
            internal readonly object Value;

            internal CallbackContext(InputAction action, ActionPhase phase, object value)
            {
                Action = action;
                Phase = phase;
                Value = value;
            }

            public bool started => Phase == ActionPhase.Started;

            /// <summary>
            /// The threshold is fixed at 0.5, Unity's default button press point; Unity reads it
            /// from the input settings, so a changed press point has no effect here.
            /// </summary>
            public bool ReadValueAsButton() => InputRuntime.Magnitude(Value) >= 0.5f;
        }
    }

    [Serializable]
    public sealed class InputActionMap
    {
        [SerializeField] string m_Name;
        [SerializeField] List<InputAction> m_Actions = new List<InputAction>();

        InputActionMap() { }

        internal InputActionMap(string name, params InputAction[] actions)
        {
            m_Name = name;
            m_Actions.AddRange(actions);
        }

        internal string Name => m_Name ?? "";
        public IReadOnlyList<InputAction> actions => m_Actions ?? (m_Actions = new List<InputAction>());
    }

    public class InputActionAsset : ScriptableObject
    {
        [SerializeField] List<InputActionMap> m_ActionMaps = new List<InputActionMap>();

        internal IEnumerable<InputActionMap> Maps => m_ActionMaps ?? Enumerable.Empty<InputActionMap>();
        internal IEnumerable<InputAction> AllActions => Maps.Where(m => m != null).SelectMany(m => m.actions).Where(a => a != null);

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            // Only map names are compared, ignoring case; Unity's FindActionMap also accepts the
            // map's ID, which this stub never matches.
            var map = Maps.FirstOrDefault(m => m != null && string.Equals(m.Name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (map == null && throwIfNotFound)
            {
                throw new ArgumentException($"Cannot find action map '{nameOrId}' in '{this}'", nameof(nameOrId));
            }
            return map;
        }

        // The actions PlayerInput uses when no asset is assigned: the names src handles
        // (OnMove, OnCancel, OnClickEvent) and the keys the host can press.
        internal static InputActionAsset CreateDefault()
        {
            var asset = CreateInstance<InputActionAsset>();
            asset.name = "DefaultInputActions";
            asset.m_ActionMaps.Add(new InputActionMap("Player",
                new InputAction("Move",
                    "up:<Keyboard>/w;up:<Keyboard>/upArrow;down:<Keyboard>/s;down:<Keyboard>/downArrow;" +
                    "left:<Keyboard>/a;left:<Keyboard>/leftArrow;right:<Keyboard>/d;right:<Keyboard>/rightArrow"),
                new InputAction("ClickEvent", "<Mouse>/leftButton")));
            asset.m_ActionMaps.Add(new InputActionMap("UI",
                new InputAction("Cancel", "<Keyboard>/escape")));
            return asset;
        }
    }

    public class InputValue
    {
        readonly object m_Value;

        internal InputValue(object value) { m_Value = value; }

        public TValue Get<TValue>() where TValue : struct
        {
            if (m_Value is TValue value)
            {
                return value;
            }
            // A value of another type gives its magnitude for float and default for any other
            // type, where Unity's Get throws InvalidOperationException when the bound control or
            // composite yields a different value type, for example float from a 2D vector
            // composite.
            if (typeof(TValue) == typeof(float))
            {
                return (TValue)(object)InputRuntime.Magnitude(m_Value);
            }
            return default;
        }
    }
}
