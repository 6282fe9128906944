// Stand-in for UnityEngine.Component, Behaviour and MonoBehaviour (Unity engine): component lookups through
// the GameObject, enabled firing OnEnable/OnDisable, coroutines and Invoke by method name.
using System;
using System.Collections;
using UnityStandIn;

namespace UnityEngine
{
    /// <summary>
    /// The name setter does nothing when the component has no GameObject; in Unity every live
    /// component has one.
    /// </summary>
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;
        public Transform transform => m_GameObject?.transform;

        public override string name
        {
            get => m_GameObject != null ? m_GameObject.name : base.name;
            set
            {
                if (m_GameObject != null)
                {
                    m_GameObject.name = value;
                }
            }
        }

        public T GetComponent<T>() => m_GameObject.GetComponent<T>();
        public bool TryGetComponent<T>(out T component) => m_GameObject.TryGetComponent(out component);
        public T[] GetComponents<T>() => m_GameObject.GetComponents<T>();
        public T GetComponentInChildren<T>() => m_GameObject.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => m_GameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>() => m_GameObject.GetComponentsInChildren<T>();
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_GameObject.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>() => m_GameObject.GetComponentInParent<T>();
        public T GetComponentInParent<T>(bool includeInactive) => m_GameObject.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        [SerializeField]
        internal bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value)
                {
                    return;
                }
                m_Enabled = value;
                if (m_GameObject != null && m_GameObject.activeInHierarchy && !m_Destroyed)
                {
                    if (value)
                    {
                        Lifecycle.Activate(new Component[] { this });
                    }
                    else
                    {
                        if (this is MonoBehaviour behaviour && behaviour.m_IsEnabledNow)
                        {
                            Lifecycle.Disable(behaviour);
                        }
                    }
                }
            }
        }

        public bool isActiveAndEnabled => m_Enabled && !m_Destroyed && m_GameObject != null && m_GameObject.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_Started;
        internal bool m_IsEnabledNow;

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (!isActiveAndEnabled && !(m_GameObject != null && m_GameObject.activeInHierarchy))
            {
                Debug.LogError($"Coroutine couldn't be started because the the game object '{name}' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine, null);
        }

        public Coroutine StartCoroutine(string methodName)
        {
            var method = GetType().GetMethod(methodName,
                System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
            // Unlike the IEnumerator overload above and Unity, this overload makes no check that
            // the GameObject is active before it starts the routine.
            return Coroutines.Start(this, (IEnumerator)method.Invoke(this, null), methodName);
        }

        public void StopCoroutine(Coroutine routine) => Coroutines.Stop(routine);
        public void StopCoroutine(string methodName) => Coroutines.StopByName(this, methodName);
        public void StopAllCoroutines() => Coroutines.StopAll(this);

        public void Invoke(string methodName, float time) => PlayerLoop.ScheduleInvoke(this, methodName, time);
        public void CancelInvoke(string methodName) => PlayerLoop.CancelInvoke(this, methodName);
    }
}
