/*
 * Holds the rooms of one dungeon tile, derives the tile's connection bitmasks, and owns its
 * encounters, doors and broken gate walls for saving and restoring. SetupConnections ORs the open
 * connections of every room, takes the byte complement as closed, then masks the open set and
 * builds the matching set. TilePlaced, SetConnectionMask and ApplySnapshot all rerun
 * SetupConnections. Doors that close sides are kept in _preSpawnedDoorList and in
 * _doorClosedConnections as absolute sides. Restoring runs SpawnEncountersFromSnapshot and
 * SpawnDoorsFromSnapshot while the tile is built, then ApplySnapshot, and finally
 * ReapplyEncounterSnapshots once every tile exists, which is when queued door poses are applied.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Encounters;
using Helpers;
using LazySquirrelLabs.MinMaxRangeAttribute;
using Enums;
using Game.Save;
using Visual.DungeonTileVisual;
using Managers;
using System;

namespace DungeonTiles
{
    public class DungeonTileController : MonoBehaviour
    {
        /// <summary>
        /// Array positions double as RoomIndex values in snapshots, so reordering rooms on the
        /// prefab breaks the match with existing saves.
        /// </summary>
        [SerializeField] private DungeonTileRoom[] _roomList = new DungeonTileRoom[0];
        [SerializeField] private bool _isExternalWall = default;
        [SerializeField] private string _snapshotId = default;
        private TilePosition _position;
        /// <summary>
        /// SetupConnections ORs into this flag set without resetting it first, so it only ever
        /// gains flags across recomputations.
        /// </summary>
        private TileConnectionsEnum _absoluteBaseOpenConnections;
        /// <summary>
        /// The default mask allows all eight sides, two per compass direction.
        /// </summary>
        private TileConnectionsEnum _connectionMask = TileConnectionsEnum.N1 | TileConnectionsEnum.N2
                                                      | TileConnectionsEnum.E1 | TileConnectionsEnum.E2
                                                      | TileConnectionsEnum.S1 | TileConnectionsEnum.S2
                                                      | TileConnectionsEnum.O1 | TileConnectionsEnum.O2;
        private TileConnectionsEnum _openConnections;
        private TileConnectionsEnum _closedConnections;
        private TileConnectionsEnum _matchingConnections;
        /// <summary>
        /// Stored as absolute sides: door sides come in relative to the tile and are converted with
        /// the tile's rotation before being set here.
        /// </summary>
        private TileConnectionsEnum _doorClosedConnections;
        private bool _explored;
        private List<EncounterControllerDoor> _preSpawnedDoorList = new List<EncounterControllerDoor>();
        // Doors we hold off repositioning until every tile exists : repositioning
        // right away would let the tile's angle/position update drag it along
        private readonly List<(EncounterControllerDoor Door, EncounterSnapshot Pose)> _pendingDoorSnapshots = new List<(EncounterControllerDoor, EncounterSnapshot)>();
        // Gate internal wall objects deactivated by the player, by name.
        private readonly List<string> _brokenInternalWallList = new List<string>();


        public bool IsExternalWall => _isExternalWall;
        public string SnapshotId => _snapshotId;
        public TilePosition Position => _position;
        public TileConnectionsEnum AbsoluteBaseOpenConnections => _absoluteBaseOpenConnections;
        public TileConnectionsEnum OpenConnections => _openConnections;
        public TileConnectionsEnum ClosedConnections => _closedConnections;
        public TileConnectionsEnum MatchingConnections => _matchingConnections;
        public TileConnectionsEnum DoorClosedConnections => _doorClosedConnections;
        public bool Explored => _explored;
        /// <summary>
        /// Recomputed on every read as the union of the base connections of each non-null room.
        /// </summary>
        public TileConnectionsEnum RelativeBaseOpenConnections
        {
            get
            {
                TileConnectionsEnum relativeBaseOpenConnections = TileConnectionsEnum.NONE;
                foreach (DungeonTileRoom room in _roomList) { if (room != null) { relativeBaseOpenConnections |= room.BaseOpenConnections; } }
                return relativeBaseOpenConnections;
            }
        }

        public DungeonTileRoom GetFirstRoom()
        {
            // Assumes at least one room; with an empty array the indexer throws
            // IndexOutOfRangeException.
            return _roomList[0];
        }

        public DungeonTileRoom[] GetRoomArray()
        {
            // Returns the field's own array, so changes made by a caller affect this tile.
            return _roomList;
        }

        public void SetExplored(bool value)
        {
            _explored = value;
        }

        public List<DungeonTileRoom> GetConnectionMatchingRooms(TileConnectionsEnum openConnections)
        {
            List<DungeonTileRoom> matchingRooms = new List<DungeonTileRoom>();
            // A room counts only when its matching flags overlap both the tile's matching set and
            // the given open set. For example, a room with N1|E1, a tile matching set of N1|S1 and
            // a query of N1 give N1, which is nonzero, so the room is added.
            foreach (DungeonTileRoom room in _roomList) { if (((byte)room.MatchingConnections & (byte)_matchingConnections & (byte)openConnections) > 0) { matchingRooms.Add(room); } }

            return matchingRooms;
        }

        public List<EncounterController> GetEncounterControllers()
        {
            List<EncounterController> encounterControllers = new List<EncounterController>();
            foreach (DungeonTileRoom room in _roomList)
            {
                // Terminated encounters are left out of the result.
                encounterControllers.AddRange(room.EncounterControllerList.Where(ec => !ec.Terminated));
            }
            return encounterControllers;
        }

        public List<EncounterControllerDoor> GetPreSpawnedDoors()
        {
            return _preSpawnedDoorList;
        }

        public void SetRotation(TileRotationEnum rotationEnum)
        {
            // Keeps the grid x and y and replaces only the rotation.
            _position = new TilePosition(_position.x, _position.y, rotationEnum);
        }

        public void SetGridPosition(TilePosition position)
        {
            _position = position;
        }

        /// <summary>
        /// Rolls slots per room and evaluates all of them together as one pool. It then spawns each
        /// room's own slots and records every spawned entity in the spawn ledger under the current
        /// game turn.
        /// </summary>
        public void SpawnEncounters()
        {
            // All rooms of the tile form one encounter pool.
            List<(DungeonTileRoom Room, List<EncounterSlot> Slots)> roomSlots = new List<(DungeonTileRoom, List<EncounterSlot>)>();
            List<EncounterSlot> allSlots = new List<EncounterSlot>();
            foreach (DungeonTileRoom room in _roomList)
            {
                List<EncounterSlot> slots = room.RollEncounterSlots();
                roomSlots.Add((room, slots));
                allSlots.AddRange(slots);
            }

            // One shared evaluation across every room of the tile.
            EncounterDirector.EvaluateTile(allSlots);

            // Ledger and turn number are read once, so every encounter spawned in this call is
            // recorded under the same turn.
            EncounterSpawnLedger ledger = Managers.GlobalManager.GameContext.EncounterSpawnLedger;
            int gameTurnNumber = Managers.GlobalManager.GameContext.GameTurnNumber;

            foreach ((DungeonTileRoom room, List<EncounterSlot> slots) in roomSlots)
            {
                foreach (EncounterController encounterController in room.SpawnEncounterSlots(slots))
                {
                    // Encounters that have no game entity are spawned but not recorded in the
                    // ledger.
                    if (encounterController.EncounterGameEntity != null)
                    {
                        ledger.Record(encounterController.EncounterGameEntity.ID, gameTurnNumber);
                    }
                }
            }
        }

        public void InitRooms()
        {
            foreach (DungeonTileRoom room in _roomList)
            {
                room.FirstInit();
            }
        }

        public void SpawnRandomDoors()
        {
            // Tiles without a DungeonTileDoorSpawner keep their current door list unchanged.
            if (!TryGetComponent<DungeonTileDoorSpawner>(out DungeonTileDoorSpawner doorSpawner))
            {
                return;
            }

            // The spawner's result replaces the list instead of being added to it.
            _preSpawnedDoorList = doorSpawner.SpawnRandomDoors(this);
        }

        // Save / restore.

        // A placed tile gets its room -> tile link in TilePlaced; this sets the
        // link for rooms of a tile that was not placed.
        public void EnsureRoomsKnowTheirTile()
        {
            foreach (DungeonTileRoom room in _roomList)
            {
                if (room != null)
                {
                    room.SetDungeonTileController(this);
                }
            }
        }

        /// <summary>
        /// Stores the placement, tells each room about it, then recomputes the connections;
        /// SetupConnections also links every room back to this tile.
        /// </summary>
        public void TilePlaced(TilePosition placementPosition)
        {
            _position = placementPosition;
            foreach (DungeonTileRoom room in _roomList)
            {
                room.TilePlaced(_position);
            }

            SetupConnections();
        }

        /// <summary>
        /// Pushes the new mask to every room before recomputing connections, then closes again the
        /// sides held by pre-spawned doors, since SetupConnections rebuilds the open set from the
        /// rooms alone.
        /// </summary>
        public void SetConnectionMask(TileConnectionsEnum allowedConnectionMask)
        {
            _connectionMask = allowedConnectionMask;
            foreach (DungeonTileRoom room in _roomList)
            {
                room.SetConnectionMask(_connectionMask);
            }
            SetupConnections();
            SetupPrespawnedDoors();
        }

        public void SetupConnections()
        {
            // Open, closed and matching are rebuilt from scratch here; the absolute base set is
            // not cleared.
            _openConnections = TileConnectionsEnum.NONE;
            _closedConnections = TileConnectionsEnum.NONE;
            _matchingConnections = TileConnectionsEnum.NONE;

            foreach (DungeonTileRoom room in _roomList)
            {
                _openConnections |= room.OpenConnections;
                _absoluteBaseOpenConnections |= room.AbsoluteBaseOpenConnections;
                room.SetDungeonTileController(this);
            }
            // Closed is the complement of the unmasked open set. A side removed only by the mask
            // therefore counts as neither open nor closed. For example, with rooms open on N1|E1
            // and E1 masked out, open ends as N1, while closed still excludes E1.
            _closedConnections = (TileConnectionsEnum)(~(byte)_openConnections);

            _openConnections &= _connectionMask;
            // Matching connections come from the masked open set, so masked-out sides never match.
            _matchingConnections = ConnectionHelper.BuildMatchingConnection(_openConnections);
        }

        /// <summary>
        /// Doors without a DungeonTileSideConnection are logged and skipped; each other door closes
        /// its relative side.
        /// </summary>
        protected void SetupPrespawnedDoors()
        {
            foreach (EncounterControllerDoor door in _preSpawnedDoorList)
            {
                if (!door.TryGetComponent<DungeonTileSideConnection>(out DungeonTileSideConnection doorSideConnection))
                {
                    Debug.LogError($"DUNGEON TILE CONTROLLER : Pre spawned door does not have side connection component");
                    continue;
                }
                CloseConnectionByDoor(doorSideConnection.RelativeConnectionSide);
            }
        }

        /// <summary>
        /// Returns the room the helper closed, or null after a warning, in which case the absolute
        /// door flags stay unchanged.
        /// </summary>
        public DungeonTileRoom CloseConnectionByDoor(TileConnectionsEnum relativeSideConnectionEnum)
        {
            DungeonTileRoom room = DungeonTileHelper.CloseRelativeSideConnection(this, relativeSideConnectionEnum);
            if (room == null)
            {
                Debug.LogWarning($"DUNGEON TILE CONTROLLER : Could not find room for pre spawned door connection {relativeSideConnectionEnum.ToString()}");
                return room;
            }
            _doorClosedConnections |= ConnectionHelper.FromRelativeToAbsolute(relativeSideConnectionEnum, Position.Rotation);
            return room;
        }

        public void OpenConnectionByDoor(TileConnectionsEnum relativeSideConnectionEnum)
        {
            DungeonTileHelper.OpenSideConnection(this, relativeSideConnectionEnum);
            // The absolute flag is cleared whatever the helper did, whereas CloseConnectionByDoor
            // records a side only when a room was found.
            _doorClosedConnections &= (TileConnectionsEnum)(~(byte)ConnectionHelper.FromRelativeToAbsolute(relativeSideConnectionEnum, Position.Rotation));
        }

        // Once a gate is broken, the path beyond it must stay open when the
        // tile is saved and recreated.
        public void RegisterBrokenInternalWall(GameObject wallObject)
        {
            // Walls are keyed by object name, so a repeated name adds no second entry, and objects
            // sharing a name share one entry.
            if (!_brokenInternalWallList.Contains(wallObject.name))
            {
                _brokenInternalWallList.Add(wallObject.name);
            }
        }

        /// <summary>
        /// Saves placement, mask, door flags, explored state, rooms, broken gate walls and doors.
        /// Each room snapshot carries its array index r, and null rooms are skipped without
        /// shifting the indices of the others.
        /// </summary>
        public TileSnapshot CaptureSnapshot(string prefabKey, int structureHash)
        {
            TileSnapshot tileSnapshot = new TileSnapshot
            {
                PrefabKey = prefabKey,
                StructureHash = structureHash,
                X = _position.x,
                Y = _position.y,
                Rotation = _position.Rotation,
                ConnectionMask = _connectionMask,
                DoorClosedConnections = _doorClosedConnections,
                Explored = _explored
            };

            for (int r = 0; r < _roomList.Length; r++)
            {
                if (_roomList[r] == null)
                {
                    continue;
                }

                tileSnapshot.Rooms.Add(_roomList[r].CaptureSnapshot(r));
            }

            tileSnapshot.BrokenInternalWalls.AddRange(_brokenInternalWallList);

            foreach (EncounterControllerDoor door in _preSpawnedDoorList)
            {
                // Doors that were destroyed or that have no side connection are not saved.
                if (door == null || !door.TryGetComponent(out DungeonTileSideConnection sideConnection))
                {
                    continue;
                }

                EncounterSnapshot snapshot = door.CaptureSnapshot();
                // The spawner path is stored relative to this tile's transform, and
                // SpawnDoorsFromSnapshot resolves it against the same root.
                snapshot.SpawnerPath = RunSnapshotPath.Build(transform, door.transform.parent);
                tileSnapshot.PreSpawnedDoors.Add(new PreSpawnedDoorSnapshot
                {
                    RelativeConnectionSide = sideConnection.RelativeConnectionSide,
                    RoomIndex = Array.IndexOf(_roomList, door.ParentDungeonTileRoom),
                    Encounter = snapshot
                });
            }

            return tileSnapshot;
        }

        /// <summary>
        /// Restores the connection mask, door flags and room state, skipping room indices outside
        /// the array. It then recomputes connections and replaces the broken-wall list before
        /// reopening those gates. Position and explored state are not touched here; exploration is
        /// restored by ApplyExplorationSnapshot.
        /// </summary>
        public void ApplySnapshot(TileSnapshot snapshot)
        {
            _connectionMask = snapshot.ConnectionMask;
            _doorClosedConnections = snapshot.DoorClosedConnections;

            foreach (RoomSnapshot roomSnapshot in snapshot.Rooms)
            {
                if (roomSnapshot.RoomIndex < 0 || roomSnapshot.RoomIndex >= _roomList.Length)
                {
                    continue;
                }

                _roomList[roomSnapshot.RoomIndex].ApplySnapshot(roomSnapshot);
            }

            SetupConnections();
            // Clearing first keeps walls from a previous state from surviving the restore.
            _brokenInternalWallList.Clear();
            if (snapshot.BrokenInternalWalls != null)
            {
                _brokenInternalWallList.AddRange(snapshot.BrokenInternalWalls);
            }
            OpenBrokenInternalConnections();
        }

        // Reactivate the room connection of every gate internal wall the player
        // broke, leaving that connection open.
        private void OpenBrokenInternalConnections()
        {
            if (_brokenInternalWallList.Count == 0)
            {
                return;
            }

            // includeInactive is true, so gates on inactive objects are found as well.
            foreach (DungeonTileInternalConnection connection in GetComponentsInChildren<DungeonTileInternalConnection>(true))
            {
                if (connection.IsInternalConnection && _brokenInternalWallList.Contains(connection.name))
                {
                    connection.RoomConnection.gameObject.SetActive(true);
                }
            }
        }

        // Deactivate every gate internal wall the player broke.
        public void RemoveBrokenInternalWalls()
        {
            if (_brokenInternalWallList.Count == 0)
            {
                return;
            }

            // The default overload searches only active objects, and unlike the reopening pass it
            // does not check IsInternalConnection.
            foreach (DungeonTileInternalConnection connection in GetComponentsInChildren<DungeonTileInternalConnection>())
            {
                if (_brokenInternalWallList.Contains(connection.name))
                {
                    connection.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Restores the explored flag and each room's exploration state, with the same index bounds
        /// check as ApplySnapshot.
        /// </summary>
        public void ApplyExplorationSnapshot(TileSnapshot snapshot)
        {
            _explored = snapshot.Explored;

            foreach (RoomSnapshot roomSnapshot in snapshot.Rooms)
            {
                if (roomSnapshot.RoomIndex < 0 || roomSnapshot.RoomIndex >= _roomList.Length)
                {
                    continue;
                }

                _roomList[roomSnapshot.RoomIndex].ApplyExplorationSnapshot(roomSnapshot);
            }
        }

        /// <summary>
        /// Lets each room discard its live encounters, then destroys every door object this tile
        /// holds and empties the door list.
        /// </summary>
        public void DiscardLiveEncounters()
        {
            foreach (DungeonTileRoom room in _roomList)
            {
                if (room != null)
                {
                    room.DiscardLiveEncounters();
                }
            }

            foreach (EncounterControllerDoor door in _preSpawnedDoorList)
            {
                if (door != null)
                {
                    Destroy(door.gameObject);
                }
            }
            _preSpawnedDoorList.Clear();
        }

        /// <summary>
        /// Links each room to this tile before spawning its saved encounters; snapshot entries with
        /// out-of-range room indices are ignored.
        /// </summary>
        public void SpawnEncountersFromSnapshot(TileSnapshot snapshot)
        {
            foreach (RoomSnapshot roomSnapshot in snapshot.Rooms)
            {
                if (roomSnapshot.RoomIndex < 0 || roomSnapshot.RoomIndex >= _roomList.Length)
                {
                    continue;
                }

                DungeonTileRoom room = _roomList[roomSnapshot.RoomIndex];
                room.SetDungeonTileController(this);
                room.SpawnEncountersFromSnapshot(roomSnapshot.Encounters);
            }
        }

        /// <summary>
        /// The rooms reapply their encounter snapshots first. Then each queued door takes its saved
        /// pose relative to this tile. The queue is cleared, so a later call reapplies no door
        /// poses.
        /// </summary>
        public void ReapplyEncounterSnapshots()
        {
            foreach (DungeonTileRoom room in _roomList)
            {
                if (room != null)
                {
                    room.ReapplyEncounterSnapshots();
                }
            }

            // All tiles are placed by now, so the doors can settle on their saved poses.
            foreach ((EncounterControllerDoor door, EncounterSnapshot snapshot) in _pendingDoorSnapshots)
            {
                if (door != null)
                {
                    door.ApplyPose(transform, snapshot);
                }
            }
            _pendingDoorSnapshots.Clear();
        }

        // Adds a door to the tile's door list, once.
        public void RegisterDoor(EncounterControllerDoor doorController)
        {
            // Null and already registered doors are ignored.
            if (doorController != null && !_preSpawnedDoorList.Contains(doorController))
            {
                _preSpawnedDoorList.Add(doorController);
            }
        }

        /// <summary>
        /// Returns early and keeps the current door list when the snapshot has no doors; otherwise
        /// the list is replaced. For each door, both prefab keys are resolved and the door is
        /// spawned through a hidden EncounterDefinition. The door is placed on the matching
        /// open-connection placeholder and then gets its room, side and saved state. Its pose is
        /// queued for ReapplyEncounterSnapshots.
        /// </summary>
        public void SpawnDoorsFromSnapshot(TileSnapshot snapshot)
        {
            if (snapshot.PreSpawnedDoors == null || snapshot.PreSpawnedDoors.Count == 0)
            {
                return;
            }

            _preSpawnedDoorList = new List<EncounterControllerDoor>();
            RunContentRegistry registry = GlobalManager.RunContentRegistry;

            foreach (PreSpawnedDoorSnapshot doorSnapshot in snapshot.PreSpawnedDoors)
            {
                EncounterSnapshot encounterSnapshot = doorSnapshot.Encounter;
                // A door whose controller key or entity key cannot be resolved is logged and
                // skipped, and the remaining doors are still restored.
                if (!registry.TryResolveEncounterController(encounterSnapshot.EncounterControllerKey, out GameObject encounterControllerPrefab)
                    || !registry.TryResolveEntity(encounterSnapshot.EntityKey, out GameObject entityPrefab))
                {
                    Debug.LogError($"DUNGEON TILE CONTROLLER : Cannot restore door '{encounterSnapshot.EntityKey}'");
                    continue;
                }

                // The definition is built on the restored spawner path, falling back to the tile itself.
                GameObject spawnerObject = RunSnapshotPath.Resolve(transform, encounterSnapshot.SpawnerPath) ?? gameObject;
                GameObject placeholder = FindOpenConnectionPlaceholder(doorSnapshot.RelativeConnectionSide);
                // HideAndDontSave keeps this helper object out of the hierarchy view and out of
                // saved scenes; it is not destroyed in this method.
                GameObject definitionObject = new GameObject(name + " (Restored Door Definition)") { hideFlags = HideFlags.HideAndDontSave };
                EncounterDefinition definition = definitionObject.AddComponent<EncounterDefinition>();
                definition.SetGameEntityPrefab(entityPrefab);
                definition.SetEncounterControllerPrefab(encounterControllerPrefab);
                definition.SetEncounterSpawnerObject(spawnerObject);
                definition.SetForcedAmount(encounterSnapshot.Amount);

                EncounterControllerDoor doorController = EncounterSpawner.SpawnEncounter(definition) as EncounterControllerDoor;
                if (doorController == null)
                {
                    Debug.LogError($"DUNGEON TILE CONTROLLER : Restored door '{encounterSnapshot.EntityKey}' is not a door controller");
                    continue;
                }

                // Settle the door on the matching open-connection placeholder's pose.
                if (placeholder != null)
                {
                    Transform doorTransform = doorController.transform;
                    doorTransform.position = placeholder.transform.position - new Vector3(0, 0.5f, 0);
                    doorTransform.rotation = placeholder.transform.rotation * Quaternion.Euler(0, 90, 0);
                    // The placeholder is hidden once the door takes its place.
                    placeholder.SetActive(false);
                }
                else
                {
                    Debug.LogWarning($"DUNGEON TILE CONTROLLER : No open-connection placeholder found for side={doorSnapshot.RelativeConnectionSide} on {name} - door left at Instantiate default pose");
                }

                doorController.SetPreSpawned(true);
                // The room link is set only for an index inside the array, so a saved -1 leaves
                // the door without a parent room.
                if (doorSnapshot.RoomIndex >= 0 && doorSnapshot.RoomIndex < _roomList.Length)
                {
                    doorController.SetParentDungeonTileRoom(_roomList[doorSnapshot.RoomIndex]);
                }
                if (doorController.TryGetComponent(out DungeonTileSideConnection sideConnection))
                {
                    sideConnection.SetConnectionSide(doorSnapshot.RelativeConnectionSide);
                }
                doorController.EnableInteraction();
                // State is applied now; the pose is applied again later from
                // _pendingDoorSnapshots.
                doorController.ApplySnapshot(encounterSnapshot);

                _preSpawnedDoorList.Add(doorController);
                _pendingDoorSnapshots.Add((doorController, encounterSnapshot));
            }
        }

        /// <summary>
        /// Searches inactive children too, and looks only at OPEN_CONNECTION elements that have a
        /// side connection. It re-evaluates each side before comparing it and returns the first
        /// element whose relative side matches, or null.
        /// </summary>
        private GameObject FindOpenConnectionPlaceholder(TileConnectionsEnum relativeConnectionSide)
        {
            foreach (DungeonTileElementType element in GetComponentsInChildren<DungeonTileElementType>(true))
            {
                if (element.Type != TileElementEnum.OPEN_CONNECTION)
                {
                    continue;
                }
                if (!element.TryGetComponent(out DungeonTileSideConnection sideConnection))
                {
                    continue;
                }
                sideConnection.EvaluateSideConnection();
                if (sideConnection.RelativeConnectionSide == relativeConnectionSide)
                {
                    return element.gameObject;
                }
            }
            return null;
        }

        private string PrintByte(TileConnectionsEnum tc) { return PrintByte((byte)tc); }

        private string PrintByte(byte b)
        {
            // Formats the value as eight binary digits, for example 5 becomes "00000101".
            return Convert.ToString(b, 2).PadLeft(8, '0');
        }
    }
}
