// Stand-in for the Unity engine's player loop (Unity engine internals): the host calls Step once a frame.
// It runs Start, FixedUpdate, Update, Invoke, coroutines, LateUpdate and end-of-frame destruction, calls the
// Unity message methods in [DefaultExecutionOrder] order, and pumps the main-thread SynchronizationContext
// that async methods return to.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
    /// <summary>
    /// Keeps every registered behaviour in one list. The list is re-sorted by execution order, and
    /// cleared of destroyed entries, only when a registration or destruction marks it dirty. Step
    /// drives each phase over a copy of that list, so handlers may add or destroy objects mid-pass.
    /// Destroys and Invokes are time-stamped lists drained once Time.time reaches them. Messages
    /// finds methods by reflection and caches the lookups. Lifecycle sends Awake, OnEnable and
    /// OnDisable across a hierarchy.
    /// </summary>
    public static class PlayerLoop
    {
        public static event Action EarlyUpdate;
        public static event Action PreLateUpdate;
        public static event Action PostLateUpdate;

        public const float FixedDeltaTime = 0.02f;

        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static bool s_BehavioursDirty;
        static readonly List<(Object target, float time)> s_Destroys = new List<(Object, float)>();
        static readonly List<(MonoBehaviour target, string method, float time)> s_Invokes = new List<(MonoBehaviour, string, float)>();
        static float s_FixedAccumulator;

        public static MainThreadContext Context { get; } = new MainThreadContext();
        public static bool QuitRequested { get; set; }

        public static void Initialize(params Assembly[] gameAssemblies)
        {
            SynchronizationContext.SetSynchronizationContext(Context);
            s_GameAssemblies = gameAssemblies;
            RunInitializers(false);
        }

        static Assembly[] s_GameAssemblies = Array.Empty<Assembly>();
        static bool s_RanAfterSceneLoad;

        internal static void AfterSceneLoaded()
        {
            if (!s_RanAfterSceneLoad)
            {
                s_RanAfterSceneLoad = true;
                RunInitializers(true);
            }
        }

        static void RunInitializers(bool afterSceneLoad)
        {
            foreach (var assembly in s_GameAssemblies)
            {
                foreach (var type in assembly.GetTypes())
                {
                    foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var attribute = method.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (attribute != null && (attribute.loadType == RuntimeInitializeLoadType.AfterSceneLoad) == afterSceneLoad)
                        {
                            Messages.Guard(() => method.Invoke(null, null));
                        }
                    }
                }
            }
        }

        internal static void Register(MonoBehaviour behaviour)
        {
            s_Behaviours.Add(behaviour);
            s_BehavioursDirty = true;
        }

        static List<MonoBehaviour> Behaviours()
        {
            if (s_BehavioursDirty)
            {
                s_Behaviours.RemoveAll(b => b.m_Destroyed);
                var sorted = s_Behaviours.OrderBy(Messages.ExecutionOrder).ToList();
                s_Behaviours.Clear();
                s_Behaviours.AddRange(sorted);
                s_BehavioursDirty = false;
            }
            return s_Behaviours.ToList();
        }

        public static void Step(float deltaTime)
        {
            Time.Advance(deltaTime);
            EarlyUpdate?.Invoke();
            SceneRegistry.TickLoads();
            RunStarts();
            s_FixedAccumulator += Time.deltaTime;
            // At most five FixedUpdate steps run per frame, and any leftover beyond one step is
            // then dropped. Unity bounds the catch-up by Time.maximumDeltaTime instead.
            for (var i = 0; i < 5 && s_FixedAccumulator >= FixedDeltaTime; i++)
            {
                s_FixedAccumulator -= FixedDeltaTime;
                CallAll("FixedUpdate");
                Triggers.Simulate();
            }
            s_FixedAccumulator = Math.Min(s_FixedAccumulator, FixedDeltaTime);
            CallAll("Update");
            Context.Pump();
            RunInvokes();
            Coroutines.ResumeFrame();
            PreLateUpdate?.Invoke();
            CallAll("LateUpdate");
            RunDestroys();
            SceneRegistry.ActivatePendingLoads();
            PostLateUpdate?.Invoke();
        }

        static void RunStarts()
        {
            foreach (var behaviour in Behaviours())
            {
                if (!behaviour.m_Started && behaviour.isActiveAndEnabled)
                {
                    behaviour.m_Started = true;
                    var result = Messages.Call(behaviour, "Start");
                    if (result is IEnumerator routine && behaviour)
                    {
                        Coroutines.Start(behaviour, routine, "Start");
                    }
                }
            }
        }

        static void CallAll(string message)
        {
            foreach (var behaviour in Behaviours())
            {
                if (behaviour.m_Started && behaviour.isActiveAndEnabled && Messages.Has(behaviour.GetType(), message))
                {
                    Messages.Call(behaviour, message);
                }
            }
        }

        static void SendToAll(string message)
        {
            foreach (var behaviour in Behaviours())
            {
                if (!behaviour.m_Destroyed && Messages.Has(behaviour.GetType(), message))
                {
                    Messages.Call(behaviour, message);
                }
            }
        }

        internal static void ScheduleDestroy(Object target, float delay)
        {
            if (!s_Destroys.Any(d => ReferenceEquals(d.target, target)))
            {
                s_Destroys.Add((target, Time.time + delay));
            }
        }

        static void RunDestroys()
        {
            var due = s_Destroys.Where(d => d.time <= Time.time).ToList();
            s_Destroys.RemoveAll(d => d.time <= Time.time);
            foreach (var (target, _) in due)
            {
                if (Object.IsAlive(target))
                {
                    DestroyNow(target);
                }
            }
        }

        internal static void DestroyNow(Object target)
        {
            switch (target)
            {
                case GameObject go:
                    var tree = Lifecycle.TransformsInTree(go);
                    var components = go.activeInHierarchy ? Lifecycle.ComponentsInTree(go) : new List<Component>();
                    Lifecycle.Deactivate(components);
                    foreach (var t in tree)
                    {
                        foreach (var c in t.gameObject.ComponentList.ToList())
                        {
                            DestroyComponent(c, false);
                        }
                        t.gameObject.m_Destroyed = true;
                    }
                    if (go.transform.parent != null)
                    {
                        go.transform.parent.Children.Remove(go.transform);
                    }
                    else
                    {
                        SceneRegistry.RemoveRoot(go);
                    }
                    break;
                case Transform transform:
                    Debug.LogError("Destroying the transform component is not permitted.");
                    break;
                case Component component:
                    DestroyComponent(component, true);
                    component.gameObject.ComponentList.Remove(component);
                    break;
                case ScriptableObject so:
                    Messages.Call(so, "OnDisable");
                    Messages.Call(so, "OnDestroy");
                    so.m_Destroyed = true;
                    ScriptableObject.Loaded.Remove(so);
                    break;
                default:
                    target.m_Destroyed = true;
                    break;
            }
        }

        static void DestroyComponent(Component component, bool alone)
        {
            if (component is MonoBehaviour behaviour)
            {
                if (alone && behaviour.m_IsEnabledNow)
                {
                    Lifecycle.Disable(behaviour);
                }
                Coroutines.StopAll(behaviour);
                if (behaviour.m_Awoken)
                {
                    Messages.Call(behaviour, "OnDestroy");
                }
                s_BehavioursDirty = true;
            }
            component.m_Destroyed = true;
        }

        internal static void ScheduleInvoke(MonoBehaviour target, string method, float delay) =>
            s_Invokes.Add((target, method, Time.time + delay));

        internal static void CancelInvoke(MonoBehaviour target, string method) =>
            s_Invokes.RemoveAll(i => ReferenceEquals(i.target, target) && (method == null || i.method == method));

        static void RunInvokes()
        {
            var due = s_Invokes.Where(i => i.time <= Time.time).ToList();
            s_Invokes.RemoveAll(i => i.time <= Time.time);
            foreach (var (target, method, _) in due)
            {
                if (target && target.gameObject.activeInHierarchy)
                {
                    Messages.Call(target, method);
                }
            }
        }

        public static void Quit()
        {
            Application.RaiseQuitting();
            SendToAll("OnApplicationQuit");
        }
    }

    public sealed class MainThreadContext : SynchronizationContext
    {
        readonly Queue<(SendOrPostCallback callback, object state)> m_Queue = new Queue<(SendOrPostCallback, object)>();

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (m_Queue)
            {
                m_Queue.Enqueue((d, state));
            }
        }

        /// <summary>
        /// Runs the callback at once on whatever thread calls it. Unity runs it inline only on the
        /// main thread, and otherwise queues it and blocks until the main thread has run it.
        /// </summary>
        public override void Send(SendOrPostCallback d, object state) => d(state);

        public void Pump()
        {
            int count;
            lock (m_Queue)
            {
                count = m_Queue.Count;
            }
            for (var i = 0; i < count; i++)
            {
                (SendOrPostCallback callback, object state) item;
                lock (m_Queue)
                {
                    item = m_Queue.Dequeue();
                }
                Messages.Guard(() => item.callback(item.state));
            }
        }
    }

    // Calls the Unity message methods (Awake, Start, Update...) found by name, private ones of base classes too,
    // and logs what they throw as Unity does.
    public static class Messages
    {
        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();

        static MethodInfo Find(Type type, string name)
        {
            if (!s_Methods.TryGetValue((type, name), out var method))
            {
                for (var t = type; t != null && method == null; t = t.BaseType)
                {
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == name && !m.IsGenericMethod && m.GetParameters().Length <= 1);
                }
                s_Methods[(type, name)] = method;
            }
            return method;
        }

        public static bool Has(Type type, string name) => Find(type, name) != null;

        public static int ExecutionOrder(Object target) =>
            target.GetType().GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;

        // A message with one parameter gets the argument given, else its default value.
        public static object Call(Object target, string name, object argument = null)
        {
            var method = Find(target.GetType(), name);
            if (method == null)
            {
                return null;
            }
            var callArgs = method.GetParameters().Length == 0 ? null : new object[] { argument };
            object result = null;
            Guard(() => result = method.Invoke(target, callArgs));
            return result;
        }

        public static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                Debug.LogException(e.InnerException);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }
    }

    // Awake/OnEnable/OnDisable as objects become active or inactive in the hierarchy.
    public static class Lifecycle
    {
        public static List<Transform> TransformsInTree(GameObject root)
        {
            var result = new List<Transform>();
            void Walk(Transform t)
            {
                result.Add(t);
                foreach (var child in t.Children.ToList())
                {
                    Walk(child);
                }
            }
            Walk(root.transform);
            return result;
        }

        public static List<Component> ComponentsInTree(GameObject root) =>
            TransformsInTree(root).SelectMany(t => t.gameObject.ComponentList.ToList()).ToList();

        public static void Activate(IEnumerable<Component> components)
        {
            foreach (var component in components.OrderBy(Messages.ExecutionOrder).ToList())
            {
                if (!(component is MonoBehaviour behaviour) || behaviour.m_Destroyed || !behaviour.gameObject.activeInHierarchy)
                {
                    continue;
                }
                if (!behaviour.m_Awoken)
                {
                    behaviour.m_Awoken = true;
                    Messages.Call(behaviour, "Awake");
                }
                if (behaviour.m_Enabled && !behaviour.m_IsEnabledNow && !behaviour.m_Destroyed && behaviour.gameObject.activeInHierarchy)
                {
                    behaviour.m_IsEnabledNow = true;
                    Messages.Call(behaviour, "OnEnable");
                }
            }
        }

        public static void Deactivate(IEnumerable<Component> components)
        {
            foreach (var component in components)
            {
                if (component is MonoBehaviour behaviour)
                {
                    Coroutines.StopAll(behaviour);
                    if (behaviour.m_IsEnabledNow)
                    {
                        Disable(behaviour);
                    }
                }
            }
        }

        public static void Disable(MonoBehaviour behaviour)
        {
            behaviour.m_IsEnabledNow = false;
            Messages.Call(behaviour, "OnDisable");
        }

        internal static void HierarchyActiveChanged(GameObject go, bool wasActive)
        {
            var isActive = go.activeInHierarchy;
            if (isActive && !wasActive)
            {
                Activate(ComponentsInTree(go));
            }
            else if (wasActive && !isActive)
            {
                Deactivate(ComponentsInTree(go));
            }
        }
    }
}
