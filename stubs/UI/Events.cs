// Stand-in for UnityEngine.Events (Unity engine): UnityAction and UnityEvent, whose serialized persistent calls run (by reflection) before the runtime listeners.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityStandIn;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        [SerializeField] internal List<PersistentCall> m_PersistentCalls = new List<PersistentCall>();
        [NonSerialized] List<Delegate> m_Listeners;

        public void RemoveAllListeners() => m_Listeners?.Clear();

        internal void AddCall(Delegate call) => (m_Listeners ??= new List<Delegate>()).Add(call);
        internal void RemoveCall(Delegate call) => m_Listeners?.Remove(call);

        // Runs the persistent calls, then hands back a copy of the runtime listeners, so one may remove itself.
        internal List<Delegate> RunPersistent(object[] args)
        {
            if (m_PersistentCalls != null)
            {
                foreach (var call in m_PersistentCalls.ToList())
                {
                    call?.Invoke(args);
                }
            }
            return m_Listeners == null ? new List<Delegate>() : new List<Delegate>(m_Listeners);
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);

        public void Invoke()
        {
            foreach (UnityAction call in RunPersistent(Array.Empty<object>()))
            {
                call();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction<T0> call) => AddCall(call);
        public void RemoveListener(UnityAction<T0> call) => RemoveCall(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in RunPersistent(new object[] { arg0 }))
            {
                call(arg0);
            }
        }
    }
}

namespace UnityStandIn
{
    // What a persistent call passes: nothing, the event's own arguments, or one of the stored arguments.
    public enum PersistentCallMode { Void, EventDefined, Object, Int, Float, String, Bool }

    // A listener wired in a scene or prefab: a method, by name, on a target object.
    [Serializable]
    public class PersistentCall
    {
        public UnityEngine.Object m_Target;
        public string m_MethodName;
        public PersistentCallMode m_Mode;
        public UnityEngine.Object m_ObjectArgument;
        public int m_IntArgument;
        public float m_FloatArgument;
        public string m_StringArgument;
        public bool m_BoolArgument;

        // Host hook: wires a persistent call into an event built in code (it survives Instantiate).
        public static PersistentCall AddTo(UnityEngine.Events.UnityEventBase unityEvent, UnityEngine.Object target, string methodName,
            PersistentCallMode mode = PersistentCallMode.Void)
        {
            var call = new PersistentCall { m_Target = target, m_MethodName = methodName, m_Mode = mode };
            (unityEvent.m_PersistentCalls ??= new List<PersistentCall>()).Add(call);
            return call;
        }

        internal void Invoke(object[] eventArgs)
        {
            if (m_Target == null || string.IsNullOrEmpty(m_MethodName))
            {
                return;
            }
            var args = m_Mode switch
            {
                PersistentCallMode.Void => Array.Empty<object>(),
                PersistentCallMode.EventDefined => eventArgs,
                PersistentCallMode.Object => new object[] { m_ObjectArgument == null ? null : m_ObjectArgument },
                PersistentCallMode.Int => new object[] { m_IntArgument },
                PersistentCallMode.Float => new object[] { m_FloatArgument },
                PersistentCallMode.String => new object[] { m_StringArgument },
                _ => new object[] { m_BoolArgument },
            };
            var method = FindMethod(m_Target.GetType(), args);
            if (method == null)
            {
                UnityEngine.Debug.LogError($"Persistent call: no method {m_MethodName} taking ({string.Join(", ", args.Select(a => a?.GetType().Name ?? "null"))}) on {m_Target}");
                return;
            }
            try
            {
                method.Invoke(m_Target, args);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        MethodInfo FindMethod(Type type, object[] args)
        {
            for (var t = type; t != null; t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    var ps = m.GetParameters();
                    if (m.Name == m_MethodName && !m.IsGenericMethod && ps.Length == args.Length &&
                        ps.Select((p, i) => args[i] == null ? !p.ParameterType.IsValueType : p.ParameterType.IsInstanceOfType(args[i])).All(ok => ok))
                    {
                        return m;
                    }
                }
            }
            return null;
        }
    }
}
