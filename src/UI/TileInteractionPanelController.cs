/*
 * Shows and hides its own object; aborting hides the panel first, then raises a
 * tile-interaction-end event so listeners learn the interaction stopped.
 */
using Events;
using UnityEngine;

namespace UI
{
    public class TileInteractionPanelController : MonoBehaviour
    {
        public void EnablePanel()
        {
            gameObject.SetActive(true);
        }

        public void AbortInteraction()
        {
            DisablePanel();
            GameEventDispatcher.InvokeOnTileInteractionEnd(new TileInteractionEndEvent());
        }

        public void DisablePanel()
        {
            gameObject.SetActive(false);
        }
    }
}
