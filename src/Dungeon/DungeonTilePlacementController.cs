/*
 * Drives the tile the player is currently placing: which tile it is, where it sits on the grid and
 * how it is turned. SetPlacingTile and StopPlacingTile start and end a placement, keeping the
 * tile's connection alert if it has one and hiding the previous alert. InteractPlacingTile turns a
 * click on a cell into a clockwise rotation when the cell is the current one, and into a move
 * otherwise. Moves and rotations update the position smoother, the tile controller and the cached
 * position, refresh the alert, then raise a game event.
 */
using UnityEngine;
using UnityEngine.UI;
using Visual ;
using Dungeon;
using DungeonTiles;

namespace Dungeon
{
    public class DungeonTilePlacementController : MonoBehaviour
    {
        [SerializeField] private GameObject _placementPlane;
        private DungeonTileController _placingDungeonTileController;
        private TilePosition _placingPosition;
        private Visual.DungeonTileVisual.DungeonTileConnectionAlert _placingTileAlert;

        public TilePosition PlacingPosition { get { return _placingPosition; } }
        public DungeonTileController PlacingDungeonTileController { get { return _placingDungeonTileController; } }


        public void SetPlacingTile(DungeonTileController _dungeonTileController)
        {
            // The old alert is hidden only when the tile changes, so setting the same tile again
            // leaves its alert shown.
            if (_placingDungeonTileController != _dungeonTileController && _placingTileAlert != null)
            {
                _placingTileAlert.Hide();
            }
            _placingDungeonTileController = _dungeonTileController;
            // TryGetComponent leaves the alert null when the tile has none, and every later use
            // checks for that.
            _dungeonTileController.TryGetComponent(out _placingTileAlert);
        }

        public void StopPlacingTile()
        {
            if(_placingTileAlert != null )
            {
                _placingTileAlert.Hide();
            }
            _placingTileAlert = null;
            _placingDungeonTileController = null;
        }

        public void InteractPlacingTile(DungeonTileController placementTileController)
        {
            PositionSmoother positionSmoother = _placingDungeonTileController.GetComponent<global::Visual.PositionSmoother>();

            // Clicking the cell the tile already occupies rotates it instead of moving it.
            if (_placingPosition.GridEquals(placementTileController.Position))
            {
                RotatePlacingTile();
            }
            else
            {
                MovePlacingTile(placementTileController.Position);
            }
        }

        public void RotatePlacingTile()
        {
            // The next rotation is taken from the tile controller, and that value is then written
            // to the visual, the controller and _placingPosition so the three stay in step.
            var newRotation = Helpers.RotationHelper.RotateCW(_placingDungeonTileController.Position.Rotation);
            _placingDungeonTileController.GetComponent<global::Visual.PositionSmoother>().SetLocalRotation(newRotation);
            _placingDungeonTileController.SetRotation(newRotation);
            _placingPosition.SetRotation(newRotation);
            // The alert is refreshed and the event raised only after the new rotation is stored
            // everywhere.
            if (_placingTileAlert != null)
            {
                _placingTileAlert.Refresh();
            }
            Events.GameEventDispatcher.InvokeDungeonTileRotationEvent(new Events.DungeonTileRotationEvent(_placingDungeonTileController.gameObject));
        }

        public void MovePlacingTile(TilePosition targetPosition, bool firstTime = false)
        {
            Debug.Log("PLACEMENT CONTROLLER : New position " + targetPosition + " first time " + firstTime);
            Vector3 newLocalPosition = Helpers.ConversionHelper.TilePositionToLocalPosition(targetPosition, _placementPlane.transform.position.y);
            global::Visual.PositionSmoother positionSmoother = _placingDungeonTileController.GetComponent<Visual.PositionSmoother>();
            // On the first placement the tile is snapped 4 units below its spot, so the smoother
            // raises it into place.
            if (firstTime)
            {
                positionSmoother.SetIstantPosition(newLocalPosition + new Vector3(0, -4, 0));
            }
            positionSmoother.SetTargetLocalPosition(newLocalPosition);
            // The target takes the tile's current rotation, so a move never changes its
            // orientation.
            targetPosition.SetRotation(_placingDungeonTileController.Position.Rotation);
            _placingDungeonTileController.SetGridPosition(targetPosition);
            // Cached so that later clicks can be compared against it in InteractPlacingTile.
            _placingPosition = targetPosition;
            if (_placingTileAlert != null)
            {
                _placingTileAlert.Refresh();
            }
            Events.GameEventDispatcher.InvokeOnDungeonTileMovedEvent(new Events.DungeonTileMovedEvent(_placingDungeonTileController.gameObject));
        }
    }
}
