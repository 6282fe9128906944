using System;

using UnityEngine;
using UnityEngine.EventSystems;

namespace UI.GuildLibrary
{
    /// <summary>
    /// Relays pointer enter and exit on a card as plain events, and raises the exit when the
    /// object is disabled while hovered.
    /// </summary>
    public class LibraryCardHoverRelay : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        public event Action OnEnter;
        public event Action OnExit;

        private bool _hovered;

        /// <summary>
        /// The flag lets Exit fire only after an Enter, so a disable with no hover raises nothing.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            _hovered = true;
            OnEnter?.Invoke();
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            Exit();
        }

        // A card can vanish under the pointer without an exit event.
        private void OnDisable()
        {
            Exit();
        }

        private void Exit()
        {
            if (!_hovered)
            {
                return;
            }

            _hovered = false;
            OnExit?.Invoke();
        }
    }
}
