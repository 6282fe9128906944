/*
 * Passes the pointer enter and exit events this object receives up to a set number of ancestors,
 * so a parent can react to hovering while a child catches the raycast.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI
{
    public class RaycastPassthrough : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private int _depth = 1;

        public void OnPointerEnter(PointerEventData e)
        {
            ForwardToParents(e, ExecuteEvents.pointerEnterHandler);
        }

        public void OnPointerExit(PointerEventData e)
        {
            ForwardToParents(e, ExecuteEvents.pointerExitHandler);
        }

        private void ForwardToParents<T>(PointerEventData e, ExecuteEvents.EventFunction<T> handler) where T : IEventSystemHandler
        {
            // A depth of zero or less forwards nothing.
            if (_depth <= 0)
            {
                return;
            }

            Transform parent = transform.parent;

            // With _depth 2, the parent and grandparent each receive the event. The walk also
            // stops early at the hierarchy root.
            for (int i = 0; i < _depth && parent != null; parent = parent.parent, i++)
            {
                ExecuteEvents.Execute(parent.gameObject, e, handler);
            }
        }
    }
}
