// Stand-in for UnityEngine.EventSystems (Unity UI package): UIBehaviour, event data, handler interfaces, ExecuteEvents, EventTrigger (its pointer-enter and pointer-exit entries) and the EventSystem with its host-fed raycast and the arrow keys' Move on the selected object.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;
using UnityStandIn;

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void OnRectTransformDimensionsChange() { }
    }

    public interface IEventSystemHandler { }
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
    public interface ISubmitHandler : IEventSystemHandler { void OnSubmit(BaseEventData eventData); }
    public interface IMoveHandler : IEventSystemHandler { void OnMove(AxisEventData eventData); }

    public enum MoveDirection { Left = 0, Up = 1, Right = 2, Down = 3, None = 4 }

    public class BaseEventData
    {
        internal BaseEventData() { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left = 0, Right = 1 }

        public PointerEventData(EventSystem eventSystem) { }

        public InputButton button { get; set; }
        public Vector2 position { get; set; }
    }

    public class AxisEventData : BaseEventData
    {
        public AxisEventData(EventSystem eventSystem) { }

        public MoveDirection moveDir { get; set; }
    }

    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }
        public GraphicRaycaster module;
        public float distance;
        public int depth;
        public int sortingOrder;
        public bool isValid => module != null && gameObject != null;
    }

    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler { get; } = (h, e) => h.OnPointerEnter((PointerEventData)e);
        public static EventFunction<IPointerExitHandler> pointerExitHandler { get; } = (h, e) => h.OnPointerExit((PointerEventData)e);
        public static EventFunction<IPointerDownHandler> pointerDownHandler { get; } = (h, e) => h.OnPointerDown((PointerEventData)e);
        public static EventFunction<IPointerClickHandler> pointerClickHandler { get; } = (h, e) => h.OnPointerClick((PointerEventData)e);
        public static EventFunction<IMoveHandler> moveHandler { get; } = (h, e) => h.OnMove((AxisEventData)e);

        // Calls the function on every active and enabled component of target implementing T; true when there was one.
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            if (target == null)
            {
                return false;
            }
            var handlers = target.GetComponents<Component>()
                .Where(c => c is T && (!(c is Behaviour b) || b.isActiveAndEnabled)).Cast<T>().ToList();
            foreach (var handler in handlers)
            {
                Messages.Guard(() => functor(handler, eventData));
            }
            return handlers.Count > 0;
        }
    }

    /// <summary>
    /// This stub defines only these two trigger types. Unity's EventTriggerType has entries for
    /// many more events.
    /// </summary>
    public enum EventTriggerType { PointerEnter = 0, PointerExit = 1 }

    // The inspector's event entries on an object: each entry's callback runs when its event reaches the object.
    public class EventTrigger : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [Serializable] public class TriggerEvent : Events.UnityEvent<BaseEventData> { }

        [Serializable]
        public class Entry
        {
            public EventTriggerType eventID = EventTriggerType.PointerEnter;
            public TriggerEvent callback = new TriggerEvent();
        }

        [SerializeField] List<Entry> m_Delegates = new List<Entry>();

        public List<Entry> triggers { get => m_Delegates; set => m_Delegates = value; }

        public void OnPointerEnter(PointerEventData eventData) => Invoke(EventTriggerType.PointerEnter, eventData);

        public void OnPointerExit(PointerEventData eventData) => Invoke(EventTriggerType.PointerExit, eventData);

        void Invoke(EventTriggerType type, PointerEventData eventData)
        {
            foreach (var entry in m_Delegates.Where(e => e.eventID == type))
            {
                entry.callback.Invoke(eventData);
            }
        }
    }

    [RequireComponent(typeof(EventSystem))]
    public abstract class BaseInputModule : UIBehaviour { }

    public class EventSystem : UIBehaviour
    {
        static readonly List<EventSystem> s_Enabled = new List<EventSystem>();
        GameObject m_CurrentSelected;

        // The most recently enabled EventSystem still enabled, or null.
        public static EventSystem current => s_Enabled.LastOrDefault(e => e != null);

        public GameObject currentSelectedGameObject => m_CurrentSelected;

        public BaseInputModule currentInputModule =>
            GetComponents<BaseInputModule>().FirstOrDefault(m => m.isActiveAndEnabled);

        /// <summary>
        /// This stub ignores eventData, including its position, and returns the host's hits
        /// unsorted and with no distance. Unity's RaycastAll asks every raycaster at that position
        /// and sorts the hits.
        /// </summary>
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastAllResults) =>
            PointerTarget.Raycast(raycastAllResults);

        internal void SetSelected(GameObject selected)
        {
            if (selected == m_CurrentSelected)
            {
                return;
            }
            var previous = m_CurrentSelected;
            m_CurrentSelected = selected;
            if (previous != null)
            {
                foreach (var s in previous.GetComponents<Selectable>())
                {
                    s.OnDeselected();
                }
            }
            if (selected != null)
            {
                foreach (var s in selected.GetComponents<Selectable>())
                {
                    s.OnSelected();
                }
            }
        }

        // The arrow keys move the selected object, as the UI input module's Move action does.
        void Update()
        {
            var keyboard = InputSystem.Keyboard.current;
            var direction = new[] { "leftArrow", "upArrow", "rightArrow", "downArrow" }.ToList().FindIndex(k => keyboard.Key(k).wasPressedThisFrame);
            if (m_CurrentSelected != null && direction >= 0)
            {
                ExecuteEvents.Execute(m_CurrentSelected, new AxisEventData(this) { moveDir = (MoveDirection)direction }, ExecuteEvents.moveHandler);
            }
        }

        void OnEnable()
        {
            s_Enabled.Remove(this);
            s_Enabled.Add(this);
        }

        void OnDisable() => s_Enabled.Remove(this);
    }
}

namespace UnityEngine.InputSystem.UI
{
    public class InputSystemUIInputModule : EventSystems.BaseInputModule
    {
        // The nearest UI hit under the pointer (the stand-in has one pointer, whatever the id).
        public EventSystems.RaycastResult GetLastRaycastResult(int pointerOrTouchId)
        {
            var results = new List<EventSystems.RaycastResult>();
            PointerTarget.Raycast(results);
            return results.Count > 0 ? results[0] : default;
        }
    }
}

namespace UnityStandIn
{
    using UnityEngine;
    using UnityEngine.EventSystems;

    // Host hook: with no renderer, the host says which GameObject lies under the pointer.
    public static class PointerTarget
    {
        public static GameObject Current;

        // One hit for Current and for each parent holding a raycast-target Graphic, closest first. A Graphic counts when
        // it is active and enabled, its nearest Canvas is enabled and carries an enabled GraphicRaycaster, and no
        // enabled CanvasGroup above it has blocksRaycasts off.
        internal static void Raycast(List<RaycastResult> results)
        {
            results.Clear();
            if (Current == null || !Current.activeInHierarchy)
            {
                return;
            }
            for (var t = Current.transform; t != null; t = t.parent)
            {
                var graphic = t.GetComponent<Graphic>();
                if (graphic == null || !graphic.isActiveAndEnabled || !graphic.raycastTarget || BlockedByGroup(t))
                {
                    continue;
                }
                var canvas = t.GetComponentInParent<Canvas>();
                var raycaster = canvas != null ? canvas.GetComponent<GraphicRaycaster>() : null;
                if (canvas == null || !canvas.isActiveAndEnabled || raycaster == null || !raycaster.isActiveAndEnabled)
                {
                    continue;
                }
                var depth = 0;
                for (var p = t.parent; p != null; p = p.parent)
                {
                    depth++;
                }
                results.Add(new RaycastResult { gameObject = t.gameObject, module = raycaster, depth = depth, sortingOrder = canvas.sortingOrder });
            }
        }

        static bool BlockedByGroup(Transform from)
        {
            for (var t = from; t != null; t = t.parent)
            {
                if (t.GetComponents<CanvasGroup>().Any(g => g.enabled && !g.blocksRaycasts))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
