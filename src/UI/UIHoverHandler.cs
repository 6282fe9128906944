/*
 * Turns the optional component and object on when the pointer enters this UI element and off when
 * it leaves; either field may be left empty.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI
{
    public class UIHoverHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private GameObject _objectToEnable;
        [SerializeField] private MonoBehaviour _componentToEnable;

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_componentToEnable != null) _componentToEnable.enabled = true;
            if (_objectToEnable != null) _objectToEnable.SetActive(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Exit turns them off even if something else had enabled them.
            if (_componentToEnable != null) _componentToEnable.enabled = false;
            if (_objectToEnable != null) _objectToEnable.SetActive(false);
        }
    }
}
