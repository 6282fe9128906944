/*
 * Holds one room of a dungeon tile: its connection bitmasks, its encounters and its visual
 * controllers, plus save and restore of that state. Placement turns the room's relative open and
 * closed sides into absolute ones, clips them with a connection mask and derives matching
 * connections; later edits to the open set pass through the same clipping. Encounters are either
 * rolled into slots and spawned, or rebuilt from snapshots, and each spawned encounter joins the
 * room's list, which the exploration checks and interaction toggles walk. Restoring needs
 * DiscardLiveEncounters before SpawnEncountersFromSnapshot, and ReapplyEncounterSnapshots
 * afterwards to apply saved poses.
 */
using System.Collections.Generic;
using System.Linq;
using Encounters;
using Enums;
using Game.Save;
using Helpers;
using Managers;
using UnityEngine;
using Visual.RoomVisualControllers;

// ReSharper disable SuggestVarOrType_SimpleTypes
namespace DungeonTiles
{
    public class DungeonTileRoom : MonoBehaviour
    {
        #region Properties

        public List<EncounterController> EncounterControllerList => _encounterControllerList;
        public List<DungeonTileRoomConnection> RoomConnectionList => _roomConnectionList;
        /// <summary>
        /// Zero when the spawner list is not assigned.
        /// </summary>
        public int EncounterSpawnerCount => _encounterSpawnerList?.Count ?? 0;
        public GameObject RenderObject => _roomRenderObject;
        public DungeonTileController DungeonTileController => _dungeonTileController;
        public TileConnectionsEnum BaseOpenConnections => _baseOpenConnections;
        public TileConnectionsEnum AbsoluteBaseOpenConnections => _absoluteBaseOpenConnections;
        public TileConnectionsEnum OpenConnections => _openConnections;
        public TileConnectionsEnum ClosedConnections => _closedConnections;
        public TileConnectionsEnum MatchingConnections => _matchingConnections;
        public bool Explored => _explored;
        public bool Reachable => _reachable;

        #endregion

        #region Fields

        /// <summary>
        /// Open sides as authored, relative to the unrotated tile.
        /// </summary>
        [SerializeField]
        private TileConnectionsEnum _baseOpenConnections;

        /// <summary>
        /// Authored closed sides; TilePlaced rewrites this field in absolute form and masking adds
        /// sides to it.
        /// </summary>
        [SerializeField]
        private TileConnectionsEnum _closedConnections;

        [SerializeField]
        private GameObject _roomRenderObject;

        /// <summary>
        /// Order matters: a spawner's position in this list is saved as its index and used as a
        /// restore fallback.
        /// </summary>
        [SerializeField]
        private List<EncounterSpawner> _encounterSpawnerList;

        [SerializeField]
        private List<RoomVisualController> _roomVisualControllerList;

        private DungeonTileController _dungeonTileController;
        private TileConnectionsEnum _openConnections;
        private TileConnectionsEnum _matchingConnections;
        /// <summary>
        /// Absolute open sides right after placement, captured before the mask is applied.
        /// </summary>
        private TileConnectionsEnum _absoluteBaseOpenConnections;
        private bool _explored;
        private bool _reachable;
        /// <summary>
        /// Defaults to all eight side bits, so nothing is clipped until a narrower mask is set.
        /// </summary>
        private TileConnectionsEnum _connectionMask = TileConnectionsEnum.N1 |
                                                     TileConnectionsEnum.N2 |
                                                     TileConnectionsEnum.E1 |
                                                     TileConnectionsEnum.E2 |
                                                     TileConnectionsEnum.S1 |
                                                     TileConnectionsEnum.S2 |
                                                     TileConnectionsEnum.O1 |
                                                     TileConnectionsEnum.O2;

        /// <summary>
        /// Every encounter spawned by this room; blocking checks, interaction toggles, deploy and
        /// snapshot capture all iterate this list.
        /// </summary>
        private List<EncounterController> _encounterControllerList = new List<EncounterController>();

        private List<DungeonTileRoomConnection> _roomConnectionList = new List<DungeonTileRoomConnection>();

        // Restored encounters with their snapshots, reapplied once the room has been finalized.
        private readonly List<(EncounterController Controller, EncounterSnapshot Snapshot)> _pendingEncounterSnapshots =
            new List<(EncounterController Controller, EncounterSnapshot Snapshot)>();

        /// <summary>
        /// Matches by GameObject identity; -1 when the object is null, the list is unassigned or
        /// the object is not one of the room's spawners.
        /// </summary>
        private int ResolveSpawnerIndex(GameObject spawnerObject)
        {
            if (spawnerObject == null || _encounterSpawnerList == null)
            {
                return -1;
            }

            for (var i = 0; i < _encounterSpawnerList.Count; i++)
            {
                if (_encounterSpawnerList[i] != null && _encounterSpawnerList[i].gameObject == spawnerObject)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Path from the tile root to the spawner; null when either end is missing, which
        /// CaptureSnapshot records as HasSpawnerPath false.
        /// </summary>
        private string BuildSpawnerPath(GameObject spawnerObject)
        {
            if (spawnerObject == null || _dungeonTileController == null)
            {
                return null;
            }

            return RunSnapshotPath.Build(_dungeonTileController.transform, spawnerObject.transform);
        }

        private GameObject ResolveSpawnerObject(EncounterSnapshot encounterSnapshot)
        {
            var tileRoot = _dungeonTileController == null ? null : _dungeonTileController.transform;

            // Resolve by GameObject name path first.
            if (tileRoot != null && encounterSnapshot.HasSpawnerPath)
            {
                var resolvedObject = RunSnapshotPath.Resolve(tileRoot, encounterSnapshot.SpawnerPath);
                if (resolvedObject != null)
                {
                    return resolvedObject;
                }
            }

            // The path lookup was unavailable or failed, so the index and then spawner 0 are
            // tried.
            if (_encounterSpawnerList == null || _encounterSpawnerList.Count == 0)
            {
                return null;
            }

            // Fall back to the snapshot's spawner index.
            var spawnerIndex = encounterSnapshot.SpawnerIndex;
            // An in-range index returns that entry even when it is null, without falling back to
            // spawner 0.
            if (spawnerIndex >= 0 && spawnerIndex < _encounterSpawnerList.Count)
            {
                return _encounterSpawnerList[spawnerIndex] == null
                    ? null
                    : _encounterSpawnerList[spawnerIndex].gameObject;
            }

            // Example: index -1, or index 5 with three spawners, reaches this warning and uses
            // spawner 0.
            Debug.LogWarning($"DUNGEON TILE ROOM : Encounter spawner '{encounterSnapshot.SpawnerPath}' not found on " +
                             $"{name}, using spawner 0");
            return _encounterSpawnerList[0] == null ? null : _encounterSpawnerList[0].gameObject;
        }

        #endregion

        #region Edit

        public void AddRoomConnection(DungeonTileRoomConnection connection)
        {
            _roomConnectionList.Add(connection);
        }

        public void SetExplored(bool value)
        {
            _explored = value;
        }

        public void SetReachable(bool value)
        {
            _reachable = value;
        }

        public void SetDungeonTileController(DungeonTileController dungeonTileController)
        {
            _dungeonTileController = dungeonTileController;
        }

        #endregion

        #region Startup

        private void Start()
        {
            // Guards against unassigned serialized lists before they are iterated.
            _roomVisualControllerList ??= new List<RoomVisualController>();
            _roomConnectionList ??= new List<DungeonTileRoomConnection>();
            foreach (var roomVisualController in _roomVisualControllerList)
            {
                // Each visual controller receives the room's render object once at start.
                roomVisualController.SetRenderObject(_roomRenderObject);
            }
        }

        public void FirstInit()
        {
            // Uses the authored, unrotated sides; TilePlaced instead turns them into absolute
            // sides first.
            _openConnections = _baseOpenConnections;
            SetupConnections();
        }

        /// <summary>
        /// Changing the mask reclips the current open sides at once; bits removed this way move to
        /// closed and a wider mask later does not reopen them.
        /// </summary>
        public void SetConnectionMask(TileConnectionsEnum connectionMask)
        {
            _connectionMask = connectionMask;
            SetupConnections();
        }

        /// <summary>
        /// True when the room has no encounters or none of them blocks internal connections; one
        /// blocking encounter is enough to refuse.
        /// </summary>
        public bool InternalConnectionExplorationIsAllowed()
        {
            if (_encounterControllerList.Count == 0)
            {
                return true;
            }

            foreach (var encounterController in _encounterControllerList)
            {
                if (encounterController.BlocksInternalConnections())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same rule as the internal check, applied to external connections.
        /// </summary>
        public bool ExternalExplorationIsAllowed()
        {
            if (_encounterControllerList.Count == 0)
            {
                return true;
            }

            foreach (var encounterController in _encounterControllerList)
            {
                if (encounterController.BlocksExternalConnections())
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Pre-compute every encounter spawner's selected definition without instantiating anything.
        /// </summary>
        public List<EncounterSlot> RollEncounterSlots()
        {
            var slotList = new List<EncounterSlot>();
            foreach (var encounterSpawner in _encounterSpawnerList)
            {
                if (encounterSpawner == null)
                {
                    // Null spawners produce no slot, so the slot list can be shorter than the
                    // spawner list.
                    Debug.LogWarning("Encounter Spawner is null in DungeonTileRoom");
                    continue;
                }

                // The spawner's pick for the current level may be replaced by the encounter
                // director before it is stored in the slot.
                var encounterDefinition = encounterSpawner.SelectEncounterDefinition(GlobalManager.GameContext.DungeonLevel);
                encounterDefinition = EncounterDirector.EvaluateSelectedEncounterDefinition(encounterDefinition);
                slotList.Add(new EncounterSlot(encounterSpawner, encounterDefinition));
            }

            return slotList;
        }

        /// <summary>
        /// Instantiate the encounters described by the non-empty slots, in the given order.
        /// </summary>
        public List<EncounterController> SpawnEncounterSlots(IEnumerable<EncounterSlot> slots)
        {
            var spawnedEncounterControllerList = new List<EncounterController>();
            // Spawning is refused when the room already holds encounters, so slots never add to
            // existing ones; an empty list is returned.
            if (_encounterControllerList.Count > 0)
            {
                Debug.LogWarning("ENCOUNTER CONTROLLER LIST NOT EMPTY");
                return spawnedEncounterControllerList;
            }

            foreach (var slot in slots)
            {
                if (slot.IsEmpty)
                {
                    continue;
                }

                // Binds the definition to the slot's spawner object before spawning.
                slot.Selection.SetEncounterSpawnerObject(slot.Spawner.gameObject);
                var encounterController = SpawnEncounter(slot.Selection);
                if (encounterController != null)
                {
                    // The returned list holds only this call's encounters; SpawnEncounter has
                    // already added them to the room's list.
                    spawnedEncounterControllerList.Add(encounterController);
                }
            }

            return spawnedEncounterControllerList;
        }

        public EncounterController SpawnEncounter(EncounterDefinition encounterDefinition)
        {
            // A null result is returned as is and not registered.
            var encounterController = EncounterSpawner.SpawnEncounter(encounterDefinition);
            if (encounterController != null)
            {
                // Only successfully spawned encounters get this room as parent and join the room
                // list.
                encounterController.SetParentDungeonTileRoom(this);
                _encounterControllerList.Add(encounterController);
            }

            return encounterController;
        }

        public RoomSnapshot CaptureSnapshot(int roomIndex)
        {
            // Stores current connection state, mask and exploration flags; matching connections
            // are not stored because ApplySnapshot recomputes them.
            var roomSnapshot = new RoomSnapshot
            {
                RoomIndex = roomIndex,
                OpenConnections = _openConnections,
                ClosedConnections = _closedConnections,
                ConnectionMask = _connectionMask,
                Explored = _explored,
                Reachable = _reachable
            };

            foreach (var encounterController in _encounterControllerList)
            {
                if (encounterController == null)
                {
                    continue;
                }

                // The encounter's transform parent is taken as its spawner; an unparented
                // encounter records index -1 and no path.
                var spawnerObject = encounterController.transform.parent == null
                    ? null
                    : encounterController.transform.parent.gameObject;
                var encounterSnapshot = encounterController.CaptureSnapshot();
                // Both index and path are saved so ResolveSpawnerObject can fall back from path to
                // index.
                encounterSnapshot.SpawnerIndex = ResolveSpawnerIndex(spawnerObject);
                encounterSnapshot.SpawnerPath = BuildSpawnerPath(spawnerObject);
                encounterSnapshot.HasSpawnerPath = encounterSnapshot.SpawnerPath != null;
                roomSnapshot.Encounters.Add(encounterSnapshot);
            }

            return roomSnapshot;
        }

        public void ApplySnapshot(RoomSnapshot snapshot)
        {
            // Restores the bitmasks as saved without calling SetupConnections, so the saved mask
            // is not applied to the open sides again here.
            _openConnections = snapshot.OpenConnections;
            _closedConnections = snapshot.ClosedConnections;
            _connectionMask = snapshot.ConnectionMask;
            // Matching connections are derived from the restored open sides.
            _matchingConnections = ConnectionHelper.BuildMatchingConnection(_openConnections);
        }

        /// <summary>
        /// Exploration flags are restored separately from connection state.
        /// </summary>
        public void ApplyExplorationSnapshot(RoomSnapshot snapshot)
        {
            _explored = snapshot.Explored;
            _reachable = snapshot.Reachable;
        }

        public bool ShouldBeActiveAfterRestore()
        {
            // Active only when the room is both explored and reachable.
            return _explored && _reachable;
        }

        public void DiscardLiveEncounters()
        {
            foreach (var encounterController in _encounterControllerList)
            {
                if (encounterController != null)
                {
                    // Unity defers Destroy to the end of the frame, but the list is cleared at
                    // once, so the room counts as empty immediately.
                    Destroy(encounterController.gameObject);
                }
            }

            _encounterControllerList.Clear();
        }

        public void SpawnEncountersFromSnapshot(List<EncounterSnapshot> encounterSnapshots)
        {
            // Refuses to restore onto a room that still holds encounters; DiscardLiveEncounters
            // must run first.
            if (_encounterControllerList.Count > 0)
            {
                Debug.LogWarning($"DUNGEON TILE ROOM : Restoring encounters onto {name} which already has " +
                                 $"{_encounterControllerList.Count} - the {encounterSnapshots.Count} snapshot " +
                                 "encounters are being DROPPED, not merged.");
                return;
            }

            // Both the encounter controller prefab and the entity prefab must resolve from the
            // saved keys; a snapshot missing either is skipped with an error.
            var runContentRegistry = GlobalManager.RunContentRegistry;
            foreach (var encounterSnapshot in encounterSnapshots)
            {
                if (!runContentRegistry.TryResolveEncounterController(encounterSnapshot.EncounterControllerKey,
                        out var encounterPrefab) ||
                    !runContentRegistry.TryResolveEntity(encounterSnapshot.EntityKey, out var entityPrefab))
                {
                    Debug.LogError($"DUNGEON TILE ROOM : Cannot restore encounter '{encounterSnapshot.EntityKey}'");
                    continue;
                }

                // Path first, then index, then spawner 0.
                var spawnerObject = ResolveSpawnerObject(encounterSnapshot);
                if (spawnerObject == null)
                {
                    Debug.LogError($"DUNGEON TILE ROOM : No spawner at index {encounterSnapshot.SpawnerIndex} on {name}");
                    continue;
                }

                // A one-off definition rebuilt from the saved prefabs, spawner and amount, instead
                // of a new roll.
                var encounterDefinition = EncounterDefinition.CreateTransient(
                    $"{name} (Restored Encounter Definition)",
                    encounterPrefab,
                    entityPrefab,
                    spawnerObject,
                    encounterSnapshot.Amount);
                var encounterController = SpawnEncounter(encounterDefinition);
                if (encounterController == null)
                {
                    continue;
                }

                // The snapshot is applied at once and queued so ReapplyEncounterSnapshots can
                // apply it again together with the saved pose.
                encounterController.ApplySnapshot(encounterSnapshot);
                _pendingEncounterSnapshots.Add((encounterController, encounterSnapshot));
            }
        }

        /// <summary>
        /// Re-applies the snapshot and pose onto every encounter restored in SpawnEncountersFromSnapshot.
        /// </summary>
        public void ReapplyEncounterSnapshots()
        {
            // Null when the room has no tile controller; passed to ApplyPose as is.
            var tileRoot = _dungeonTileController == null ? null : _dungeonTileController.transform;

            foreach (var (controller, snapshot) in _pendingEncounterSnapshots)
            {
                // Encounters destroyed since the restore are skipped.
                if (controller == null)
                {
                    continue;
                }

                controller.ApplySnapshot(snapshot);
                // The saved position and rotation are applied last.
                controller.ApplyPose(tileRoot, snapshot);
            }

            // Clearing the queue means each restored snapshot is reapplied only once.
            _pendingEncounterSnapshots.Clear();
        }

        public void EnableEncounterInteractions()
        {
            foreach (var encounterController in _encounterControllerList)
            {
                // Null and terminated encounters are left untouched.
                if (encounterController == null || encounterController.Terminated)
                {
                    continue;
                }

                encounterController.EnableInteraction();
            }
        }

        public void DisableEncounters()
        {
            // Unlike EnableEncounterInteractions, this loop and the exploration trigger below do
            // not skip null or terminated entries.
            foreach (var encounterController in _encounterControllerList)
            {
                encounterController.DisableInteraction();
            }
        }

        public void TriggerItemEncountersOnExploration()
        {
            foreach (var encounterController in _encounterControllerList)
            {
                // Interaction is enabled before the exploration trigger fires for each encounter.
                encounterController.EnableInteraction();
                encounterController.TriggerOnExploration();
            }
        }

        public void TilePlaced(TilePosition position)
        {
            // Open and closed sides are both converted from relative to absolute with the tile's
            // rotation; the open result is kept as the absolute base before masking clips it.
            _openConnections = ConnectionHelper.FromRelativeToAbsolute(_baseOpenConnections, position.Rotation);
            _closedConnections = ConnectionHelper.FromRelativeToAbsolute(_closedConnections, position.Rotation);
            _absoluteBaseOpenConnections = _openConnections;
            SetupConnections();
            // Encounters are deployed only after the connections are set up.
            DeployEncounters();
        }

        public void AddOpenConnection(TileConnectionsEnum absoluteOpenConnection)
        {
            // Opening a side also removes it from the closed set; SetupConnections closes it again
            // if the mask excludes it.
            _openConnections |= absoluteOpenConnection;
            _closedConnections &= ~absoluteOpenConnection;
            SetupConnections();
        }

        public void RemoveOpenConnection(TileConnectionsEnum absoluteOpenConnection)
        {
            // The mirror of AddOpenConnection: the side leaves the open set and joins the closed
            // set.
            _openConnections &= ~absoluteOpenConnection;
            _closedConnections |= absoluteOpenConnection;
            SetupConnections();
        }

        public void Activate()
        {
            foreach (var roomVisualController in _roomVisualControllerList)
            {
                roomVisualController.Activate();
            }
        }

        public void Deactivate()
        {
            foreach (var roomVisualController in _roomVisualControllerList)
            {
                roomVisualController.Deactivate();
            }
        }

        private void SetupConnections()
        {
            // Example: open N1|E1 with a mask lacking E1 gives invalid E1, so closed gains E1 and
            // open becomes N1.
            var invalidConnections = _openConnections & ~_connectionMask;
            _closedConnections |= invalidConnections;
            _openConnections &= _connectionMask;
            // Matching connections always follow the clipped open set.
            _matchingConnections = ConnectionHelper.BuildMatchingConnection(_openConnections);
        }

        private void DeployEncounters()
        {
            foreach (var encounterController in _encounterControllerList)
            {
                // Deploy runs on every encounter in the list, including those spawned before
                // placement.
                encounterController.Deploy();
            }
        }

        #endregion
    }
}
