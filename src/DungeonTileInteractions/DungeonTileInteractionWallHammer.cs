/*
 * Tile interaction that breaks walls. While it is active, it highlights every selectable side wall
 * and internal connection wall, and clicking one opens it. A side wall opens the tile's side
 * connection and, when present, the matching wall on the neighbouring tile. An internal wall
 * activates its room connection and is registered as broken on the tile, along with its associated
 * walls. After either kind, the clicked wall is hidden and the event prefab spawns at it.
 */
using DungeonTiles;
using Enums;
using Helpers;
using UnityEngine;

namespace DungeonTileInteractions
{
    public class DungeonTileInteractionWallHammer : DungeonTileInteraction
    {
        public override void StartInteraction(DungeonTileController dungeonTileController)
        {
            // The tile argument is not used, because highlighting covers all selectable walls;
            // StopInteraction has to turn off both kinds.
            DungeonTileHelper.HighlightGlobalSelectableSideWalls(true);
            DungeonTileHelper.HighlightGlobalSelectableInternalConnectionWalls(true);
        }

        public override void StopInteraction()
        {
            DungeonTileHelper.HighlightGlobalSelectableSideWalls(false);
            DungeonTileHelper.HighlightGlobalSelectableInternalConnectionWalls(false);
        }

        public override bool IsInteractable(GameObject interactableObject)
        {
            // Only single-square wall elements qualify, and an internal connection is accepted
            // before any side-wall check is made.
            if (!GameEntityHelper.IsTileElementType(interactableObject, TileElementEnum.WALL_ONE_SQUARE)) return false;
            
            if (interactableObject.TryGetComponent(out DungeonTileInternalConnection dungeonTileInternalConnection)
                && dungeonTileInternalConnection.IsInternalConnection)
            {
                return true;
            }
            
            if (!interactableObject.TryGetComponent(out DungeonTileSideConnection dungeonTileSideConnection)) return false;
            DungeonTileController dungeonTileController = interactableObject.GetComponentInParent<DungeonTileController>();
            // Side walls listed in the tile's definitive walls mask can never be broken. The
            // parent tile must carry a SideConnectionProcessMask for this lookup to work.
            if (dungeonTileController != null && dungeonTileController.GetComponent<SideConnectionProcessMask>().RelativeDefinitiveWalls.HasFlag(dungeonTileSideConnection.RelativeConnectionSide))
            {
                return false; // Cannot destroy definitive walls
            }
            if (dungeonTileSideConnection.IsSideConnection) return true;
            return false;
        }

        public override void ActivateAction(GameObject interactableObject)
        {
            if (!IsInteractable(interactableObject)) return;
            
            DungeonTileController parentTileController = interactableObject.GetComponentInParent<DungeonTileController>();

            if (parentTileController == null)
            {
                Debug.LogError($"DungeonTileInteractionWallHammer : DungeonTileController component not found in parent of {interactableObject.name}");
                return;
            }
            
            // The side connection is tried first; the object is treated as an internal wall only
            // when no side can be resolved.
            if (DungeonTileHelper.TryGetRelativeSideConnectionFromGameObject(interactableObject, out TileConnectionsEnum relativeConnection))
            {
                DungeonTileHelper.OpenSideConnection(parentTileController, relativeConnection);
                
                // A side wall that has an adjacent partner is opened on both tiles, using the
                // neighbour's own relative side, and the neighbour's wall object is hidden.
                if (interactableObject.TryGetComponent(out AssociatedAdjacentWall associatedAdjacentWall)
                    && associatedAdjacentWall.AdjacentWall != null)
                {
                    DungeonTileHelper.OpenSideConnection(
                        DungeonTileHelper.FindMyDungeonTile(associatedAdjacentWall.AdjacentWall),
                        associatedAdjacentWall.AdjacentWall
                            .GetComponent<DungeonTileSideConnection>().RelativeConnectionSide);
                    associatedAdjacentWall.AdjacentWall.SetActive(false);
                }
            }
            else if (TryGetInternalConnectionFromInteractable(interactableObject, out DungeonTileInternalConnection tileInternalConnection))
            {
                tileInternalConnection.RoomConnection.gameObject.SetActive(true);
                parentTileController.RegisterBrokenInternalWall(interactableObject);
                
                // Associated walls are hidden and registered as broken as well, so every part of
                // the internal wall comes down together.
                foreach (DungeonTileInternalConnection associatedWallConnection in tileInternalConnection.GetAssociatedWallConnections())
                {
                    associatedWallConnection.gameObject.SetActive(false);
                    parentTileController.RegisterBrokenInternalWall(associatedWallConnection.gameObject);
                }
            }
            else
            {
                Debug.LogError($"DungeonTileInteractionWallHammer : Neither side nor internal connection found in {interactableObject.name}");
                return;
            }
            
            // Hiding only happens after a successful opening; the error branches return earlier
            // and leave the wall visible.
            interactableObject.SetActive(false);
            SpawnEventPrefab(interactableObject.transform);
        }
        
        private bool TryGetInternalConnectionFromInteractable(GameObject interactableObject,
            out DungeonTileInternalConnection tileInternalConnection)
        {
            if (!interactableObject.TryGetComponent(out tileInternalConnection))
            {
                Debug.LogError($"DungeonTileInteractionWallHammer : DungeonTileInternalConnection component not found in {interactableObject.name}");
                return false;
            }
            
            return true;
        }
    }
}
