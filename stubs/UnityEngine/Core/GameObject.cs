// Stand-in for UnityEngine.GameObject (Unity engine): components by class or interface, the active state
// that fires Awake/OnEnable/OnDisable, tags, layers and the scene it belongs to.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityStandIn;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> ComponentList = new List<Component>();
        internal bool m_ActiveSelf = true;
        internal int m_SceneHandle;
        internal bool m_IsAsset;
        Transform m_Transform;

        public GameObject(string name) : this(name, Array.Empty<Type>()) { }

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            m_IsAsset = Assets.CreatingAsset;
            m_SceneHandle = SceneRegistry.CurrentSceneHandle;
            var wantsRect = components.Any(t => typeof(RectTransform).IsAssignableFrom(t));
            m_Transform = wantsRect ? new RectTransform() : new Transform();
            m_Transform.m_GameObject = this;
            ComponentList.Add(m_Transform);
            if (!m_IsAsset)
            {
                SceneRegistry.AddRoot(this);
            }
            foreach (var type in components)
            {
                if (!typeof(Transform).IsAssignableFrom(type))
                {
                    AddComponent(type);
                }
            }
        }

        public Transform transform => m_Transform;
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted as a tag and any int as a layer here; Unity throws for a tag not
        /// defined in the project and rejects a layer outside 0 to 31.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public bool activeSelf => m_ActiveSelf;
        public bool activeInHierarchy => !m_Destroyed && !m_IsAsset && m_ActiveSelf &&
            (m_Transform.parent == null || m_Transform.parent.gameObject.activeInHierarchy);

        public SceneManagement.Scene scene => new SceneManagement.Scene(m_SceneHandle);

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (var required in RequiredTypes(type))
            {
                if (GetComponent(required) == null)
                {
                    AddComponent(required);
                }
            }
            if (typeof(RectTransform).IsAssignableFrom(type))
            {
                if (!(m_Transform is RectTransform))
                {
                    ReplaceTransform(new RectTransform());
                }
                return m_Transform;
            }
            var component = (Component)Activator.CreateInstance(type, true);
            AttachComponent(component);
            if (activeInHierarchy)
            {
                Lifecycle.Activate(new[] { component });
            }
            return component;
        }

        internal void AttachComponent(Component component)
        {
            component.m_GameObject = this;
            ComponentList.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                PlayerLoop.Register(behaviour);
            }
        }

        internal void ReplaceTransform(Transform replacement)
        {
            var old = m_Transform;
            replacement.m_GameObject = this;
            replacement.CopyFrom(old);
            ComponentList[ComponentList.IndexOf(old)] = replacement;
            m_Transform = replacement;
        }

        static IEnumerable<Type> RequiredTypes(Type type)
        {
            foreach (var attribute in type.GetCustomAttributes<RequireComponent>(true))
            {
                // Only m_Type0 and m_Type1 are read; Unity's RequireComponent can name up to three
                // types and adds each one that is missing.
                foreach (var required in new[] { attribute.m_Type0, attribute.m_Type1 })
                {
                    if (required != null)
                    {
                        yield return required;
                    }
                }
            }
        }

        public Component GetComponent(Type type) =>
            ComponentList.FirstOrDefault(c => type.IsInstanceOfType(c) && IsAlive(c));

        public T GetComponent<T>() => ComponentList.OfType<T>().FirstOrDefault(c => IsAlive(c as Object));

        public bool TryGetComponent<T>(out T component)
        {
            component = GetComponent<T>();
            return component != null;
        }

        public T[] GetComponents<T>() => ComponentList.OfType<T>().Where(c => IsAlive(c as Object)).ToArray();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) =>
            GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var result = new List<T>();
            CollectInChildren(this, includeInactive, result);
            return result.ToArray();
        }

        static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> result)
        {
            if (!includeInactive && !go.activeInHierarchy)
            {
                return;
            }
            result.AddRange(go.GetComponents<T>());
            foreach (var child in go.m_Transform.Children.ToList())
            {
                CollectInChildren(child.gameObject, includeInactive, result);
            }
        }

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive)
        {
            for (var t = m_Transform; t != null; t = t.parent)
            {
                if (!includeInactive && !t.gameObject.activeInHierarchy)
                {
                    continue;
                }
                var found = t.gameObject.GetComponent<T>();
                if (found != null)
                {
                    return found;
                }
            }
            return default;
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed)
            {
                return;
            }
            if (value)
            {
                m_ActiveSelf = true;
                if (activeInHierarchy)
                {
                    Lifecycle.Activate(Lifecycle.ComponentsInTree(this));
                }
            }
            else
            {
                var wasActive = activeInHierarchy;
                var components = wasActive ? Lifecycle.ComponentsInTree(this) : new List<Component>();
                m_ActiveSelf = false;
                Lifecycle.Deactivate(components);
            }
        }

        internal void MoveToScene(int handle)
        {
            foreach (var t in Lifecycle.TransformsInTree(this))
            {
                t.gameObject.m_SceneHandle = handle;
            }
            SceneRegistry.RemoveRoot(this);
            SceneRegistry.AddRoot(this);
        }
    }
}
