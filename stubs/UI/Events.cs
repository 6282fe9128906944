// Stand-in for UnityEngine.Events (Unity engine): UnityAction and UnityEvent, which invoke their runtime listeners.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    [Serializable]
    public abstract class UnityEventBase
    {
        [NonSerialized] List<Delegate> m_Listeners;

        public void RemoveAllListeners() => m_Listeners?.Clear();

        internal void AddCall(Delegate call) => (m_Listeners ??= new List<Delegate>()).Add(call);
        internal void RemoveCall(Delegate call) => m_Listeners?.Remove(call);

        // A copy of the listeners, so one may remove itself while they run.
        internal List<Delegate> Listeners() => m_Listeners == null ? new List<Delegate>() : new List<Delegate>(m_Listeners);
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public UnityEvent() { }
        public void AddListener(UnityAction call) => AddCall(call);
        public void RemoveListener(UnityAction call) => RemoveCall(call);

        /// <summary>
        /// Only listeners added at runtime are called; Unity's UnityEvent also calls the persistent
        /// listeners set in the Inspector, which this stub never holds.
        /// </summary>
        public void Invoke()
        {
            foreach (UnityAction call in Listeners())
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

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in Listeners())
            {
                call(arg0);
            }
        }
    }
}
