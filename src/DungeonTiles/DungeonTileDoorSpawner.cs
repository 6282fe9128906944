/*
 * Rolls how many door encounters to pre-spawn on a dungeon tile and places them on randomly chosen
 * open-connection slots. SpawnRandomDoors first rolls a count from the chance list, then gathers
 * the tile's eligible open-connection elements, caps the count at the number of candidates and
 * draws candidates without replacement. Each chosen slot goes to SpawnDoor, which hides the slot
 * object, spawns a door through the fixed encounter spawner at the slot's pose and copies the
 * slot's relative side onto the door.
 */
using System.Collections.Generic;
using Encounters;
using Encounters.SpawnLogics;
using Enums;
using Helpers;
using Managers;
using UnityEngine;
using Visual.DungeonTileVisual;
using Random = UnityEngine.Random;

namespace DungeonTiles
{
    public class DungeonTileDoorSpawner : MonoBehaviour
    {
        #region Properties

        #endregion

        #region Fields

        /// <summary>
        /// Supplies the door encounter definition for the current dungeon level; its parent
        /// transform is also the offset reference passed to every spawned door.
        /// </summary>
        [SerializeField]
        private EncounterSpawnerFixed _doorEncounterSpawner;

        /// <summary>
        /// One percentage per potential door; each entry is rolled on its own, so the list length
        /// is the upper bound on doors per tile.
        /// </summary>
        [SerializeField]
        private List<int> _doorChanceList;

        #endregion

        #region Methods

        public List<EncounterControllerDoor> SpawnRandomDoors(DungeonTileController dungeonTileController)
        {
            var encounterDoorList = new List<EncounterControllerDoor>();
            // Example: with chances [100, 50] the count is 1 or 2; an empty list always yields 0.
            var numberOfDoorsToSpawn = GetNumberOfDoorsToSpawn();
            if (numberOfDoorsToSpawn == 0)
            {
                return encounterDoorList;
            }


            var availableOpenConnection = GetAvailableOpenConnections(dungeonTileController);
            if (availableOpenConnection.Count == 0)
            {
                return encounterDoorList;
            }

            // Caps the draws at the number of slots, e.g. 3 rolled doors with 2 candidates spawns
            // at most 2.
            numberOfDoorsToSpawn = Mathf.Min(numberOfDoorsToSpawn, availableOpenConnection.Count);
            for (var i = 0; i < numberOfDoorsToSpawn; i++)
            {
                // Removing the drawn entry keeps later draws from picking the same slot twice.
                var index = Random.Range(0, availableOpenConnection.Count);
                var openConnectionData = availableOpenConnection[index];
                availableOpenConnection.RemoveAt(index);
                // A slot failing this check is skipped without a replacement draw, so the returned
                // list can be shorter than the capped count.
                if (!openConnectionData.DungeonTileSideConnection.EvaluateSideConnection())
                {
                    continue;
                }

                encounterDoorList.Add(SpawnDoor(openConnectionData));
            }

            return encounterDoorList;
        }

        private int GetNumberOfDoorsToSpawn()
        {
            var totalDoors = 0;
            foreach (var chance in _doorChanceList)
            {
                totalDoors += Succeeds(chance) ? 1 : 0;
            }

            return totalDoors;
        }

        private List<AvailableOpenConnection> GetAvailableOpenConnections(DungeonTileController dungeonTileController)
        {
            var availableOpenConnection = new List<AvailableOpenConnection>();

            // Passing true includes inactive children, so slot objects that are currently hidden
            // are still found.
            var elementTypes = dungeonTileController.GetComponentsInChildren<DungeonTileElementType>(true);

            foreach (var elementType in elementTypes)
            {
                // Keeps only elements typed OPEN_CONNECTION that carry a side connection and allow
                // pre-spawned doors.
                if (elementType.Type != TileElementEnum.OPEN_CONNECTION ||
                    !elementType.TryGetComponent(out DungeonTileSideConnection sideConnection) ||
                    sideConnection.NoPrespawnedDoors)
                {
                    continue;
                }

                if (!sideConnection.EvaluateSideConnection())
                {
                    Debug.LogWarning("OPEN CONNECTION element has not working SideConnection : " +
                                     sideConnection.transform.localPosition);
                    continue;
                }

                // A slot is usable only if the helper finds the room owning that relative side;
                // that room later becomes the door's parent room.
                if (!DungeonTileHelper.FindRoomWithOpenConnection(dungeonTileController,
                        sideConnection.RelativeConnectionSide,
                        out var dungeonTileRoom))
                {
                    continue;
                }

                availableOpenConnection.Add(new AvailableOpenConnection()
                {
                    DungeonTileRoom = dungeonTileRoom, 
                    DungeonTileController = dungeonTileController,
                    DungeonTileSideConnection = sideConnection
                });
            }

            return availableOpenConnection;
        }
        
        private EncounterControllerDoor SpawnDoor(AvailableOpenConnection openConnectionData)
        {
            var placeholderObject = openConnectionData.DungeonTileSideConnection.gameObject;
            var dungeonTileController = openConnectionData.DungeonTileController;
            var relativeConnectionSide = openConnectionData.DungeonTileSideConnection.RelativeConnectionSide;
            // The slot object is hidden so the door takes its place, but its transform is still
            // read below for the door's pose.
            placeholderObject.SetActive(false);

            var encounterDefinition = _doorEncounterSpawner.SelectEncounterDefinition(GlobalManager.GameContext.DungeonLevel);
            encounterDefinition.SetEncounterSpawnerObject(dungeonTileController.gameObject);
            var encounterController =
                (EncounterControllerDoor)EncounterSpawner.SpawnEncounter(encounterDefinition);

            encounterController.EnableInteraction();

            // The door sits half a unit below the slot and is turned 90 degrees around the
            // vertical axis relative to it.
            encounterController.transform.position =
                placeholderObject.transform.position - new Vector3(0, 0.5f, 0);
            encounterController.transform.rotation = placeholderObject.transform.rotation * Quaternion.Euler(0, 90, 0);
            encounterController.SetupEncounterOffset(_doorEncounterSpawner.transform.parent.transform);
            // Marks the door as pre-spawned and attaches it to the room found for the slot.
            encounterController.SetPreSpawned(true);
            encounterController.SetParentDungeonTileRoom(openConnectionData.DungeonTileRoom);

            // The door's own side connection gets the slot's relative side; SetConnectionSide
            // marks it as resolved, so its later evaluation keeps this side instead of deriving
            // one from position.
            if (encounterController.TryGetComponent(out DungeonTileSideConnection encounterSideConnection))
            {
                encounterSideConnection.SetConnectionSide(relativeConnectionSide);
                return encounterController;
            }

            Debug.LogWarning("Door encounter is missing DungeonTileSideConnection component");
            return encounterController;
        }

        #endregion

        #region Utils

        public bool Succeeds(int chance)
        {
            // Random.Range with ints excludes the upper bound, so value is 1 to 100; chance 30
            // succeeds on 1 to 30, 0 never succeeds and 100 or more always does.
            var value = Random.Range(1, 101);
            return value <= chance;
        }

        #endregion
    }
}
