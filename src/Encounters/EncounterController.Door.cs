/*
 * Door encounter that sits on a tile side. At start it caches which relative side it occupies and,
 * unless it is pre-spawned, closes that side on its tile. A trigger is refused with a popup when
 * neither the door's own room nor any linked room across its side is reachable. Otherwise the
 * trigger opens the tile side through the parent tile controller and terminates the encounter. The
 * spawned entity's resource reference takes the encounter amount, which is also the resource cost
 * the player must hold for the door to count as clearable.
 */
using UnityEngine;
using DungeonTiles;
using System.Linq;
using Enums;
using GameEntities;

namespace Encounters
{
    public class EncounterControllerDoor : EncounterController, IEncounterClearable
    {
        protected GameEntityDoor _gameEntityDoor = null;
        /// <summary>
        /// When true, Start still caches the side but leaves the tile's side connection as it is
        /// instead of closing it.
        /// </summary>
        protected bool _preSpawned = false;
        /// <summary>
        /// Cached relative side. CLOSED doubles as "not yet evaluated", so GetConnectionSide keeps
        /// re-evaluating until the connection reports a real side.
        /// </summary>
        protected TileConnectionsEnum _connectionSide;
        [SerializeField] private string _unreachablePopUpMessageKey = "popup_door_unreachable";

        public TileConnectionsEnum GetConnectionSide()
        {
            // lazy init to avoid ordering issues with Start()
            if (_connectionSide == TileConnectionsEnum.CLOSED)
            {
                var dungeonTileSideConnection = GetComponent<DungeonTileSideConnection>();
                // Evaluates on demand when the connection itself has not resolved its side yet, so
                // callers running before Start still get a real side.
                if (dungeonTileSideConnection.RelativeConnectionSide == TileConnectionsEnum.CLOSED)
                {
                    dungeonTileSideConnection.EvaluateSideConnection();
                }

                _connectionSide = dungeonTileSideConnection.RelativeConnectionSide;
            }

            return _connectionSide;
        }

        public void SetPreSpawned(bool preSpawned)
        {
            _preSpawned = preSpawned;
        }

        private void Start()
        {
            DungeonTileSideConnection dungeonTileSideConnection = GetComponent<DungeonTileSideConnection>();
            // Start re-evaluates unconditionally and overwrites any value cached lazily before it.
            dungeonTileSideConnection.EvaluateSideConnection();
            _connectionSide = dungeonTileSideConnection.RelativeConnectionSide;
            
            if (_preSpawned) return;
            
            // close the initial opening of the door
            if (dungeonTileSideConnection.IsSideConnection)
            {
                // Searches for the parent tile with a limit of 4. When no tile is found the door
                // stays as placed, with no side closed.
                var parentDungeonTile = Helpers.DungeonTileHelper.FindMyDungeonTile(gameObject, 4);
                if (parentDungeonTile == null) return;
                // Closes the tile's opening on this side, so passage exists only after OpenDoor
                // reopens it.
                Helpers.DungeonTileHelper.CloseRelativeSideConnection(parentDungeonTile, dungeonTileSideConnection.RelativeConnectionSide);
                SetBlocksPassage(false);
            }
        }

        protected override void SpawnEncounterEntity()
        {
            base.SpawnEncounterEntity();
            _gameEntityDoor = _encounterGameEntity.GetComponents<GameEntityDoor>().First();
            
            // The amount stored here is the resource cost read back by IsClearableByPlayer.
            if(_encounterGameEntity.TryGetComponent<ResourceReference>(out var resourceReference))
            {
                resourceReference.SetAmount(_amount);
            }
        }

        protected override bool TriggerRequirementsAreMet(bool onExploration)
        {
            // a door with no room to open onto is a dead end, not a choice - never trigger it.
            if (!IsReachableByExploration())
            {
                var message = Managers.GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(_unreachablePopUpMessageKey);
                Encounters.TriggerRequirements.TriggerRequirement.SpawnFailFeedback(this, message);
                UnityEngine.Debug.Log($"ENCOUNTER DOOR : {name} refused - no reachable room on either side of it");
                return false;
            }

            return base.TriggerRequirementsAreMet(onExploration);
        }

        public bool IsReachableByExploration()
        {
            var parentRoom = ParentDungeonTileRoom;
            if (parentRoom == null) return false;
            // Fast path: when the door's own room is reachable, no neighbour lookup is needed.
            if (parentRoom.Reachable) return true;

            var parentTile = parentRoom.DungeonTileController;
            if (parentTile == null) return false;

            var board = Managers.GlobalManager.DungeonBoardController;
            if (board == null) return false;
            var grid = board.DungeonGrid;
            // Requires the tile to be the one actually registered at its grid position; a tile
            // missing from the board or stale there counts as unreachable.
            if (grid == null || !grid.PositionIsValid(parentTile.Position) || grid[parentTile.Position] != parentTile) return false;

            // the door's relative side mirrors with the tile's own rotation, so the room it opens
            // onto is found the same way the board grows: through the two relative sides facing it.
            var absoluteSide = Helpers.ConnectionHelper.FromRelativeToAbsolute(GetConnectionSide(), parentTile.Position.Rotation);
            // A side that maps to CLOSED has no neighbour to look through.
            if (absoluteSide == TileConnectionsEnum.CLOSED) return false;

            var view = new Dungeon.Connectivity.PlacedBoardView(grid);
            var position = new Dungeon.GridPosition(parentTile.Position.x, parentTile.Position.y);
            var roomsAcross = new System.Collections.Generic.List<DungeonTileRoom>();

            // Tries each rotation value and accepts the first LINKED result that holds a reachable
            // room. The room list is reused, so it is cleared before each call.
            foreach (TileRotationEnum rotation in System.Enum.GetValues(typeof(TileRotationEnum)))
            {
                roomsAcross.Clear();
                if (Dungeon.Connectivity.DungeonRoomLinks.CollectBeyondSide(view, position, absoluteSide, rotation, roomsAcross, out _) != RoomSideFacingEnum.LINKED)
                    continue;

                if (roomsAcross.Exists(roomAcross => roomAcross != null && roomAcross.Reachable))
                    return true;
            }

            return false;
        }

        protected override bool TriggerLogic(bool onExploration)
        {
            OpenDoor(onExploration);
            return true;
        }

        public void OpenDoor(bool onExploration)
        {
            // Unblocks passage before opening the tile connection and before terminating, so the
            // encounter ends with the door already open.
            SetBlocksPassage(false);
            OpenConnection();
            // clearable by player - text & cue to OnExploration false
            Terminate(onExploration ? EncounterOutcome.WHILE_EXPLORING : EncounterOutcome.OUT_OF_EXPLORING);
        }

        public bool IsClearableByPlayer()
        {
            // Clearable needs a spawned entity, a reachable door, a resource reference on the
            // entity, and the player holding at least that amount of that resource type.
            if (_encounterGameEntity == null) return false;
            if (!IsReachableByExploration()) return false;
            if (!_encounterGameEntity.TryGetComponent<ResourceReference>(out var resourceReference)) return false;
            return Managers.GlobalManager.GameContext.PlayerInstance.HasResource(resourceReference.ResourceType, resourceReference.Amount);
        }

        private void OpenConnection()
        {
            // Without a side connection component there is no side to open, and the method returns
            // silently.
            if (!TryGetComponent<DungeonTileSideConnection>(out var connection)) return;
            var dungeonTileController = gameObject.GetComponentInParent<DungeonTileController>();
            if (dungeonTileController != null)
            {
                dungeonTileController.OpenConnectionByDoor(connection.RelativeConnectionSide);
            }
            else
            {
                UnityEngine.Debug.LogError("ENCOUNTER DOOR : DungeonTileController component not found in parent");
            }
        }
    }
}
