/*
 * Opens and hides iron-key door encounters whose doorway fails a board check. After each tile
 * placement, and once when the dungeon build ends, the manager scans every door encounter
 * controller and keeps only those that pass EncouterIsValid. For each of those whose side fails
 * EncounterDoorLocationIsValid, it opens the door and deactivates its entity. The location test
 * turns the door's relative side into an absolute one using the tile's rotation and rejects a
 * filtered connection on either side of the doorway. It accepts an empty neighbouring cell, or a
 * neighbour that is not an external wall and whose MatchingConnections contain the door's absolute
 * side. Debug messages print only when the inspector flag is set.
 */
using DungeonTileInteractions;
using DungeonTiles;
using Encounters;
using Events;
using GameEntities;
using UnityEngine;
using Unity.VisualScripting;
using Dungeon;
using Helpers;
using Enums;




namespace Managers
{
    public class EncounterDoorManager : MonoBehaviour
    {
        [SerializeField]
        private bool _debug;

        private void Start()
        {
            GameEventDispatcher.OnDungeonTilePlaced += OnDungeonTilePlaced;
            GameEventDispatcher.OnDungeonBuildEnd += OnDungeonBuildEnd;
        }

        private void OnDestroy()
        {
            GameEventDispatcher.OnDungeonTilePlaced -= OnDungeonTilePlaced;
            GameEventDispatcher.OnDungeonBuildEnd -= OnDungeonBuildEnd;
        }

        private void OnDungeonBuildEnd(DungeonBuildEndEvent obj)
        {
            // The build-end event has no placement of its own, so a blank placement event is
            // passed in to run the same full scan once. The handler never reads the event data.
            OnDungeonTilePlaced(new DungeonTilePlacedEvent());
        }

        private void OnDungeonTilePlaced(DungeonTilePlacedEvent eventData)
        {
            // The placed tile in the event is ignored. Every door encounter on the board is
            // rechecked on each placement.
            foreach (var encounterController in DungeonEncounterHelper.GetAllEncounterControllersOfType<EncounterControllerDoor>(true))
            {
                if (!EncouterIsValid(encounterController))
                {
                    continue;
                }

                if (!EncounterDoorLocationIsValid(encounterController.ParentDungeonTileRoom.DungeonTileController, encounterController.GetConnectionSide()))
                {
                    // The door is opened and its entity deactivated, so the encounter object stays
                    // in the scene but is no longer shown.
                    encounterController.OpenDoor(true);
                    encounterController.EncounterGameEntity.gameObject.SetActive(false);
                }
            }
        }

        private bool EncouterIsValid(EncounterControllerDoor encounterController)
        {
            // A destroyed Unity object can still be a non-null C# reference, so it is caught here
            // before any member is touched.
            if (encounterController.IsDestroyed())
            {
                return false;
            }
            
            if (encounterController.EncounterGameEntity == null)
            {
                return false;
            }
            
            if (!encounterController.EncounterGameEntity.TryGetComponent(out ResourceReference resourceRef))
            {
                return false;
            }

            // Only doors whose entity refers to the iron-keys resource are handled. Other doors
            // are left untouched.
            if (resourceRef.ResourceType != Enums.ResourceTypeEnum.IRON_KEYS)
            {
                return false;
            }

            if (encounterController.ParentDungeonTileRoom == null ||
                encounterController.ParentDungeonTileRoom.DungeonTileController == null)
            {
                return false;
            }

            DungeonTileController ctrl = encounterController.ParentDungeonTileRoom.DungeonTileController;
            DungeonGrid grid           = GlobalManager.DungeonBoardController.DungeonGrid;
            // The tile must still sit in the grid at its own recorded position. A position outside
            // the grid, or a cell holding a different tile, skips this door, so the neighbour
            // lookup below is based on the live board.
            if (!grid.PositionIsValid(ctrl.Position) || grid[ctrl.Position] != ctrl)
            {
                return false;
            }

            return true;
        }

        public bool EncounterDoorLocationIsValid(DungeonTileController dungeonTileController, TileConnectionsEnum connectionSideEnum)
        {
            DebugLog($"EncounterDoorManager: Checking encounter door {connectionSideEnum} at position "
                 + dungeonTileController.Position.ToString());

            TileConnectionsEnum connectionSide = ConnectionHelper.FromRelativeToAbsolute(connectionSideEnum, dungeonTileController.Position.Rotation);
            // A zero side counts as an invalid location, so the caller opens and hides this door.
            if (connectionSide == 0)
            {
                DebugLog($"EncounterDoorManager: Skipping because it has no valid connection");
                return false;
            }

            DebugLog($"EncounterDoorManager: Checking tile at position " + dungeonTileController.Position.ToString() + " against " + connectionSide);
            // A filtered connection on this tile's side also counts as invalid.
            if (GlobalManager.DungeonBoardController.ConnectionIsFiltered(dungeonTileController.Position, connectionSide))
            {
                return false;
            }

            TilePosition tilePosition = ConnectionHelper.GetPositionOfMatchingTileByConnectionSide(dungeonTileController, connectionSide);
            // A neighbour cell outside the grid makes the location invalid.
            if (!GlobalManager.DungeonBoardController.DungeonGrid.PositionIsValid(tilePosition))
            {
                DebugLog($"EncounterDoorManager: Removing encounter door {connectionSideEnum} at position " + dungeonTileController.Position.ToString() + " because matching position is not valid");
                return false;
            }

            DungeonTileController matchingTile = GlobalManager.DungeonBoardController.DungeonGrid[tilePosition];
            // This side is derived from the door's absolute side and is used only for the
            // neighbour's filter check below. The flag test further down uses connectionSide
            // itself.
            TileConnectionsEnum matchingTileConnectionSide = ConnectionHelper.BuildMatchingConnection(connectionSide);

            DebugLog($"EncounterDoorManager: Checking matching tile at position " + tilePosition.ToString() + " against " + matchingTileConnectionSide);
            // This filter check runs before the null test, so a filtered connection into an empty
            // cell still opens the door.
            if (GlobalManager.DungeonBoardController.ConnectionIsFiltered(tilePosition, matchingTileConnectionSide))
            {
                return false;
            }

            if (matchingTile == null)
            {
                DebugLog($"EncounterDoorManager: NO REMOVE, matching tile is null at position " + tilePosition.ToString());
                // An empty but valid neighbouring cell keeps the door closed. Each later placement
                // reruns the scan.
                return true;
            }

            // HasFlag is true only when every bit of connectionSide is set in the neighbour's
            // MatchingConnections.
            if (matchingTile.IsExternalWall || !matchingTile.MatchingConnections.HasFlag(connectionSide))
            {
                DebugLog($"EncounterDoorManager: Is external or hasn't relative connection at position " + tilePosition.ToString());
                return false;
            }

            DebugLog($"EncounterDoorManager: NO REMOVE, has matching connection " + tilePosition.ToString());
            return true;
        }

        protected void DebugLog(string message)
        {
            if (!_debug)
            {
                return;
            }

            Debug.Log(message);
        }
    }
}
