using DungeonTiles;
using Encounters;
using Enums;
using System.Collections.Generic;
using Unity.VisualScripting;
using UnityEngine;
using Visual;
using Visual.DungeonTileVisual;

namespace Helpers
{
    /// <summary>
    /// Static helpers for tile illumination, side connections, element visibility, encounter
    /// interaction in a 3x3 block and wall highlighting. Every method reads or writes components on
    /// the objects passed in, and none keeps state of its own.
    /// </summary>
    public class DungeonTileHelper
    {
        /// <summary>
        /// Helper method to enable illumination for a dungeon tile.
        /// </summary>
        /// <param name="dungeonTileObject">The dungeon tile game object.</param>
        public static void ActivateTileIllumination(GameObject dungeonTileObject)
        {
            // A tile without a controller is logged and skipped, so no room on it changes its
            // lighting.
            if (!dungeonTileObject.TryGetComponent<DungeonTileController>(out var tileController))
            {
                Debug.LogError("DUNGEON TILE HELPER : DungeonTileController component not found in " + dungeonTileObject.name);
                return;
            }
            // Illumination is applied per room, so a room whose render object lacks an
            // IlluminationController is logged and the loop moves on to the other rooms.
            foreach (DungeonTileRoom room in tileController.GetRoomArray())
            {
                EnableRoomIllumination(room.RenderObject);
            }
        }

        /// <summary>
        /// Helper method to disable illumination for a dungeon tile.
        /// </summary>
        /// <param name="dungeonTileObject">The dungeon tile game object.</param>
        public static void DeactivateTileIllumination(GameObject dungeonTileObject)
        {
            if (!dungeonTileObject.TryGetComponent<DungeonTileController>(out var tileController))
            {
                Debug.LogError("DUNGEON TILE HELPER : DungeonTileController component not found in " + dungeonTileObject.name);
                return;
            }
            foreach (DungeonTileRoom room in tileController.GetRoomArray())
            {
                // The method name carries the misspelling as declared, so callers must use it
                // exactly.
                DisableRoomIllumination(room.RenderObject);
            }
        }

        /// <summary>
        /// Helper method to enable illumination for a dungeon room.
        /// </summary>
        /// <param name="roomRenderObject">The room render game object.</param>
        public static void EnableRoomIllumination(GameObject roomRenderObject)
        {
            if (!roomRenderObject.TryGetComponent<IlluminationController>(out var illuminationComponent))
            {
                Debug.LogError("DUNGEON TILE HELPER : IlluminationController component not found in " + roomRenderObject.name);
                return;
            }
            illuminationComponent.EnableIllumination();
        }

        /// <summary>
        /// Helper method to disable illumination for a dungeon room.
        /// </summary>
        /// <param name="roomRenderObject">The room render game object.</param>
        public static void DisableRoomIllumination(GameObject roomRenderObject)
        {
            if (!roomRenderObject.TryGetComponent<IlluminationController>(out var illuminationComponent))
            {
                Debug.LogError("DUNGEON TILE HELPER : IlluminationController component not found in " + roomRenderObject.name);
                return;
            }
            illuminationComponent.DisableIllumination();
        }

        /// <summary>
        /// Opens a connection on the dungeon tile controller based on the relative connection enum provided.
        /// </summary>
        /// <param name="dungeonTileController">The dungeon tile controller instance.</param>
        /// <param name="relativeConnectionEnum">The relative connection to open.</param>
        public static void OpenSideConnection(DungeonTileController dungeonTileController, TileConnectionsEnum relativeConnectionEnum)
        {
            // Callers give the side relative to the tile's own rotation, but rooms store
            // connections in absolute terms, so the side is converted before any lookup.
            TileConnectionsEnum absoluteConnectionEnum = ConnectionHelper.FromRelativeToAbsolute(relativeConnectionEnum, dungeonTileController.Position.Rotation);
            Debug.Log("OpenSideConnection : [" + dungeonTileController.Position + "] Tile OpenConnections " + dungeonTileController.OpenConnections + " ClosedConnections " + dungeonTileController.ClosedConnections);

            // Only a room that has this side in its closed set can be opened; if no room does, the
            // tile is left unchanged and only a warning is logged.
            if (!FindRoomWithClosedConnection(dungeonTileController, absoluteConnectionEnum, out DungeonTileRoom foundRoom))
            {
                Debug.LogWarning("OpenSideConnection : No closed connection found for " + absoluteConnectionEnum.ToString());
                return;
            }
            Debug.Log($"Opening side wall for connection {dungeonTileController.Position.Rotation}:{relativeConnectionEnum} => {absoluteConnectionEnum} in room {foundRoom.name} has {foundRoom.OpenConnections}");
            // Only the found room's connections change; SetupConnections then rebuilds the tile's
            // state from its rooms, so it must run after the room is edited.
            foundRoom.AddOpenConnection(absoluteConnectionEnum);
            dungeonTileController.SetupConnections();
        }

        /// <summary>
        /// Finds the dungeon tile room which needs to be opened to allow access through a side connection.
        /// </summary>
        /// <param name="dungeonTileController">The dungeon tile controller instance.</param>
        /// <param name="absoluteConnectionEnum">The absolute connection.</param>
        /// <param name="dungeonTileRoom">The room found with a side wall.</param>
        /// <returns><c>true</c> if the room with an open side wall was found <c>false</c> otherwise</returns>
        public static bool FindRoomWithConnection(DungeonTileController dungeonTileController, TileConnectionsEnum absoluteConnectionEnum, out DungeonTileRoom dungeonTileRoom)
        {
            // A room with the side closed is preferred; a room with it already open is returned
            // only when no room has it closed.
            if (FindRoomWithClosedConnection(dungeonTileController, absoluteConnectionEnum, out dungeonTileRoom))
            {
                return true;
            }
            return FindRoomWithOpenConnection(dungeonTileController, absoluteConnectionEnum, out dungeonTileRoom);
        }

        /// <summary>
        /// Finds the dungeon tile room which needs to be opened to allow access through a side connection.
        /// </summary>
        /// <param name="dungeonTileController">The dungeon tile controller instance.</param>
        /// <param name="absoluteConnectionEnum">The absolute connection.</param>
        /// <param name="dungeonTileRoom">The room found with a side wall.</param>
        /// <returns><c>true</c> if the room with a closed side wall was found <c>false</c> otherwise</returns>
        public static bool FindRoomWithClosedConnection(DungeonTileController dungeonTileController, TileConnectionsEnum absoluteConnectionEnum, out DungeonTileRoom dungeonTileRoom)
        {
            foreach (DungeonTileRoom room in dungeonTileController.GetRoomArray())
            {
                // The mask test requires every bit of the requested connection to be set, so a
                // combined flag matches only a room holding all of those sides. The first room in
                // array order that matches wins.
                if ((room.ClosedConnections & absoluteConnectionEnum) == absoluteConnectionEnum)
                {
                    dungeonTileRoom = room;
                    return true;
                }
            }
            dungeonTileRoom = null;
            return false;
        }

        /// <summary>
        /// Finds the dungeon tile object in the hierarchy, evaluating with the upshoting at maxDepth times (to avoit going through the whole hierarchy)
        /// </summary>
        /// <param name="gameObject">The game object which is searching the tile controller.</param>
        /// <param name="maxDepth">The maximum distance to the tile controller component in terms of parenting hierarchy. WARNING! must be > 0</param>
        /// <returns>The found dungeon tile controller or null if not found.</returns>
        public static DungeonTileController FindMyDungeonTile(GameObject gameObject, int maxDepth = 4)
        {
            // The search starts at the parent, so a controller on the object itself is never
            // found.
            GameObject currentObject = gameObject;
            do
            {
                // Reaching the scene root stops the search early, and the same error as for a
                // depth limit is logged.
                currentObject = currentObject.transform.parent?.gameObject;
                if (currentObject == null)
                {
                    break;
                }
                if (currentObject.TryGetComponent<DungeonTileController>(out var dungeonTileController))
                {
                    return dungeonTileController;
                }
            }
            while (--maxDepth > 0);
            Debug.LogError("DUNGEON TILE HELPER : Reached top of hierarchy without finding DungeonTileController for " + gameObject.name);
            return null;
        }

        /// <summary>
        /// Retrieves all reachable rooms in the dungeon tile.
        /// </summary>
        /// <param name="dungeonTileController">The dungeon tile controller instance.</param>
        /// <returns>A list of reachable dungeon tile rooms.</returns>
        public static List<DungeonTileRoom> GetReachableRooms(DungeonTileController dungeonTileController)
        {
            // A new list is built on each call, so callers may change it freely; it is empty when
            // no room is reachable.
            List<DungeonTileRoom> reachableRooms = new List<DungeonTileRoom>();
            foreach (DungeonTileRoom room in dungeonTileController.GetRoomArray())
            {
                if (room.Reachable)
                {
                    reachableRooms.Add(room);
                }
            }
            return reachableRooms;
        }

        /// <summary>
        /// Closes a side connection by updating the dungeon tile room based on the relative connection.
        /// </summary>
        /// <param name="dungeonTileController">The dungeon tile controller instance.</param>
        /// <param name="relativeConnectionEnum">The relative connection to close.</param>
        /// <returns>The dungeon tile room with the closed side connection.</returns>
        public static DungeonTileRoom CloseRelativeSideConnection(DungeonTileController dungeonTileController, TileConnectionsEnum relativeConnectionEnum)
        {
            return CloseAbsoluteSideConnection(dungeonTileController, ConnectionHelper.FromRelativeToAbsolute(relativeConnectionEnum, dungeonTileController.Position.Rotation));
        }

        /// <summary>
        /// Closes a side connection by updating the dungeon tile room based on the absolute connection.
        /// </summary>
        /// <param name="dungeonTileController">The dungeon tile controller instance.</param>
        /// <param name="absoluteConnectionEnum">The absolute connection to close.</param>
        /// <returns>The dungeon tile room with the closed side connection.</returns>
        public static DungeonTileRoom CloseAbsoluteSideConnection(DungeonTileController dungeonTileController, TileConnectionsEnum absoluteConnectionEnum)
        {
            // Returns null and leaves the tile unchanged when no room has this side open, so
            // callers must handle a null result.
            if (!FindRoomWithOpenConnection(dungeonTileController, absoluteConnectionEnum, out var foundRoom))
            {
                // Side wall already closed or not found
                return null;
            }
            // SetupConnections must follow the removal so the tile reflects the room's changed
            // connections.
            foundRoom.RemoveOpenConnection(absoluteConnectionEnum);
            dungeonTileController.SetupConnections();
            return foundRoom;
        }

        public static bool FindRoomWithOpenConnection(DungeonTileController dungeonTileController, TileConnectionsEnum absoluteConnectionEnum, out DungeonTileRoom dungeonTileRoom)
        {
            foreach (DungeonTileRoom room in dungeonTileController.GetRoomArray())
            {
                if ((room.OpenConnections & absoluteConnectionEnum) == absoluteConnectionEnum)
                {
                    dungeonTileRoom = room;
                    return true;
                }
            }
            dungeonTileRoom = null;
            return false;
        }

        /// <summary>
        /// Enables or disables tile elements of the specified type for a given dungeon tile.
        /// </summary>
        /// <param name="dungeonTileController">The dungeon tile controller instance.</param>
        /// <param name="tileElementEnum">The type of tile element to enable or disable.</param>
        /// <param name="active">True to enable, false to disable.</param>
        public static void EnableTileElementsOfType(DungeonTileController dungeonTileController, TileElementEnum tileElementEnum, bool active)
        {
            // Passing true includes inactive children, which is needed so elements hidden earlier
            // can be switched back on.
            foreach (DungeonTileElementType tileElement in dungeonTileController.GetComponentsInChildren<DungeonTileElementType>(true))
            {
                if (tileElement.Type == tileElementEnum)
                {
                    tileElement.gameObject.SetActive(active);
                }
            }
        }

        /// <summary>
        /// Enables or disables open connection placeholders for a given dungeon tile.
        /// </summary>
        /// <param name="dungeonTileController">The dungeon tile controller instance.</param>
        /// <param name="active">True to enable, false to disable.</param>
        public static void EnableOpenConnectionPlaceholders(DungeonTileController dungeonTileController, bool active)
        {
            // Inactive placeholders are included so they can be enabled again after being
            // disabled.
            foreach (DungeonTileOpenConnectionPlaceholder placeholder in dungeonTileController.GetComponentsInChildren<DungeonTileOpenConnectionPlaceholder>(true))
            {
                placeholder.Enable(active);
            }
        }


        /// <summary>
        /// Returns the center tile plus up to eight neighbours, skipping positions off the grid and
        /// empty cells. For example, a corner tile at (0,0) yields at most four tiles.
        /// </summary>
        public static List<DungeonTileController> Get3x3TileBlock(DungeonTileController centerTile)
        {
            List<DungeonTileController> surroundingTiles = new List<DungeonTileController>();

            TilePosition centerPosition = centerTile.Position;

            for (int dx = -1; dx <= 1; dx++)
            {
                for (int dy = -1; dy <= 1; dy++)
                {
                    // The neighbour position reuses the center's rotation, which only matters for
                    // building the lookup key.
                    TilePosition neighborPosition = new TilePosition(centerPosition.x + dx, centerPosition.y + dy, centerPosition.Rotation);

                    if (Managers.GlobalManager.DungeonBoardController.DungeonGrid.PositionIsValid(neighborPosition))
                    {
                        DungeonTileController neighborTile = Managers.GlobalManager.DungeonBoardController.DungeonGrid[neighborPosition];
                        if (neighborTile != null)
                        {
                            surroundingTiles.Add(neighborTile);
                        }
                    }
                }
            }

            return surroundingTiles;
        }

        public static void TemporaryEnableEncounters3x3(DungeonTileController dungeonTileController)
        {
            foreach(DungeonTileController dTile in Get3x3TileBlock(dungeonTileController))
            {
                TemporaryEnableEncounters(dTile);
            }
        }

        public static void TemporaryEnableEncounters(DungeonTileController dungeonTileController)
        {
            foreach (EncounterController encounterController in dungeonTileController.GetComponentsInChildren<EncounterController>(true))
            {
                // Terminated encounters are skipped so finished encounters do not become
                // interactive again.
                if(!encounterController.Terminated)
                {
                    encounterController.TemporaryEnableInteraction();
                }   
            }
        }

        public static void ResetTemporaryEncounterInteraction3x3(DungeonTileController dungeonTileController)
        {
            foreach (DungeonTileController dTile in Get3x3TileBlock(dungeonTileController))
            {
                ResetTemporaryEncounterInteraction(dTile);
            }
        }

        public static void ResetTemporaryEncounterInteraction(DungeonTileController dungeonTileController)
        {
            // The reset goes to every encounter, terminated ones included, so it also undoes any
            // temporary state they still hold.
            foreach (EncounterController encounterController in dungeonTileController.GetComponentsInChildren<EncounterController>(true))
            {
                encounterController.ResetTemporaryInteraction();
            }
        }



        /// <summary>
        /// Try to extract the TileConnectionEnum from the side wall object.
        /// </summary>
        /// <param name="interactableObject">The interactable object triggered.</param>
        /// <param name="connectionEnum">The extracted connection enum</param>
        /// <returns><c>true</c> if the interactable object is a side wall <c>false</c> otherwise.</returns>
        public static bool TryGetRelativeSideConnectionFromGameObject(GameObject interactableObject, out TileConnectionsEnum connectionEnum)
        {
            // A missing component is logged as an error, and NONE is returned as the connection,
            // which gives a false result.
            if (!interactableObject.TryGetComponent<DungeonTileSideConnection>(out var tileSideWall))
            {
                Debug.LogError("DEUNGEON TILE HELPER : DungeonTileSideConnection component not found in " + interactableObject.name);
                connectionEnum = TileConnectionsEnum.NONE;
            }
            else
            {
                connectionEnum = tileSideWall.RelativeConnectionSide;
            }
            // A side wall whose relative side is NONE also gives false, even though the component
            // was found.
            return connectionEnum != TileConnectionsEnum.NONE;
        }

        public static void HighlightGlobalSelectableSideWalls(bool enable)
        {
            // This walks a global static list, so it may still hold destroyed components; those
            // are skipped.
            foreach(DungeonTileSideConnection sideConnection in DungeonTileSideConnection.GlobalSideConnectionList)
            {
                // Walls without an element type are skipped because the type decides whether the
                // wall is selectable.
                if(sideConnection.IsDestroyed() || !sideConnection.TryGetComponent<DungeonTileElementType>(out var connectionType))
                {
                    continue;
                }
                DungeonTileController connectionTile = sideConnection.GetComponentInParent<DungeonTileController>();
                if (connectionTile != null)
                {
                    DungeonTileController myTile = DungeonTileHelper.FindMyDungeonTile(sideConnection.gameObject);
                    if (myTile != null)
                    {
                        // Walls marked definitive in the owning tile's mask stay unhighlighted so
                        // they cannot be selected. The flag test uses the wall's relative side,
                        // matching how the mask stores it.
                        var myMask = myTile.GetComponent<SideConnectionProcessMask>();
                        if (myMask != null && myMask.RelativeDefinitiveWalls.HasFlag(sideConnection.RelativeConnectionSide))
                            continue;
                    }
                }
                // Only single-square walls are highlighted; other wall types are ignored.
                if (connectionType.Type.Equals(TileElementEnum.WALL_ONE_SQUARE))
                {
                    DungeonTileHelper.HighlightComponent(sideConnection, enable);
                }
            }
        }

        public static void HighlightGlobalSelectableInternalConnectionWalls(bool enable)
        {
            foreach(DungeonTileInternalConnection connection in DungeonTileInternalConnection.GlobalTileInternalConnectionList)
            {
                DungeonTileHelper.HighlightComponent(connection, enable);
            }
        }

        protected static void HighlightComponent(MonoBehaviour component , bool enable)
        {
            // Unity's destroyed check catches components whose native object is gone but whose
            // managed reference still exists in a global list.
            if(component.IsDestroyed())
            {
                Debug.LogWarning("Accessing destroyed component");
                return;
            }
            // Objects without a GenericHighlight are skipped silently, since not every connection
            // needs to be highlightable.
            if(!component.TryGetComponent<GenericHighlight>(out var highlightComponent))
            {
                return;
            }
            if(enable)
            {
                highlightComponent.Activate();
            }
            else
            {
                highlightComponent.Deactivate();
            }
        }

    }
}
