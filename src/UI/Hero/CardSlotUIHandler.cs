/*
 * Turns pointer events on a card slot into a hover highlight toggle and, for right clicks only, a
 * CardEvents notification carrying the slot's card id.
 */
using Enums;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI.Hero
{
    public class CardSlotUIHandler : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        #region SERIALIZED VARIABLES

        [SerializeField] private GameObject _hoverHighlight;

        #endregion

        #region CALLBACKS

        #region POINTER

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Right)
            {
                return;
            }

            // The CardSlotUI is read from the direct parent, so this handler must sit on a direct
            // child of the slot.
            CardEvents.CardSlotClicked(transform.parent.GetComponent<CardSlotUI>().CardId);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            _hoverHighlight.SetActive(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            _hoverHighlight.SetActive(false);
        }
        #endregion
        #endregion
    }
}
