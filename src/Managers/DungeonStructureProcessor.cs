/*
 * Keeps wall GameObjects on dungeon tiles consistent with the tiles' connections. When a tile is
 * placed, and for every non-external tile when the build ends, ProcessDungeonTile re-checks the
 * 3x3 block around it. Each open base connection that faces something blocking gets a wall, the
 * tile's definitive walls are recorded on its SideConnectionProcessMask, and its remaining side
 * walls are linked with the matching wall on the neighbour tile. Every step finds walls through
 * GetSideWalls, which rescans the tile's active children, so walls built earlier in a pass are
 * seen by later steps. Public helpers rebuild or hide walls after connection masks change, and log
 * duplicated walls.
 */
using System.Collections.Generic;
using System.Linq;
using DungeonTiles;
using Enums;
using Events;
using Helpers;
using UnityEngine;

namespace Managers
{
    public class DungeonStructureProcessor : MonoBehaviour
    {
        /// <summary>
        /// Maps a tile-relative side to the local pose a wall takes on that side; it needs an entry
        /// for every side a wall is built on.
        /// </summary>
        [SerializeField] private SideConnectionPositionTable _sideConnectionPositionTable;

        /// <summary>
        /// Base wall that DungeonTileBuilder replaces with the tileset's version; the instance made
        /// from this prefab is discarded.
        /// </summary>
        [SerializeField] private GameObject _wallPrefab;
        [SerializeField] private GameObject _dungeonTileReferenceObject;

        [SerializeField] private bool _debug = false;

        private void Start()
        {
            // The dispatcher events are static, so OnDestroy removes the handlers to stop calls
            // into a destroyed component.
            GameEventDispatcher.OnDungeonTilePlaced += OnDungeonTilePlaced;
            GameEventDispatcher.OnDungeonBuildEnd += OnDungeonBuildEnd;
        }

        private void OnDestroy()
        {
            GameEventDispatcher.OnDungeonTilePlaced -= OnDungeonTilePlaced;
            GameEventDispatcher.OnDungeonBuildEnd -= OnDungeonBuildEnd;
        }

        private void OnDungeonTilePlaced(DungeonTilePlacedEvent eventData)
        {
            ProcessDungeonTile(eventData.DungeonTileObject.GetComponent<DungeonTileController>());
        }

        /// <summary>
        /// Every non-external tile is processed again. Each call covers a 3x3 block, so inner tiles
        /// are handled several times; the already-present check in ProcessTileWallStructure keeps
        /// those repeats from building a second wall on a side.
        /// </summary>
        private void OnDungeonBuildEnd(DungeonBuildEndEvent eventData)
        {
            DebugLog("OnDungeonBuildEnd Processing all tiles");

            foreach (DungeonTileController controller in GlobalManager.DungeonBoardController.DungeonGrid.GetAllTiles())
            {
                if (controller.IsExternalWall)
                {
                    continue;
                }
                
                ProcessDungeonTile(controller);
            }
        }

        public void ProcessDungeonTile(DungeonTileController dungeonTileControllerToProcess)
        {
            DebugLog("ProcessDungeonTile Start " + dungeonTileControllerToProcess.Position.ToString());
            //Process the 3x3 block where the dungeon tile change has happened to keep add consistency on dungeon walls
            List<DungeonTileController> dungeonTileControllersBlock = DungeonTileHelper.Get3x3TileBlock(dungeonTileControllerToProcess);

            foreach (DungeonTileController dungeonTileController in dungeonTileControllersBlock)
            {
                ProcessTileWallStructure(dungeonTileController);
            }

            // Runs after the wall pass so that walls just created are included, and only for the
            // tile itself, not for its 3x3 neighbours.
            ProcessDefinitiveWalls(dungeonTileControllerToProcess);

            // Links are made from this tile only. A neighbour placed later links back to this tile
            // when its own placement is processed, because SetupAdjacentWall sets both ends when
            // the far wall is free.
            ProcessAdjacentWalls(dungeonTileControllerToProcess);
        }

        /// <summary>
        /// Builds walls one absolute side at a time. A side gets a wall only if it is not excluded
        /// by the tile's mask, is open in the base layout, is not closed by a door, has no wall yet
        /// and ConnectionIsHardBlocked reports it as blocked. The new wall then closes that
        /// connection on the tile.
        /// </summary>
        private void ProcessTileWallStructure(DungeonTileController dungeonTileController)
        {
            // Without a SideConnectionProcessMask, nothing is excluded.
            TileConnectionsEnum absoluteExclusionMask = TileConnectionsEnum.DEFAULT;
            if (dungeonTileController.TryGetComponent(out SideConnectionProcessMask sideConnectionProcessMask))
            {
                absoluteExclusionMask = sideConnectionProcessMask.RelativeExcludedConnections.FromRelativeToAbsolute(dungeonTileController.Position.Rotation);
            }

            // GetValues yields every declared member. A zero member is dropped by the base-open
            // test below, because any mask ANDed with zero is zero.
            foreach (TileConnectionsEnum absoluteConnectionSide in System.Enum.GetValues(typeof(TileConnectionsEnum)))
            {
                if ((absoluteExclusionMask & absoluteConnectionSide) != 0)
                {
                    continue;
                }
               
                if ((dungeonTileController.AbsoluteBaseOpenConnections & absoluteConnectionSide) == 0)
                {
                    continue;
                }

                if (dungeonTileController.DoorClosedConnections.HasFlag(absoluteConnectionSide))
                {
                    continue;
                }

                //If the side connection already exists skip
                bool connectionSideAlreadyPresent = false;

                // Rescanned for each side so that a wall added earlier in this loop is counted.
                List<DungeonTileSideConnection> dungeonTileSideConnections = GetSideWalls(dungeonTileController);
                foreach (DungeonTileSideConnection dungeonTileSideConnection in dungeonTileSideConnections)
                {
                    TileConnectionsEnum connectionSide = dungeonTileSideConnection.RelativeConnectionSide.FromRelativeToAbsolute(dungeonTileController.Position.Rotation);
                    if (connectionSide == absoluteConnectionSide)
                    {
                        DebugLog("ProcessTileWallStructure: Side wall already exists for connection " + absoluteConnectionSide.ToString() + " on tile at position " + dungeonTileController.Position.ToString());
                        connectionSideAlreadyPresent = true;
                        break;
                    }
                }

                if (connectionSideAlreadyPresent)
                {
                    continue;
                }

                DungeonTileRoom dungeonTileRoom;
                //We need to find the corresponding room render object to parent the wall to
                if (!DungeonTileHelper.FindRoomWithConnection(dungeonTileController, absoluteConnectionSide, out dungeonTileRoom))
                {
                    // Not fatal: the wall is still built and stays parented to the tile itself.
                    Debug.LogWarning("DungeonStructureProcessor: Could not find room with connection " + absoluteConnectionSide.ToString() + " on tile at position " + dungeonTileController.Position.ToString());
                }

                //figure out what is in the other side of the connection
                DungeonTileController facingTileController;
                // A false result covers both a connection that leads somewhere open and one that
                // is already closed; in either case no wall is made.
                if(!ConnectionIsHardBlocked(dungeonTileController, absoluteConnectionSide, out facingTileController))
                {
                    continue;
                }

                GameObject instantiatedGameObject = InstantiateWall(dungeonTileController, absoluteConnectionSide);

                // Closed after the wall exists. A later ConnectionIsHardBlocked call for this side
                // then stops at the already-closed check, unless the connection is filtered.
                DungeonTileHelper.CloseAbsoluteSideConnection(dungeonTileController, absoluteConnectionSide);

                //Find room and parent
                if (dungeonTileRoom != null)
                {
                    // worldPositionStays keeps the pose taken from the position table while the
                    // wall moves under the room's render object.
                    instantiatedGameObject.transform.SetParent(dungeonTileRoom.RenderObject.transform, true);
                }
            }
        }

        /// <summary>
        /// Determines if a given connection from a dungeon tile is facing a hard blocked connection either
        /// an external wall tile, a connection filter in another room, or an open connection to a tile that doesn't 
        /// have the facing connection open
        /// It also returns the dungeonTileController if the tile facing has a DungeonWall
        /// </summary>
        /// <param name="dungeonTileController"></param>
        /// <param name="absoluteConnectionEnum"></param>
        /// <param name="facingTileController"> If there is a port in the opposite direction, returns the tileController</param>
        /// <returns> True if ConnectionIsHardBlocked </returns>
        public bool ConnectionIsHardBlocked(DungeonTileController dungeonTileController, TileConnectionsEnum absoluteConnectionEnum, out DungeonTileController facingTileController)
        {
            facingTileController = null;
            TileConnectionFacingEnum tileConnectionFacingEnum;
            DungeonTileController foundAdjacentConnectionTileController;

            // Classifies what lies across the side and fills in the neighbour controller, which is
            // used here only for the WALL case and the log.
            tileConnectionFacingEnum = GlobalManager.DungeonBoardController.GetConnectionFacing(dungeonTileController.Position, absoluteConnectionEnum, out foundAdjacentConnectionTileController);
            // Filtered is checked before the open state, so a filtered connection counts as
            // blocked even when it is already closed.
            if (tileConnectionFacingEnum == TileConnectionFacingEnum.FILTERED)
            {
                DebugLog($"Connection is filtered - {absoluteConnectionEnum} at position " + dungeonTileController.Position.ToString());
                return true;
            }

            if (!dungeonTileController.OpenConnections.HasFlag(absoluteConnectionEnum))
            {
                DebugLog("Connection is already closed");
                return false;
            }

            // The facing tile is reported only for the WALL kind; other blocked kinds leave it
            // null.
            if (tileConnectionFacingEnum == TileConnectionFacingEnum.WALL)
            {
                facingTileController = foundAdjacentConnectionTileController;
            }

            bool connectionIsFiltered = tileConnectionFacingEnum.FacingIsWall();
            DebugLog($"Connection {absoluteConnectionEnum} at position {dungeonTileController.Position} faces {tileConnectionFacingEnum}" +
                    (foundAdjacentConnectionTileController != null ? $" at position {foundAdjacentConnectionTileController.Position}" : "") +
                    (connectionIsFiltered ? " - blocked" : " - not blocked"));

            // The result follows FacingIsWall for the facing kind; the FILTERED kind has already
            // returned above.
            return connectionIsFiltered;

        }

        /// <summary>
        /// Rebuilds side wall GameObjects for any connection that is open in
        /// AbsoluteBaseOpenConnections but missing from OpenConnections.
        /// Skips connections closed by doors.
        /// </summary>
        /// <param name="dungeonTileController"></param>
        public void RebuildSideWallsFromConnections(DungeonTileController dungeonTileController)
        {
            // Base-open sides that are neither open nor closed by a door. Example: base N1|N2,
            // open N2 and no doors gives N1, so one wall is built on N1.
            TileConnectionsEnum missingConnections = (TileConnectionsEnum)(dungeonTileController.AbsoluteBaseOpenConnections
                    & ~dungeonTileController.OpenConnections
                    & ~dungeonTileController.DoorClosedConnections);
            if (missingConnections == 0)
            {
                return;
            }

            foreach (TileConnectionsEnum absoluteConnectionSide in System.Enum.GetValues(typeof(TileConnectionsEnum)))
            {
                // Skips a zero member and any side that is not missing.
                if (absoluteConnectionSide == 0 || (missingConnections & absoluteConnectionSide) == 0)
                {
                    continue;
                }

                if (HasSideWallOnConnection(dungeonTileController, absoluteConnectionSide))
                {
                    DebugLog($"RebuildSideWalls wall already present for {absoluteConnectionSide}");
                    continue;
                }

                GameObject instantiatedGameObject = InstantiateWall(dungeonTileController, absoluteConnectionSide);
                DebugLog($"RebuildSideWalls built {absoluteConnectionSide} at {dungeonTileController.Position}");
                
                DungeonTileRoom dungeonTileRoom;
                // Unlike the main wall pass, no warning is logged when no room is found; the wall
                // then stays under the tile.
                if (DungeonTileHelper.FindRoomWithConnection(dungeonTileController, absoluteConnectionSide, out dungeonTileRoom) && dungeonTileRoom != null)
                {
                    instantiatedGameObject.transform.SetParent(dungeonTileRoom.RenderObject.transform, true);
                }
            }
        }

        /// <summary>
        /// Inverse of RebuildSideWallsFromConnections.
        /// Deactivates any side-wall GameObject whose connection is open or door closed outside
        /// of AbsoluteBaseOpenConnections.
        /// </summary>
        public void RemoveSideWallsFromOpenedConnections(DungeonTileController dungeonTileController)
        {
            // Sides that are open or closed by a door outside the base layout, cast through byte
            // so only the low eight bits are kept. Example: base N1|E1, open N1|S1 and no doors
            // gives S1.
            TileConnectionsEnum extraConnections = (TileConnectionsEnum)(byte)((
                    dungeonTileController.OpenConnections | dungeonTileController.DoorClosedConnections) 
                    & ~dungeonTileController.AbsoluteBaseOpenConnections);
            if (extraConnections == 0)
            {
                return;
            }

            List<DungeonTileSideConnection> sideWalls = GetSideWalls(dungeonTileController);
            foreach (DungeonTileSideConnection sideWall in sideWalls)
            {
                TileConnectionsEnum absolute = sideWall.RelativeConnectionSide
                    .FromRelativeToAbsolute(dungeonTileController.Position.Rotation);

                if ((extraConnections & absolute) != 0)
                {
                    // Deactivated rather than destroyed. GetComponentsInChildren skips inactive
                    // objects by default, so GetSideWalls no longer returns this wall.
                    sideWall.gameObject.SetActive(false);
                    DebugLog($"RemoveSideWalls removed {absolute} at {dungeonTileController.Position}");
                }
            }
        }

        /// <summary>
        /// Traverse all the dungeon tiles and logs connection sides that appear to have two walls
        /// </summary>
        public void LogDuplicateSideWalls(string context)
        {
            int duplicateSides = 0;
            int totalSideWalls = 0;
            foreach (DungeonTileController controller in GlobalManager.DungeonBoardController.DungeonGrid.GetAllTiles())
            {
                if (controller.IsExternalWall)
                {
                    continue;
                }

                // Counts are per tile and per absolute side. A tile with two walls on N1 adds 1 to
                // duplicateSides and 2 to totalSideWalls.
                Dictionary<TileConnectionsEnum, int> countsPerSide = new Dictionary<TileConnectionsEnum, int>();
                foreach (DungeonTileSideConnection sideWall in GetSideWalls(controller))
                {
                    TileConnectionsEnum absoluteSide = sideWall.RelativeConnectionSide
                        .FromRelativeToAbsolute(controller.Position.Rotation);
                    // TryGetValue leaves currentCount at 0 for a side seen for the first time.
                    countsPerSide.TryGetValue(absoluteSide, out int currentCount);
                    countsPerSide[absoluteSide] = currentCount + 1;
                    totalSideWalls++;
                }

                foreach (KeyValuePair<TileConnectionsEnum, int> entry in countsPerSide)
                {
                    if (entry.Value > 1)
                    {
                        duplicateSides++;
                        Debug.LogError($"WALLCHECK [{context}] : {entry.Value} side walls on connection {entry.Key} " +
                                       $"at tile {controller.Position} - duplicated wall");
                    }
                }
            }

            Debug.Log($"WALLCHECK [{context}] : {totalSideWalls} side walls, {duplicateSides} duplicated connection(s)");
        }

        /// <summary>
        /// Same match as the already-present check in ProcessTileWallStructure: a wall counts when
        /// its relative side, rotated by the tile's rotation, equals the requested absolute side.
        /// </summary>
        private bool HasSideWallOnConnection(DungeonTileController dungeonTileController, TileConnectionsEnum absoluteConnectionEnum)
        {
            List<DungeonTileSideConnection> dungeonTileSideConnections = GetSideWalls(dungeonTileController);
            foreach (DungeonTileSideConnection dungeonTileSideConnection in dungeonTileSideConnections)
            {
                TileConnectionsEnum connectionSide = dungeonTileSideConnection.RelativeConnectionSide
                        .FromRelativeToAbsolute(dungeonTileController.Position.Rotation);

                if (connectionSide == absoluteConnectionEnum)
                {
                    return true;
                }
            }

            return false;
        }

        private GameObject InstantiateWall(DungeonTileController dungeonTileController, TileConnectionsEnum absoluteConnectionSideEnum)
        {
            // Parented to the tile and looked up by relative side, so the pose from the table is
            // given in the tile's own frame.
            GameObject wallInstace = Instantiate(_wallPrefab, dungeonTileController.transform);
            TileConnectionsEnum RelativeConnectionSide = absoluteConnectionSideEnum.FromAbsoluteToRelative( dungeonTileController.Position.Rotation);

            LocalPositionData localPositionData = _sideConnectionPositionTable.GlobalPositionMapping[RelativeConnectionSide];
            wallInstace.transform.localPosition = localPositionData.LocalPosition;
            wallInstace.transform.localRotation = localPositionData.LocalRotation;

            DebugLog("Instantiated wall at position " + wallInstace.transform.position.ToString() + " for tile at position " + dungeonTileController.Position.ToString() + " on absolute connection " + absoluteConnectionSideEnum.ToString());

            //Find and substitute
            GameObject wallInstance = DungeonTileBuilder.ReplaceBaseElementWithTileset(wallInstace, dungeonTileController.transform);
            // The builder's replacement is the wall that is kept and returned. Its side connection
            // is evaluated at once, as GetSideWalls also does before reading side data.
            DungeonTileSideConnection wallDungeonTileSideConnection = wallInstance.GetComponent<DungeonTileSideConnection>();
            wallDungeonTileSideConnection.EvaluateSideConnection();
            
            // The base instance is hidden at once, so GetSideWalls, which ignores inactive
            // children, does not see it during the delay before Destroy removes it.
            wallInstace.SetActive(false);
            Destroy(wallInstace, 0.1f);

            return wallInstance;
        }

        /// <summary>
        /// Explicitly links every non definitive, unfiltered side wall of the tile with the matching
        /// side wall of the facing tile, so walls do not flicker on repeated dungeon door actions.
        /// </summary>
        /// <param name="dungeonTileController"></param>
        private void ProcessAdjacentWalls(DungeonTileController dungeonTileController)
        {
            DebugLog("ProcessAdjacentWalls Start " + dungeonTileController.Position.ToString());

            List<DungeonTileSideConnection> sideWalls = GetSideWalls(dungeonTileController);
            foreach (DungeonTileSideConnection sideWall in sideWalls)
            {
                if (sideWall.DefinitiveWall)
                {
                    DebugLog("ProcessAdjacentWalls Skipping definitive wall for wall at position " + dungeonTileController.Position.Rotation.ToString() + ":" + sideWall.RelativeConnectionSide.ToString());
                    continue;
                }

                // A wall that is already linked is left alone, so the method can run again on the
                // same tile without relinking. Each side wall must carry an AssociatedAdjacentWall
                // component.
                if (sideWall.GetComponent<AssociatedAdjacentWall>().AdjacentWall != null)
                {
                    DebugLog("ProcessAdjacentWalls Already has adjacent wall for wall at position " + dungeonTileController.Position.Rotation.ToString() + ":" + sideWall.RelativeConnectionSide.ToString());
                    continue;
                }

                TileConnectionsEnum absoluteSideConnection = sideWall.RelativeConnectionSide
                        .FromRelativeToAbsolute(dungeonTileController.Position.Rotation);

                //Check if any filter is applied
                if (GlobalManager.DungeonBoardController.ConnectionIsFiltered(dungeonTileController.Position, absoluteSideConnection))
                {
                    DebugLog($"ProcessAdjacentWalls Connection is filtered - {absoluteSideConnection} at position " + dungeonTileController.Position.ToString());
                    continue;
                }

                SetupAdjacentWall(dungeonTileController, sideWall);
            }
        }

        /// <summary>
        /// Re-evaluates every child side connection before filtering, then keeps only side
        /// connections that are one-square walls. Only active children are returned, since
        /// GetComponentsInChildren is called without includeInactive.
        /// </summary>
        private List<DungeonTileSideConnection> GetSideWalls(DungeonTileController dungeonTileController)
        {
            List<DungeonTileSideConnection> response = new List<DungeonTileSideConnection>();
            DungeonTileSideConnection[] dungeonTileSideConnections = dungeonTileController.GetComponentsInChildren<DungeonTileSideConnection>();

            foreach (DungeonTileSideConnection dungeonTileSideConnection in dungeonTileSideConnections)
            {
                dungeonTileSideConnection.EvaluateSideConnection();
                if (dungeonTileSideConnection.IsSideConnection && dungeonTileSideConnection.gameObject.IsTileElementType(TileElementEnum.WALL_ONE_SQUARE))
                {
                    response.Add(dungeonTileSideConnection);
                }
            }

            return response;
        }

        private void SetupAdjacentWall(DungeonTileController dungeonTileController, DungeonTileSideConnection tileSideConnection)
        {
            TileConnectionsEnum absoluteSideConnection = tileSideConnection.RelativeConnectionSide
                        .FromRelativeToAbsolute(dungeonTileController.Position.Rotation);
            // The neighbour cell across this side. If it is off the grid, holds an external wall
            // or is empty, the search ends without a link.
            TilePosition positionOfMatchingTile = dungeonTileController.GetPositionOfMatchingTileByConnectionSide(absoluteSideConnection);

            DebugLog("SetupAdjacentWall Checking " + dungeonTileController.Position.ToString() + " : " + absoluteSideConnection.ToString());

            if (!GlobalManager.DungeonBoardController.DungeonGrid.PositionIsValid(positionOfMatchingTile))
            {
                DebugLog($"SetupAdjacentWall Facing a non valid position - {absoluteSideConnection} at position " + dungeonTileController.Position.ToString());
                return;
            }

            if (GlobalManager.DungeonBoardController.DungeonGrid.PositionContainsExternalWall(positionOfMatchingTile))
            {
                DebugLog("SetupAdjacentWall facing an external wall");
                return;
            }

            DungeonTileController matchingDungeonTileController = GlobalManager.DungeonBoardController.DungeonGrid[positionOfMatchingTile];
            if (matchingDungeonTileController == null)
            {
                //No tile has been placed yet facing this wall;
                DebugLog("SetupAdjacentWall facing an empty Tile");
                return;
            }

            // The neighbour's side that faces back across the same edge.
            TileConnectionsEnum matchingConnectionToCheck = absoluteSideConnection.BuildMatchingConnection();
            DebugLog("SetupAdjacentWall Checking matching tile at position " + positionOfMatchingTile.ToString() + " against " + matchingConnectionToCheck.ToString());
            List<DungeonTileSideConnection> dungeonTileSideConnections = GetSideWalls(matchingDungeonTileController);

            foreach (DungeonTileSideConnection dungeonTileSideConnection in dungeonTileSideConnections)
            {
                TileConnectionsEnum connectionSide = dungeonTileSideConnection.RelativeConnectionSide
                        .FromRelativeToAbsolute(matchingDungeonTileController.Position.Rotation);

                if (connectionSide == matchingConnectionToCheck)
                {
                    DebugLog("SetupAdjacentWall Found matching adjacent wall");
                    // This wall is linked first. The back link is set only if the neighbour's wall
                    // has no partner yet; otherwise the link stays one-way and a warning is
                    // logged.
                    tileSideConnection.GetComponent<AssociatedAdjacentWall>().SetAdjacentWall(dungeonTileSideConnection.gameObject);

                    AssociatedAdjacentWall associatedAdjacentWall = dungeonTileSideConnection.GetComponent<AssociatedAdjacentWall>();
                    if (associatedAdjacentWall.AdjacentWall != null)
                    {
                        Debug.LogWarning("Matching adjacent wall already has adjacent wall set for wall at position " + dungeonTileSideConnection.transform.position.ToString());
                        return;
                    }

                    associatedAdjacentWall.SetAdjacentWall(tileSideConnection.gameObject);
                    return;
                }
            }
        }

        private void ProcessDefinitiveWalls(DungeonTileController dungeonTileController)
        {
            DebugLog("ProcessDefinitiveWalls Start " + dungeonTileController.Position.ToString());
            // Definitive walls are recorded on the tile's SideConnectionProcessMask; a tile without
            // one has nowhere to record them and is skipped.
            SideConnectionProcessMask sideConnectionProcessMask = dungeonTileController.GetComponent<SideConnectionProcessMask>();
            if (sideConnectionProcessMask == null)
            {
                return;
            }
            List<DungeonTileSideConnection> sideWalls = GetSideWalls(dungeonTileController);
            
            foreach (DungeonTileSideConnection sideWall in sideWalls)
            {
                // A wall is definitive when its mask already marks it, when its connection is
                // filtered on the board, or when the cell across it is off the grid or holds an
                // external wall. The relative side is stored, to match the mask's frame.
                TileConnectionsEnum absoluteConnectionSide = sideWall
                    .RelativeConnectionSide
                    .FromRelativeToAbsolute(dungeonTileController.Position.Rotation);

                DebugLog($"ProcessDefinitiveWalls Processing wall {absoluteConnectionSide}");
                
                if (IsMarkedAsDefinitiveWall(dungeonTileController, sideWall)
                    || GlobalManager.DungeonBoardController.ConnectionIsFiltered(dungeonTileController.Position, absoluteConnectionSide)
                    || IsAdjacentToExternalWall(dungeonTileController, absoluteConnectionSide))
                {
                    DebugLog($"ProcessDefinitiveWalls Setting TRUE {absoluteConnectionSide}");
                    sideConnectionProcessMask.AddDefinitiveWall(sideWall.RelativeConnectionSide);
                }
            }
        }

        /// <summary>
        /// Looks up the mask again on its own, so it returns false for a tile that has none.
        /// </summary>
        private bool IsMarkedAsDefinitiveWall(DungeonTileController dungeonTileController, DungeonTileSideConnection tileSideConnection)
        {
            if(!dungeonTileController.TryGetComponent(out SideConnectionProcessMask sideConnectionProcessMask))
            {
                return false;
            }

            if (sideConnectionProcessMask.RelativeDefinitiveWalls.HasFlag(tileSideConnection.RelativeConnectionSide))
            {
                DebugLog("ProcessDefinitiveWalls Forced by ProcessMask");
                return true;
            }

            return false;
        }

        /// <summary>
        /// True for a neighbour cell that is off the grid or holds an external wall; an empty cell
        /// inside the grid gives false.
        /// </summary>
        private bool IsAdjacentToExternalWall(DungeonTileController dungeonTileController, TileConnectionsEnum absoluteConnectionEnum)
        {
            TilePosition positionOfMatchingTile = dungeonTileController.GetPositionOfMatchingTileByConnectionSide(absoluteConnectionEnum);
            
            if (!GlobalManager.DungeonBoardController.DungeonGrid.PositionIsValid(positionOfMatchingTile))
            {
                DebugLog("ProcessDefinitiveWalls is adjacent to dungeon edge");
                return true;
            }
            
            if (GlobalManager.DungeonBoardController.DungeonGrid.PositionContainsExternalWall(positionOfMatchingTile))
            {
                DebugLog("ProcessDefinitiveWalls is adjacent to external wall");
                return true;
            }

            return false;
        }

        /// <summary>
        /// Messages are written only when the serialized _debug flag is set.
        /// </summary>
        protected void DebugLog(string message)
        {
            if (!_debug)
            {
                return;
            }
            Debug.Log("DungeonStructureProcessor : " + message);
        }
    }  
}
