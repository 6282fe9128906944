/*
 * Runs one tile interaction at a time. InteractWithDungeonTile saves the current game phase,
 * switches to the interaction phase, zooms the camera, freezes board movement, opens the panel and
 * starts the interaction. ActivateAction consumes the card given through SetCardController,
 * performs the action and raises the tile-interaction-end event. The end handler stops the
 * interaction, restores movement and the saved phase, and sets a closing flag. FixedUpdate then
 * waits until the event manager allows interaction before it clears the interaction, closes the
 * panel, returns the camera to the overview and starts the dungeon exploration procedure.
 * OnRunTornDown does that cleanup at once.
 */
using UnityEngine;
using Events;
using DungeonTileInteractions;
using UI;
using Enums;

namespace Managers
{
    public class DungeonTileInteractionManager : MonoBehaviour
    {
        [SerializeField]
        private TileInteractionPanelController _tileInteractionPanelController;

        /// <summary>
        /// Holds the phase that was active before the interaction. The end event restores it.
        /// </summary>
        private GamePhaseEnum _previousGamePhase;
        private DungeonTileInteraction _currentDungeonTileInteraction;
        /// <summary>
        /// Set by the end event. While it is true, the interaction has already been stopped, but
        /// its panel, camera and reference still wait for cleanup in FixedUpdate or OnRunTornDown.
        /// </summary>
        private bool _closingInteraction;

        private Cards.Card _cardController;

        public DungeonTileInteraction DungeonTileInteraction => _currentDungeonTileInteraction;

        private void Start()
        {
            GameEventDispatcher.OnTileInteractionEnd += OnTileInteractionEnd;
        }

        private void OnDestroy()
        {
            GameEventDispatcher.OnTileInteractionEnd -= OnTileInteractionEnd;
        }

        public void SetCardController(Cards.Card cardController)
        {
            _cardController = cardController;
        }

        public bool InteractionAllowed(GameObject gameObject, Game.GameContext gameContext)
        {
            // When no interaction is running, nothing counts as interactable.
            if (_currentDungeonTileInteraction == null)
            {
                return false;
            }
            return _currentDungeonTileInteraction.IsInteractable(gameObject);
        }

        public void InteractWithDungeonTile(DungeonTiles.DungeonTileController dungeonTilecontroller, DungeonTileInteraction dungeonTileInteraction)
        {
            // This must be read before SetGamePhase below. Otherwise the interaction phase itself
            // would be saved and then restored at the end.
            _previousGamePhase = GlobalManager.GameContext.GamePhaseEnum;

            GlobalManager.GameContext.SetGamePhase(GamePhaseEnum.DUNGEON_TILE_INTERACTION);

            GlobalManager.CameraManager.ZoomCameraTarget(dungeonTilecontroller);
            GlobalManager.DungeonBoardMovement.DisableMovement();

            _tileInteractionPanelController.EnablePanel();
            _currentDungeonTileInteraction = dungeonTileInteraction;
            _currentDungeonTileInteraction.StartInteraction(dungeonTilecontroller);
        }

        public void ActivateAction(GameObject interactWithObject)
        {
            if (_cardController == null)
            {
                Debug.LogError("CardController is not set for DungeonTileInteractionManager");
                return;
            }
            // The card is consumed before the action runs and before the end event is raised.
            _cardController.ConsumeCardOnInteractionComplete();
            _currentDungeonTileInteraction.ActivateAction(interactWithObject);
            GameEventDispatcher.InvokeOnTileInteractionEnd(new TileInteractionEndEvent());
        }

        public void OnRunTornDown()
        {
            if (_currentDungeonTileInteraction == null)
            {
                return;
            }

            // If the end event already ran, StopInteraction and EnableMovement were done there, so
            // they are not repeated.
            if (!_closingInteraction)
            {
                _currentDungeonTileInteraction.StopInteraction();
                GlobalManager.DungeonBoardMovement.EnableMovement();
            }

            _closingInteraction = false;
            _currentDungeonTileInteraction = null;
            _cardController = null;
            _tileInteractionPanelController.DisablePanel();
            GlobalManager.CameraManager.MoveCameraToDungeonOverview();
        }

        private void OnTileInteractionEnd(TileInteractionEndEvent eventData)
        {
            _currentDungeonTileInteraction.StopInteraction();
            GlobalManager.DungeonBoardMovement.EnableMovement();
            _closingInteraction = true;
            GlobalManager.GameContext.SetGamePhase(_previousGamePhase);
        }

        private void FixedUpdate()
        {
            // Cleanup is deferred over physics steps until the event manager allows interaction
            // again.
            if (!_closingInteraction || !GlobalManager.GameEventManager.InteractionIsAllowed())
            {
                return;
            }

            _closingInteraction = false;
            _currentDungeonTileInteraction = null;
            _tileInteractionPanelController.DisablePanel();
            GlobalManager.CameraManager.MoveCameraToDungeonOverview();
            GlobalManager.GameManager.DungeonExplorationProcedure();

        }
    }
}
