/*
 * Keeps one list, shared by all instances, of interaction controllers whose UI element the pointer
 * is over: entering adds this instance's controller, and leaving or disabling removes it.
 */
using System.Collections.Generic;
using Interaction;
using UnityEngine;

namespace UI
{
    public class UiActionController : MonoBehaviour
    {
        [SerializeField] private InteractionController _interactionController;

        private static List<InteractionController> _availableInteractionControllerList = new List<InteractionController>();

        public static List<InteractionController> AvailableInteractionControllerList => _availableInteractionControllerList;

        public void OnPointerEnter()
        {
            _availableInteractionControllerList.Add(_interactionController);

        }

        public void OnPointerExit()
        {
            // Remove drops only one occurrence, so repeated enters need as many exits.
            _availableInteractionControllerList.Remove(_interactionController);
        }

        void OnDisable()
        {
            OnPointerExit();
        }
    }
}
