/*
 * Extension methods that switch a GameObject's InteractionController on or off, and do nothing
 * when the object has none.
 */
using Interaction;
using UnityEngine;

namespace Helpers
{
    public static class InteractionHelper
    {
        public static bool TryGetInteractionController(GameObject gameObject, out InteractionController interactionController)
        {
            // Only the object itself is checked, not its children or parents.
            interactionController = gameObject.GetComponent<InteractionController>();
            return interactionController != null;
        }

        public static void DisableInteraction(this GameObject targetObject)
        {
            if (!TryGetInteractionController(targetObject, out var controller))
            {
                return;
            }
            // Disabling the component leaves it attached, so EnableInteraction can turn it back on
            // later.
            controller.enabled = false;            
        }

        public static void EnableInteraction(this GameObject targetObject)
        {
            if (!TryGetInteractionController(targetObject, out var controller))
            {
                return;
            }
            controller.enabled = true;
        }

    }
}
