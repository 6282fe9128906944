/*
 * Switches a tile's visuals: placement mode maps onto the highlight, which passes the global game
 * context to the assigned highlight controller, and illumination is handed to DungeonTileHelper
 * acting on this object.
 */
using Helpers;
using Visual.ActionVisualControllers;
using UnityEngine;
using Managers;

namespace Visual.DungeonTileVisual
{
    public class DungeonTileVisualController : MonoBehaviour
    {
        [SerializeField] protected GenericHighlightVisualController _highlightVisualController;

        /// <summary>
        /// Placement mode and the highlight have the same effect here, so callers may use either
        /// pair.
        /// </summary>
        public void ActivatePlacementMode()
        {
            ActivateHighlight();
        }

        public void DeactivatePlacementMode()
        {
            DeactivateHighlight();
        }

        public void ActivateHighlight()
        {
            _highlightVisualController.Activate(GlobalManager.GameContext);
        }

        public void DeactivateHighlight()
        {
            _highlightVisualController.Deactivate(GlobalManager.GameContext);
        }

        public void ActivateIllumination()
        {
            DungeonTileHelper.ActivateTileIllumination(gameObject);
        }

        public void DeactivateIllumination()
        {
            DungeonTileHelper.DeactivateTileIllumination(gameObject);
        }
    }
}
