/*
 * Builds and runs the dungeon board: it sizes the base and the grids, then fills them either from
 * a DungeonDefinition or from a saved BoardSnapshot, adding interaction tiles, grid walls, dungeon
 * tiles and external walls. Every object it or its spawners create is tracked in _spawnedPrefabs,
 * so the next build or ShutDown can destroy them. Three grids share the board's size: _dungeonGrid
 * holds tile controllers, _tileConnectionFilterGrid holds per-cell connection filters, and the
 * wall grid lives in the grid wall controller; SetupBaseFromSize must run before anything indexes
 * them. During play a tile is moved by the placement controller, RequestPlacementConfirmation runs
 * an exit path check and may ask through a dialog, and ConfirmPlacement commits the tile. Explore
 * walks from the starting rooms to switch rooms on and off, and ShiftDungeon moves all three grids
 * one step and rebuilds the starting row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Dungeon.Connectivity;
using DungeonTiles;
using Enums;
using Events;
using Game;
using Game.Save;
using Helpers;
using Managers;
using UI.Dialogs;
using UnityEngine;
using UnityEngine.Assertions;
using Visual.DungeonTileVisual;

namespace Dungeon
{
    /// <summary>
    /// Handles the construction of the dungeon
    /// </summary>
    public class DungeonBoardController : MonoBehaviour
    {
        #region Fields

        /// <summary>
        /// Scene references set in the inspector; the spawners and the placement controller get the
        /// grids from SetupBaseFromSize and drive the placing tile.
        /// </summary>
        [SerializeField] private GameObject _boardTable;
        [SerializeField] private GameObject _boardBase;
        [SerializeField] private GameObject _interactionGridContainer;
        [SerializeField] private GameObject _dungeonTileContainer;
        [SerializeField] private GameObject _interactionGridPrefab;
        [SerializeField] private DungeonExternalWallSpawner _externalWallSpawner;
        [SerializeField] private DungeonTilePlacementController _dungeonTilePlacementController;
        [SerializeField] private DungeonGridWallController _gridWallController;
        [Tooltip("Logs one line per exit path check: the starting and exit rooms found, the outcome of each walk and the verdict.")]
        [SerializeField] private bool _debugExitPathCheck;
        /// <summary>
        /// Used in seconds both as the interaction pause after a placement or a cancelled dialog,
        /// and as the destroy delay for tiles dropped during a shift.
        /// </summary>
        private const float PLACEMENT_INTERACTION_PAUSE = 0.3f;
        /// <summary>
        /// Label handed to the confirmation dialog when a placement would close the exit.
        /// </summary>
        private const string CLOSES_EXIT_LABEL = "ui_confirm_placement_closes_exit";
        /// <summary>
        /// Rooms that exploration and the exit path check start from; refilled by
        /// UpdateEntranceRooms and by RebuildStartingZone.
        /// </summary>
        private readonly List<DungeonTileRoom> _startingRoomList = new();
        /// <summary>
        /// Every object DespawnEntities will destroy; the same list is passed to both spawners in
        /// SetupBaseFromSize.
        /// </summary>
        private readonly List<GameObject> _spawnedPrefabs = new();
        /// <summary>
        /// Once retired, the check is skipped for every later placement until Initialize clears the
        /// flag or a snapshot restores it.
        /// </summary>
        private readonly DungeonExitPathCheck _exitPathCheck = new();

        /// <summary>
        /// Assigned near the end of Initialize; a snapshot restore does not set it.
        /// </summary>
        private DungeonDefinition _dungeonDefinition;
        private DungeonGrid _dungeonGrid;
        /// <summary>
        /// One filter per cell, the same width and height as _dungeonGrid; SetupBaseFromSize
        /// creates a filter for every cell.
        /// </summary>
        private TileConnectionFilter[,] _tileConnectionFilterGrid;
        private int _gridSizeX;
        private int _gridSizeY;
        /// <summary>
        /// Observer from the latest walk, set by Explore or by a snapshot restore, and set to null
        /// by DespawnEntities.
        /// </summary>
        private ExplorationObserver _lastExplorationData;

        #endregion

        #region Properties

        public GameObject InteractionGridContainer => _interactionGridContainer;
        public DungeonGrid DungeonGrid => _dungeonGrid;
        public DungeonExternalWallSpawner ExternalWallSpawner => _externalWallSpawner;
        public ExplorationObserver LastExplorationData => _lastExplorationData;
        public int StartingRoomCount => _startingRoomList.Count;
        public IReadOnlyList<DungeonTileRoom> StartingRooms => _startingRoomList;
        public int GridSizeX => _gridSizeX;
        public int GridSizeY => _gridSizeY;
        public GameObjectGrid WallGrid => _gridWallController.WallGrid;
        /// <summary>
        /// Exposes the flag that InitializeFromSnapshot reads back from
        /// BoardSnapshot.ExitPathCheckRetired.
        /// </summary>
        public bool ExitPathCheckRetired => _exitPathCheck.IsRetired;

        #endregion

        #region Dungeon editing

        /// <summary>
        /// A null cell counts as free; these overloads do no bounds check of their own, so the
        /// position must lie inside the grid.
        /// </summary>
        public bool TileIsFree(TilePosition position) =>
            _dungeonGrid[position.x, position.y] == null;

        public bool TileIsFree(GridPosition position) => _dungeonGrid[position.x, position.y] == null;

        public bool TileIsFree(int c, int y) => _dungeonGrid[c, y] == null;

        public bool HasFreeTiles() => _dungeonGrid.HasFreeTiles();

        /// <summary>
        /// Asks the filter of the given cell whether that side is blocked, with the connection
        /// given in board orientation.
        /// </summary>
        public bool ConnectionIsFiltered(TilePosition position, TileConnectionsEnum absoluteConnection) =>
            _tileConnectionFilterGrid[position.x, position.y].ConnectionIsFiltered(absoluteConnection);

        /// <summary>
        /// Classifies what lies across one side of a cell, testing in a fixed order: filtered,
        /// board edge, empty, external wall, closed door, wall, then opening. The first match wins,
        /// so a neighbour with a closed door on the facing side is DOOR even if it would also count
        /// as WALL. facingTile is null for FILTERED, BOARD_EDGE and EMPTY, and the neighbour for
        /// the rest.
        /// </summary>
        public TileConnectionFacingEnum GetConnectionFacing(TilePosition position,
            TileConnectionsEnum absoluteConnection, out DungeonTileController facingTile)
        {
            facingTile = null;
            if (ConnectionIsFiltered(position, absoluteConnection)) return TileConnectionFacingEnum.FILTERED;

            TilePosition facingTilePosition = ConnectionHelper
                .GetPositionOfMatchingTileByConnectionSide(position, absoluteConnection);
            if (!_dungeonGrid.PositionIsValid(facingTilePosition)) return TileConnectionFacingEnum.BOARD_EDGE;

            facingTile = _dungeonGrid[facingTilePosition];
            if (facingTile == null) return TileConnectionFacingEnum.EMPTY;

            if (facingTile.IsExternalWall)
                return TileConnectionFacingEnum.EXTERNAL_WALL;

            // BuildMatchingConnection gives the neighbour's side that meets absoluteConnection,
            // and that side is tested against the neighbour's closed doors.
            if (facingTile.DoorClosedConnections
                .HasFlag(ConnectionHelper.BuildMatchingConnection(absoluteConnection)))
                return TileConnectionFacingEnum.DOOR;

            // Every bit of absoluteConnection must appear in the neighbour's MatchingConnections;
            // if one is missing the side is a wall.
            if ((facingTile.MatchingConnections & absoluteConnection) != absoluteConnection)
                return TileConnectionFacingEnum.WALL;

            return TileConnectionFacingEnum.OPENING;
        }

        /// <summary>
        /// Refuses an occupied cell before spawning, so nothing is created on failure; otherwise
        /// spawns the prefab and hands it to the placement move.
        /// </summary>
        public bool SpawnPlacementTile(GameObject dungeonTilePrefab, TilePosition position)
        {
            if (!TileIsFree(position))
            {
                Debug.LogError(
                    $"DUNGEON BOARD CONTROLLER : Trying to spawn tile on an occupied location {position.x} {position.y}");
                return false;
            }

            DungeonTileController tileController = SpawnDungeonTile(dungeonTilePrefab);
            return MoveOnBoardPlacementDungeonTile(tileController, position);
        }

        /// <summary>
        /// Starts placement mode for a tile without writing it into _dungeonGrid; the cell stays
        /// free until ConfirmPlacement.
        /// </summary>
        public bool MoveOnBoardPlacementDungeonTile(DungeonTileController tileController, TilePosition position)
        {
            if (!TileIsFree(position))
            {
                Debug.LogError(
                    $"DUNGEON BOARD CONTROLLER : Trying to spawn tile on an occupied location {position.x} {position.y}");
                return false;
            }

            tileController.transform.SetParent(_dungeonTileContainer.transform);
            tileController.GetComponent<DungeonTileVisualController>().ActivatePlacementMode();

            // The same tile can be moved here many times, so it is tracked only once.
            if (!_spawnedPrefabs.Contains(tileController.gameObject))
                _spawnedPrefabs.Add(tileController.gameObject);

            // The tile starts at (0, -5, 0) before MovePlacingTile takes it to the target cell.
            PositionHelper.SetPosition(tileController.gameObject, new Vector3(0, -5, 0));
            _dungeonTilePlacementController.SetPlacingTile(tileController);
            _dungeonTilePlacementController.MovePlacingTile(position, true);
            return true;
        }

        public void InteractPlacementTile(DungeonTileController placementTileController)
        {
            _dungeonTilePlacementController.InteractPlacingTile(placementTileController);
        }

        /// <summary>
        /// Does nothing if the placing cell is taken. CONNECTED retires the check and commits,
        /// CLOSED defers to the dialog, and any other verdict, NOT_APPLICABLE included, commits at
        /// once.
        /// </summary>
        public void RequestPlacementConfirmation()
        {
            if (!TileIsFree(_dungeonTilePlacementController.PlacingPosition))
                return;

            switch (EvaluateExitPathForPlacement())
            {
                case ExitPathVerdictEnum.CONNECTED:
                    // After this, EvaluateExitPathForPlacement answers NOT_APPLICABLE until the
                    // flag is reset.
                    _exitPathCheck.Retire();
                    ConfirmPlacement();
                    break;
                case ExitPathVerdictEnum.CLOSED:
                    AskBeforeClosingExit();
                    break;
                default:
                    ConfirmPlacement();
                    break;
            }
        }

        /// <summary>
        /// Returns NOT_APPLICABLE when the check is retired or the game.exit_path_warning setting
        /// is off. Otherwise it evaluates a PlacementBoardView made of the committed grid, the tile
        /// still being placed and the filters. Any exception is logged and also yields
        /// NOT_APPLICABLE, so a failing check never blocks a placement.
        /// </summary>
        private ExitPathVerdictEnum EvaluateExitPathForPlacement()
        {
            if (_exitPathCheck.IsRetired) return ExitPathVerdictEnum.NOT_APPLICABLE;
            if (!Settings.SettingsService.GetBool("game.exit_path_warning"))
                return ExitPathVerdictEnum.NOT_APPLICABLE;

            try
            {
                DungeonTileController placementTile = _dungeonTilePlacementController.PlacingDungeonTileController;
                PlacementBoardView view =
                    new(_dungeonGrid, placementTile, _tileConnectionFilterGrid);
                return _exitPathCheck.Evaluate(view, _dungeonGrid, _startingRoomList, _debugExitPathCheck);
            }
            catch (Exception exception)
            {
                Debug.LogError(
                    $"DUNGEON BOARD CONTROLLER : Exit path check failed, placing without it - {exception}");
                return ExitPathVerdictEnum.NOT_APPLICABLE;
            }
        }

        /// <summary>
        /// With no dialog the tile is committed without asking; with a dialog already open the
        /// request is dropped and the player must confirm again.
        /// </summary>
        private void AskBeforeClosingExit()
        {
            ConfirmationDialogController dialog = GlobalManager.ConfirmationDialogController;
            if (dialog == null)
            {
                Debug.LogWarning(
                    "DUNGEON BOARD CONTROLLER : No confirmation dialog to warn about the exit with, placing without asking");
                ConfirmPlacement();
                return;
            }

            if (dialog.IsOpen)
            {
                Debug.LogWarning(
                    "DUNGEON BOARD CONTROLLER : Confirmation dialog busy, the placement is not confirmed");
                return;
            }

            GameContext gameContext = GlobalManager.GameContext;
            // Interaction stays off while the dialog is up; both callbacks turn it back on before
            // doing anything else.
            gameContext.DisableInteraction();
            dialog.Open(
                CLOSES_EXIT_LABEL,
                onConfirm: () =>
                {
                    gameContext.EnableInteraction();
                    // The placing tile may be gone by the time the player confirms, in which case
                    // nothing is committed. Confirming retires the check, so the warning is shown
                    // once per board.
                    if (_dungeonTilePlacementController.PlacingDungeonTileController == null) return;
                    _exitPathCheck.Retire();
                    ConfirmPlacement();
                },
                onCancel: () =>
                {
                    gameContext.EnableInteraction();
                    // Cancel leaves the tile in placement and adds the usual short pause before
                    // input resumes.
                    gameContext.TemporarilyDisableInteraction(PLACEMENT_INTERACTION_PAUSE);
                });
        }

        /// <summary>
        /// Returns false and changes nothing if the placing cell is taken. The tile slides into
        /// place, which raises the movement end event when the tween ends. It then learns its
        /// position, leaves placement mode, masks its cell's filter and is released by the
        /// placement controller. Only after that is it written into _dungeonGrid and the placed
        /// event raised with false, where PlaceNewDungeonTile passes true.
        /// </summary>
        public bool ConfirmPlacement()
        {
            TilePosition placingPosition = _dungeonTilePlacementController.PlacingPosition;

            if (!TileIsFree(placingPosition))
                return false;

            // Read before StopPlacingTile so the reference is at hand for the steps after it.
            DungeonTileController placedDungeonTile = _dungeonTilePlacementController.PlacingDungeonTileController;

            PlaceTile(placedDungeonTile.gameObject, placingPosition, true);
            placedDungeonTile.TilePlaced(placingPosition);
            placedDungeonTile.GetComponent<DungeonTileVisualController>().DeactivatePlacementMode();
            _tileConnectionFilterGrid[placingPosition.x, placingPosition.y].ApplyRoomConnectionMask(placedDungeonTile);
            _dungeonTilePlacementController.StopPlacingTile();
            _dungeonGrid[placingPosition.x, placingPosition.y] = placedDungeonTile;
            GameEventDispatcher.InvokeOnDungeonTilePlaced(new DungeonTilePlacedEvent(placedDungeonTile.gameObject, false));
            GlobalManager.GameContext.TemporarilyDisableInteraction(PLACEMENT_INTERACTION_PAUSE);

            return true;
        }

        /// <summary>
        /// The order matters: despawn first, then SetupBase, because it creates the grids and hands
        /// them to the spawners; tiles are built before external walls, and starting rooms are
        /// gathered last from the tile container.
        /// </summary>
        public void Initialize(DungeonDefinition dungeonDefinition)
        {
            DespawnEntities();
            _exitPathCheck.SetRetired(false);
            SetupBase(dungeonDefinition);

            // Build grid
            BuildInteractionGrid(dungeonDefinition);

            // Spawn grid walls
            BuildGridWalls(dungeonDefinition);

            // Build dungeon
            BuildDungeon(dungeonDefinition);

            // Add external walls
            BuildExternalWalls(dungeonDefinition);

            UpdateEntranceRooms();

            _dungeonDefinition = dungeonDefinition;
            // An empty entrance cell is logged and ends the method before the build end event, so
            // listeners are not told the build finished.
            if (TileIsFree(_dungeonDefinition.DungeonEntrancePosition))
            {
                Debug.LogError("Entreance room is not correctly initialized ad " +
                               _dungeonDefinition.DungeonEntrancePosition);
                return;
            }

            Debug.Log($"DungeonBoardController : Dungeon build complete");
            GameEventDispatcher.InvokeOnDungeonBuildEnd(new DungeonBuildEndEvent());
        }

        /// <summary>
        /// Mirrors Initialize, but wall positions and rotations come from the snapshot, and each
        /// tile prefab is resolved by its key; a key the registry cannot resolve is logged and that
        /// tile is skipped.
        /// </summary>
        public void InitializeFromSnapshot(BoardSnapshot boardSnapshot)
        {
            DespawnEntities();
            _exitPathCheck.SetRetired(boardSnapshot.ExitPathCheckRetired);
            SetupBaseFromSize(boardSnapshot.GridSizeX, boardSnapshot.GridSizeY);
            BuildInteractionGrid(boardSnapshot.GridSizeX, boardSnapshot.GridSizeY);

            foreach (GridWallSnapshot gridWallSnapshot in boardSnapshot.GridWalls)
            {
                DungeonGridWallSource wallSource = new();
                wallSource.SetPosition(new GridPosition(gridWallSnapshot.X, gridWallSnapshot.Y));
                wallSource.SetRotation(gridWallSnapshot.Rotation);
                _gridWallController.SpawnGridWall(wallSource);
            }

            RunContentRegistry registry = GlobalManager.RunContentRegistry;
            List<(DungeonTileController Controller, TileSnapshot Snapshot)> restored = new();
            foreach (TileSnapshot tileSnapshot in boardSnapshot.Tiles)
            {
                if (!registry.TryResolveTile(tileSnapshot.PrefabKey, out GameObject tilePrefab))
                {
                    Debug.LogError(
                        $"DUNGEON BOARD CONTROLLER : Cannot restore tile '{tileSnapshot.PrefabKey}'");
                    continue;
                }

                DungeonTileController tileController = SpawnDungeonTileForRestore(tilePrefab, tileSnapshot);
                if (tileController != null) restored.Add((tileController, tileSnapshot));
            }

            // All tiles are in _dungeonGrid before any snapshot is applied, so each tile applies
            // its state with the whole board present.
            foreach ((DungeonTileController Controller, TileSnapshot Snapshot) entry in restored)
                entry.Controller.ApplySnapshot(entry.Snapshot);

            // External walls come from the current game mode, since no definition exists on this
            // path.
            _externalWallSpawner.BuildExternalWalls(GlobalManager.GameContext.GameMode);
            UpdateEntranceRooms();
            RebuildExplorationDataAfterRestore();

            // Applied after RebuildExplorationDataAfterRestore, so the saved per-tile exploration
            // state is set after the fresh walk.
            foreach ((DungeonTileController Controller, TileSnapshot Snapshot) entry in restored)
                entry.Controller.ApplyExplorationSnapshot(entry.Snapshot);

            // Both coroutines start in this frame; room activation waits one frame and the build
            // end waits two, so activation runs first.
            StartCoroutine(ActivateRestoredRoomsNextFrame());

            Debug.Log($"DungeonBoardController : Restored {restored.Count} tiles from snapshot " +
                      $"(frame {Time.frameCount})");

            StartCoroutine(RaiseBuildEndAfterTilesetSwap());
        }

        /// <summary>
        /// Broadcasts the build end of a snapshot restore once the tileset swap from the restore is done.
        /// </summary>
        private IEnumerator RaiseBuildEndAfterTilesetSwap()
        {
            // Two frames, one more than ActivateRestoredRoomsNextFrame waits.
            yield return null;
            yield return null;

            // Inactive objects are searched too. Without a processor, broken internal walls are
            // still removed but side walls are left untouched.
            DungeonStructureProcessor structureProcessor =
                FindAnyObjectByType<DungeonStructureProcessor>(FindObjectsInactive.Include);
            if (structureProcessor == null)
                Debug.LogWarning(
                    "DUNGEON BOARD CONTROLLER : No DungeonStructureProcessor - restored tiles keep no side walls");

            foreach (DungeonTileController tile in _dungeonGrid.GetAllTiles())
            {
                if (tile.IsExternalWall) continue;
                tile.RemoveBrokenInternalWalls();
                if (structureProcessor == null) continue;
                structureProcessor.RemoveSideWallsFromOpenedConnections(tile);
                structureProcessor.RebuildSideWallsFromConnections(tile);
            }

            // The build end event is raised whether or not a processor was found; the duplicate
            // log needs one.
            GameEventDispatcher.InvokeOnDungeonBuildEnd(new DungeonBuildEndEvent());
            if (structureProcessor != null)
                structureProcessor.LogDuplicateSideWalls("after restore");
        }

        /// <summary>
        /// Explored flags, the reachable set and the detour multipliers vanish with the observer that ran
        /// at the original build, so a restored dungeon derives them with a fresh walk.
        /// </summary>
        private void RebuildExplorationDataAfterRestore()
        {
            // Unlike Explore, this only stores the observer: no room is activated, no encounter
            // triggered and no exploration end event raised.
            ExplorationObserver explorationObserver = new();
            GlobalManager.DungeonExploration.Explore(_dungeonGrid, _startingRoomList, explorationObserver);
            _lastExplorationData = explorationObserver;
        }

        /// <summary>
        /// Runs one frame after the activation snapshot, so OnEnable and Start of every tile have
        /// finished and the Deactivate found here is the final answer for the tiles that fail
        /// restore-aware exploration checks.
        /// </summary>
        private IEnumerator ActivateRestoredRoomsNextFrame()
        {
            yield return null;

            // Null entries are skipped. Rooms that pass the restore check are activated with
            // encounter interactions; explored rooms that fail are deactivated; unexplored rooms
            // that fail are left as they are.
            foreach (DungeonTileRoom dungeonTileRoom in _dungeonGrid.GetAllTileRooms())
            {
                if (dungeonTileRoom == null) continue;
                if (dungeonTileRoom.ShouldBeActiveAfterRestore())
                {
                    dungeonTileRoom.Activate();
                    dungeonTileRoom.EnableEncounterInteractions();
                }
                else if (dungeonTileRoom.Explored)
                {
                    dungeonTileRoom.Deactivate();
                    dungeonTileRoom.DisableEncounters();
                }
            }

            GlobalManager.GameObjectiveSystem.RefreshObjectiveFeedback();
        }

        /// <summary>
        /// Returns null and tracks nothing if the builder gives no controller. The tile is placed
        /// at once with the saved rotation, its encounter snapshots are reapplied, its filter is
        /// masked and it is written into the grid. No placed event is raised, unlike
        /// PlaceNewDungeonTile.
        /// </summary>
        private DungeonTileController SpawnDungeonTileForRestore(GameObject tilePrefab, TileSnapshot tileSnapshot)
        {
            DungeonTileController controller =
                GlobalManager.DungeonTileBuilder.BuildDungeonTileForRestore(tilePrefab, _dungeonTileContainer.transform, tileSnapshot);
            if (controller == null) return null;

            _spawnedPrefabs.Add(controller.gameObject);

            TilePosition position = new(tileSnapshot.X, tileSnapshot.Y, tileSnapshot.Rotation);
            PlaceTile(controller.gameObject, position);
            controller.TilePlaced(position);
            controller.ReapplyEncounterSnapshots();
            _tileConnectionFilterGrid[tileSnapshot.X, tileSnapshot.Y].ApplyRoomConnectionMask(controller);
            _dungeonGrid[tileSnapshot.X, tileSnapshot.Y] = controller;

            return controller;
        }

        /// <summary>
        /// Rebuilds the list from every DungeonStartRoom under the tile container, inactive ones
        /// included (the true argument). Only those with a DungeonTileRoom on the same object
        /// count; finding none is logged and leaves the list empty.
        /// </summary>
        private void UpdateEntranceRooms()
        {
            _startingRoomList.Clear();

            DungeonStartRoom[] _entranceRooms =
                _dungeonTileContainer.GetComponentsInChildren<DungeonStartRoom>(true);
            foreach (DungeonStartRoom startRoom in _entranceRooms)
            {
                if (startRoom.TryGetComponent(out DungeonTileRoom room))
                {
                    _startingRoomList.Add(room);
                }
            }

            if (_startingRoomList.Count == 0)
            {
                Debug.LogError("DungeonBoardController : No starting room found in the dungeon");
                return;
            }

            Debug.Log("DungeonBoardController : Found " + _startingRoomList.Count +
                      " starting rooms in the dungeon");
        }


        public void ShutDown()
        {
            DespawnEntities();
        }

        /// <summary>
        /// Despawn all items
        /// </summary>
        private void DespawnEntities()
        {
            Debug.Log($"DungeonBoardController : Despawning {_spawnedPrefabs.Count} objects");
            foreach (GameObject boardElement in _spawnedPrefabs)
            {
                if (boardElement == null) continue;
                // Destroy only completes at the end of the frame, so unparenting first keeps the
                // object out of searches under its parent, such as UpdateEntranceRooms, in this
                // same frame.
                boardElement.transform.SetParent(null, false);
                Destroy(boardElement);
            }

            _spawnedPrefabs.Clear();
            _lastExplorationData = null;
            _startingRoomList.Clear();
        }


        /// <summary>
        /// Walks from the starting rooms, activates every explored room, then deactivates the
        /// explored ones that are not reachable, triggers item encounters for explored rooms,
        /// stores the observer and raises the exploration end event.
        /// </summary>
        public ExplorationObserver Explore()
        {
            Debug.Log($"DungeonBoardController : Starting Exploration");
            ExplorationObserver explorationObserver = new();
            GlobalManager.DungeonExploration.Explore(_dungeonGrid, _startingRoomList, explorationObserver);

            ActivateRooms(explorationObserver.ExploredRoomList);
            // ActivateRooms has already run on every explored room, so an explored but unreachable
            // room is switched on and then switched off here.
            DisableNonReachableRooms();
            ManageEncounters(explorationObserver.ExploredRoomList, explorationObserver);
            _lastExplorationData = explorationObserver;
            GameEventDispatcher.InvokeOnDungeonExplorationEnd(new DungeonExplorationEndEvent(explorationObserver));
            return explorationObserver;
        }

        private void ActivateRooms(List<DungeonTileRoom> roomList)
        {
            foreach (DungeonTileRoom dungeonTileRoom in roomList)
            {
                dungeonTileRoom.Activate();
            }
        }

        private void DisableNonReachableRooms()
        {
            foreach (DungeonTileRoom dungeonTileRoom in _dungeonGrid.GetAllTileRooms().Where(room =>
                         room.Explored && !room.Reachable))
            {
                dungeonTileRoom.Deactivate();
                dungeonTileRoom.DisableEncounters();
            }
        }

        /// <summary>
        /// Triggers item encounters in each room of the given list.
        /// </summary>
        private void ManageEncounters(List<DungeonTileRoom> roomList, ExplorationObserver explorationObserver)
        {
            foreach (DungeonTileRoom dungeonTileRoom in roomList)
            {
                dungeonTileRoom.TriggerItemEncountersOnExploration();
            }
        }

        private void SetupBase(DungeonDefinition dungeonDefinition)
        {
            SetupBaseFromSize(dungeonDefinition.SizeX, dungeonDefinition.SizeY);
        }

        /// <summary>
        /// Positions both containers so the board sits around the origin. The offsets use integer
        /// division: for sizeX 7, 7 / 2 = 3 gives x = -(3 - 0.5) * 10 = -25; for sizeX 8 it is -35;
        /// for sizeY 9, 9 / 2 = 4 gives z = -(4 - 1) * 10 = -30.
        /// </summary>
        private void SetupBaseFromSize(int sizeX, int sizeY)
        {
            _gridSizeX = sizeX;
            _gridSizeY = sizeY;

            Vector3 gridOffset = _interactionGridContainer.transform.localPosition;
            gridOffset.x = -(_gridSizeX / 2 - 0.5f) * 10;
            gridOffset.z = -(_gridSizeY / 2 - 1) * 10;
            _interactionGridContainer.transform.localPosition = gridOffset;

            // The tile container takes the same x and z offset but keeps its own height.
            gridOffset.y = _dungeonTileContainer.transform.localPosition.y;
            _dungeonTileContainer.transform.localPosition = gridOffset;

            _boardBase.transform.localScale = new Vector3(_gridSizeX, 1, _gridSizeY);
            // New grids replace any earlier ones, so the spawners must be initialized again below
            // to see them.
            _dungeonGrid = new DungeonGrid(_gridSizeX, _gridSizeY);
            _tileConnectionFilterGrid = new TileConnectionFilter[_gridSizeX, _gridSizeY];
            for (int w = 0; w < _gridSizeX; w++)
            {
                for (int l = 0; l < _gridSizeY; l++)
                {
                    _tileConnectionFilterGrid[w, l] = new TileConnectionFilter();
                }
            }

            _externalWallSpawner.Initialize(_dungeonGrid, _spawnedPrefabs, _dungeonTileContainer.transform,
                _gridSizeX, _gridSizeY);
            _gridWallController.Initialize(_dungeonGrid, _tileConnectionFilterGrid, _spawnedPrefabs,
                _interactionGridContainer.transform, _gridSizeX, _gridSizeY);
        }

        private void BuildInteractionGrid(DungeonDefinition dungeonDefinition)
        {
            BuildInteractionGrid(dungeonDefinition.SizeX, dungeonDefinition.SizeY);
        }

        /// <summary>
        /// Only inner cells get an interaction tile, from 1 to size - 2 on each axis: a width of 7
        /// gives columns 1 to 5, and a size below 3 gives none. Each tile faces N and is placed at
        /// once, so each raises its own movement end event with false.
        /// </summary>
        private void BuildInteractionGrid(int sizeX, int sizeY)
        {
            for (int w = 1; w < sizeX - 1; w++)
            {
                for (int l = 1; l < sizeY - 1; l++)
                {
                    GameObject interactionGridObject =
                        SpawnInteractionGridTile(_interactionGridPrefab, _interactionGridContainer.transform);

                    TilePosition position = new TilePosition(w, l, TileRotationEnum.N);
                    interactionGridObject.GetComponent<DungeonTileController>().SetGridPosition(position);

                    PlaceTile(interactionGridObject, position);
                }
            }
        }

        private GameObject SpawnInteractionGridTile(GameObject prefab, Transform parent)
        {
            // Global settings as localScale will change this prefab's scale
            GameObject gameObject = Instantiate(prefab, parent, false);
            // Tracked so DespawnEntities removes interaction tiles along with everything else.
            _spawnedPrefabs.Add(gameObject);
            return gameObject;
        }

        private void BuildGridWalls(DungeonDefinition dungeonDefinition)
        {
            _gridWallController.BuildGridWalls(dungeonDefinition);
        }

        public GameObject SpawnGridWall(DungeonGridWallSource gridWallSource)
        {
            return _gridWallController.SpawnGridWall(gridWallSource);
        }

        private void BuildExternalWalls(DungeonDefinition dungeonDefinition)
        {
            _externalWallSpawner.BuildExternalWalls(dungeonDefinition);
        }

        /// <summary>
        /// The smooth path tweens only the position over 0.05 and raises the movement end event
        /// with true when the tween ends. The instant path sets position and rotation together and
        /// raises the event with false right away.
        /// </summary>
        private void PlaceTile(GameObject tileObject, TilePosition position, bool smooth = false)
        {
            Vector3 localPosition = ConversionHelper.TilePositionToLocalPosition(position);

            if (smooth)
            {
                tileObject.SmoothPosition(localPosition, 0.05f);
                tileObject.SetCallbackOnMovementComplete(() =>
                {
                    GameEventDispatcher.InvokeOnDungeonTilePlacedMovementEnd(
                        new DungeonTilePlacedMovementEndEvent(true));
                });
            }
            else
            {
                tileObject.transform.SetLocalPositionAndRotation(localPosition,
                    ConversionHelper.RotationEnumToRotation(position.Rotation));
                GameEventDispatcher.InvokeOnDungeonTilePlacedMovementEnd(
                    new DungeonTilePlacedMovementEndEvent(false));
            }
        }

        /// <summary>
        /// Visits every cell column by column; cells whose source has no prefab are left empty by
        /// PlaceNewDungeonTile.
        /// </summary>
        private void BuildDungeon(DungeonDefinition dungeonDefinition)
        {
            for (int x = 0; x < dungeonDefinition.SizeX; x++)
            {
                for (int y = 0; y < dungeonDefinition.SizeY; y++)
                {
                    DungeonTileSource dungeonTileSource = dungeonDefinition.TileSourceMatrix[x, y];
                    PlaceNewDungeonTile(dungeonTileSource, x, y);
                }
            }
        }

        /// <summary>
        /// Uses the coordinates stored in the source instead of separate ones.
        /// </summary>
        public DungeonTileController PlaceNewDungeonTile(DungeonTileSource dungeonTileSource)
        {
            return PlaceNewDungeonTile(dungeonTileSource, dungeonTileSource.X, dungeonTileSource.Y);
        }

        /// <summary>
        /// Returns null, with no error log, when the source has no prefab. Otherwise the tile is
        /// placed at once, masks its cell's filter, is written into the grid and raises the placed
        /// event with true.
        /// </summary>
        public DungeonTileController PlaceNewDungeonTile(DungeonTileSource dungeonTileSource, int x, int y)
        {
            if (dungeonTileSource.DungeonTilePrefab == null) return null;

            DungeonTileController dungeonTile = SpawnDungeonTile(dungeonTileSource);
            if (dungeonTile == null) return null;

            TilePosition position = new(x, y, dungeonTileSource.Rotation);
            PlaceTile(dungeonTile.gameObject, position);
            dungeonTile.TilePlaced(position);
            _tileConnectionFilterGrid[x, y]
                .ApplyRoomConnectionMask(dungeonTile);
            _dungeonGrid[x, y] = dungeonTile;
            GameEventDispatcher.InvokeOnDungeonTilePlaced(new DungeonTilePlacedEvent(dungeonTile.gameObject, true));

            return dungeonTile;
        }

        /// <summary>
        /// Logs and returns null when the source has no prefab.
        /// </summary>
        private DungeonTileController SpawnDungeonTile(DungeonTileSource dungeonTileSource)
        {
            if (dungeonTileSource.DungeonTilePrefab == null)
            {
                Debug.LogError("DUNGEON BOARD CONTROLLER : DungeonTileSource has no prefab assigned");
                return null;
            }

            return SpawnDungeonTile(dungeonTileSource.DungeonTilePrefab);
        }

        /// <summary>
        /// Builds the tile under the tile container and tracks it; the tile is neither placed nor
        /// written into the grid here.
        /// </summary>
        public DungeonTileController SpawnDungeonTile(GameObject dungeonTilePrefab)
        {
            DungeonTileController dungeonTile =
                GlobalManager.DungeonTileBuilder.BuildDungeonTile(dungeonTilePrefab, _dungeonTileContainer.transform);

            _spawnedPrefabs.Add(dungeonTile.gameObject);
            return dungeonTile;
        }

        public void ShiftDungeon(TileRotationEnum direction)
        {
            // Add a new starting row at the edge of the shift prior to moving the tiles
            // so the starting tiles are not interactable
            RebuildStartingZone(direction);

            // Shift dungeon grids
            DungeonGridShiftLogic.ShiftDungeonFilterGrid(_tileConnectionFilterGrid, direction);
            // The filter, wall and tile grids move in the same direction in one pass, so a tile
            // stays lined up with its filter and walls.
            DungeonGridShiftLogic.ShiftDungeonElementGrid<GameObject>(_gridWallController.WallGrid, direction);
            DungeonGridShiftLogic.ShiftDungeonElementGrid<DungeonTileController>(_dungeonGrid, direction);

            // Refill grids with new tiles
            DungeonBoardRefillLogic.RefillTiles(_dungeonGrid, direction);

            FillStartingZone(direction);

            // The count is incremented before the event so listeners receive the updated value.
            GlobalManager.GameContext.IncrementDungeonShiftCount();
            GameEventDispatcher.InvokeOnDungeonShifted(
                new DungeonShiftEvent(GlobalManager.GameContext.DungeonShiftCount));
        }

        /// <summary>
        /// Destroy tiles in the starting border area and calculate the new starting tiles 
        /// </summary>
        /// <returns>The number of starting rooms</returns>
        private int RebuildStartingZone(TileRotationEnum direction)
        {
            // Only a south shift is handled. Row 1 is scanned from column 1 to Width - 2; a tile
            // with reachable rooms adds them as starting rooms, and any other tile is removed from
            // the grid. Other directions log a warning and leave the list empty.
            _startingRoomList.Clear();
            // Handle destructions and start room search in the starting area
            if (direction == TileRotationEnum.S)
            {
                for (int x = 1; x <= _dungeonGrid.Width - 2; x++)
                {
                    if (_dungeonGrid[x, 1] == null) continue;

                    DungeonTileController dungeonTile = _dungeonGrid[x, 1];

                    List<DungeonTileRoom> startingRooms = DungeonTileHelper.GetReachableRooms(dungeonTile);
                    if (startingRooms.Count > 0)
                    {
                        _startingRoomList.AddRange(startingRooms);
                    }
                    else
                    {
                        // The tile slides 5 down and 10 back on z, and Destroy waits
                        // PLACEMENT_INTERACTION_PAUSE seconds, giving the slide that long to play.
                        PositionHelper.SmoothShiftPosition(dungeonTile.gameObject, new Vector3(0, -5, -1 * 10));
                        Destroy(dungeonTile.gameObject, PLACEMENT_INTERACTION_PAUSE);
                        _dungeonGrid[x, 1] = null;
                    }
                }
            }
            else
            {
                Debug.LogWarning(
                    "DUNGEON BOARD CONTROLLER : Non supported shift direction for remapping starting rooms");
            }


            return _startingRoomList.Count;
        }

        /// <summary>
        /// After a south shift, an empty cell at (1, 0) or at (_gridSizeX - 2, 0) clears the
        /// matching corner cell and raises a new SW or SE corner from 5 below; the south wall
        /// pieces rise the same way. The starting room list itself is left untouched.
        /// </summary>
        private int FillStartingZone(TileRotationEnum direction)
        {
            if (direction == TileRotationEnum.S)
            {
                if (_dungeonGrid[1, 0] == null)
                {
                    PurgeGridPosition(0, 0);
                    _externalWallSpawner
                        .SpawnExternalWallCorner_SW()
                        .SmoothPositionFromOffset(new Vector3(0f, -5f, 0f));
                }

                if (_dungeonGrid[_gridSizeX - 2, 0] == null)
                {
                    PurgeGridPosition(_gridSizeX - 1, 0);
                    _externalWallSpawner
                        .SpawnExternalWallCorner_SE()
                        .SmoothPositionFromOffset(new Vector3(0f, -5f, 0f));
                }

                _externalWallSpawner.SpawnExternalWall_S().ForEach(w => w.SmoothPositionFromOffset(new Vector3(0f, -5f, 0f)));
            }
            else
            {
                Debug.LogWarning(
                    "DUNGEON BOARD CONTROLLER : Non supported shift direction for remapping starting rooms");
            }

            return _startingRoomList.Count;
        }

        /// <summary>
        /// Does nothing on an empty cell. Otherwise the object is hidden at once, destroyed after
        /// 0.1 seconds, and the cell is freed straight away so the grid can take a new tile.
        /// </summary>
        public void PurgeGridPosition(int x, int y)
        {
            if (_dungeonGrid[x, y] == null)
                return;

            _dungeonGrid[x, y].gameObject.SetActive(false);
            Destroy(_dungeonGrid[x, y].gameObject, .1f);
            _dungeonGrid[x, y] = null;
        }

        #endregion
    }
}
