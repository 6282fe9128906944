/*
 * Turns pointer events on a card into a hover highlight toggle and a CardEvents click carrying the
 * card id and the pressed button.
 */
using Enums;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI.Hero
{
    public class CardUIHandler : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        #region SERIALIZED VARIABLES

        [SerializeField] private GameObject _hoverHighlight;

        #endregion

        #region CALLBACKS

        #region POINTER

        /// <summary>
        /// CardUI is read from the direct parent, so this handler must sit on a direct child of the
        /// card object.
        /// </summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            // Emits the click for any button; listeners filter by button.
            CardEvents.CardClicked(transform.parent.GetComponent<CardUI>().CardId, eventData.button);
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
