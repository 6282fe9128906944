/*
 * Tile interaction that lets the player close an open side connection of a tile with a door
 * encounter. StartInteraction remembers the tile and shows its open-connection placeholders.
 * StopInteraction hides them and forgets the tile, so the two calls are meant to be paired.
 * ActivateAction closes the clicked connection on its parent tile and spawns a door encounter
 * picked for the current dungeon level. It then places and rotates the door at the connection and
 * registers it with the tile.
 */
using Enums;
using Helpers;
using Encounters.SpawnLogics;
using Managers;
using UnityEngine;

namespace DungeonTileInteractions
{
    public class DungeonTileInteractionSummonDoor : DungeonTileInteraction
    {
        [SerializeField]
        private EncounterSpawnerFixed _doorEncounterSpawner;

        private DungeonTiles.DungeonTileController _dungeonTileController;

        public override void StartInteraction(DungeonTiles.DungeonTileController dungeonTileController)
        {
            _dungeonTileController = dungeonTileController;
            DungeonTileHelper.EnableOpenConnectionPlaceholders(_dungeonTileController, true);
        }

        public override void StopInteraction()
        {
            DungeonTileHelper.EnableOpenConnectionPlaceholders(_dungeonTileController, false);
            _dungeonTileController = null;
        }

        public override bool IsInteractable(GameObject interactableObject)
        {
            // Only open-connection tile elements that have a side connection component flagged as
            // a side connection can be clicked.
            if (!GameEntityHelper.IsTileElementType(interactableObject, TileElementEnum.OPEN_CONNECTION)) return false;
            if (!interactableObject.TryGetComponent(out DungeonTiles.DungeonTileSideConnection dungeonTileSideConnection)) return false;
            return dungeonTileSideConnection.IsSideConnection;
        }

        public override void ActivateAction(GameObject interactableObject)
        {
            if (!IsInteractable(interactableObject)) return;

            // The clicked object is turned into a connection side relative to its tile; if that
            // fails, the method stops before anything has changed.
            if (!DungeonTileHelper.TryGetRelativeSideConnectionFromGameObject(interactableObject, out TileConnectionsEnum connectionSideToClose))
            {
                Debug.LogError($"DUNGEON TILE INTERACTION SUMMON DOOR : Unable to get connection from interactable {interactableObject.name}");
                return;
            }

            // Close the room side connection and place a door
            DungeonTiles.DungeonTileController parentTileController =
                interactableObject.GetComponentInParent<DungeonTiles.DungeonTileController>();

            if (parentTileController == null)
            {
                Debug.LogError($"DUNGEON TILE INTERACTION SUMMON DOOR : DungeonTileController component not found in parent of {interactableObject.name}");
                return;
            }

            // The returned room is used below both as the door's spawner object and as its parent
            // room.
            DungeonTiles.DungeonTileRoom dungeonTileController =
                parentTileController.CloseConnectionByDoor(connectionSideToClose);
            // The placeholder is hidden once the connection is closed, but its transform is still
            // used afterwards to place the door and the effect.
            interactableObject.SetActive(false);

            Encounters.EncounterDefinition doorEncounterDefinition =
                _doorEncounterSpawner.SelectEncounterDefinition(GlobalManager.GameContext.DungeonLevel);
            doorEncounterDefinition.SetEncounterSpawnerObject(dungeonTileController.gameObject);
            Encounters.EncounterController doorEncounter =
                Encounters.EncounterSpawner.SpawnEncounter(doorEncounterDefinition);
            doorEncounter.EnableInteraction();
            // The door sits 0.5 units below the placeholder and is turned 90 degrees about the
            // vertical axis relative to it.
            doorEncounter.transform.position = interactableObject.transform.position - new Vector3(0, 0.5f, 0);
            doorEncounter.transform.rotation = interactableObject.transform.rotation * Quaternion.Euler(0, 90, 0);
            doorEncounter.SetParentDungeonTileRoom(dungeonTileController);
            
            // Only encounters of the door type are registered with the tile; any other spawned
            // encounter is left unregistered.
            if (doorEncounter is Encounters.EncounterControllerDoor doorController)
            {
                parentTileController.RegisterDoor(doorController);
            }
            
            if (doorEncounter.TryGetComponent(out DungeonTiles.DungeonTileSideConnection doorSideConnection))
            {
                // The door's side connection is given the closed side, so it reports the same
                // relative side as the connection it replaced.
                doorSideConnection.SetConnectionSide(connectionSideToClose);
            }
            else
            {
                Debug.LogWarning("Door encounter is missing DungeonTileSideConnection component");
            }

            SpawnEventPrefab(interactableObject.transform);
        }
    }
}
