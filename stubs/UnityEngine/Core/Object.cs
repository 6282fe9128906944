// Stand-in for UnityEngine.Object (Unity engine): names, destroyed-equals-null, Destroy at the end of the frame,
// Instantiate by cloning, DontDestroyOnLoad and the Find* queries over the loaded scenes.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityStandIn;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId;
        internal readonly int m_InstanceId = ++s_NextId;
        internal bool m_Destroyed;
        string m_Name = "";

        public virtual string name
        {
            get => m_Name;
            set => m_Name = value ?? "";
        }

        public HideFlags hideFlags { get; set; }

        public EntityId GetEntityId() => new EntityId(m_InstanceId);

        public override string ToString() => IsAlive(this) ? $"{name} ({GetType().FullName})" : "null";
        public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive(this);
        public override int GetHashCode() => m_InstanceId;

        internal static bool IsAlive(Object o) => !ReferenceEquals(o, null) && !o.m_Destroyed;

        public static bool operator ==(Object a, Object b)
        {
            var aAlive = IsAlive(a);
            var bAlive = IsAlive(b);
            if (!aAlive || !bAlive)
            {
                return aAlive == bAlive;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => IsAlive(o);

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj))
            {
                return;
            }
            PlayerLoop.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsAlive(obj))
            {
                PlayerLoop.DestroyNow(obj);
            }
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                // The whole tree from its root is moved even when the target is a child; Unity's
                // DontDestroyOnLoad only works for root GameObjects and components on them.
                go.transform.root.gameObject.MoveToScene(SceneRegistry.DontDestroyOnLoadScene);
            }
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, false, null, null);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => Instantiate(original, parent, false);

        public static T Instantiate<T>(T original, Transform parent, bool instantiateInWorldSpace) where T : Object =>
            (T)Cloner.Instantiate(original, parent, instantiateInWorldSpace, null, null);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object =>
            (T)Cloner.Instantiate(original, null, true, position, rotation);

        public static T FindAnyObjectByType<T>() where T : Object => FindAnyObjectByType<T>(FindObjectsInactive.Exclude);

        public static T FindAnyObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object =>
            FindAll<T>(findObjectsInactive == FindObjectsInactive.Include).FirstOrDefault();

        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive) where T : Object =>
            FindAll<T>(findObjectsInactive == FindObjectsInactive.Include).ToArray();

        /// <summary>
        /// sortMode is ignored, so results keep scene order; Unity sorts them by instance ID when
        /// asked for FindObjectsSortMode.InstanceID.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object =>
            FindObjectsByType<T>(findObjectsInactive);

        static IEnumerable<T> FindAll<T>(bool includeInactive) where T : Object
        {
            foreach (var go in SceneRegistry.AllSceneObjects())
            {
                if (!includeInactive && !go.activeInHierarchy)
                {
                    continue;
                }
                if (go is T asT)
                {
                    yield return asT;
                    continue;
                }
                foreach (var c in go.ComponentList)
                {
                    if (c is T t && IsAlive(c))
                    {
                        yield return t;
                    }
                }
            }
            if (typeof(ScriptableObject).IsAssignableFrom(typeof(T)))
            {
                foreach (var so in ScriptableObject.Loaded.ToList())
                {
                    if (so is T t && IsAlive(so))
                    {
                        yield return t;
                    }
                }
            }
        }
    }
}
