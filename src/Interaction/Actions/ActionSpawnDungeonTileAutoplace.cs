/*
 * Places a dragged dungeon tile card at the free board position nearest to where the pointer meets
 * the board, instead of at a fixed tile. The pointer ray is intersected with the board plane, and
 * the hit is converted to board-local space and then to a tile position. The grid then finds the
 * nearest free position to it. The card's existing tile is moved there or its prefab is spawned,
 * and success raises the played-card event.
 */
using Cards;
using DungeonTiles;
using Enums;
using Events;
using Game;
using Helpers;
using Managers;
using UI;
using UnityEngine;

namespace Interaction.Actions
{
    /// <summary>
    /// Spawn action for the autoplace dungeon tile card: places the tile on the nearest free tile position.
    /// </summary>
    public class ActionSpawnDungeonTileAutoplace : Action
    {
        protected override bool IsAllowedCustomLogic(GameContext gameState)
        {
            if (gameState.DraggingEntityType != EntityTypeEnum.DUNGEON_TILE_CARD)
            {
                return false;
            }

            // Needs at least one free tile anywhere on the board. The exact target is chosen only
            // on activation.
            if (!GlobalManager.DungeonBoardController.HasFreeTiles())
            {
                return false;
            }

            return true;
        }

        public override void ActivateAction(GameContext gameState, InteractionEventEnum interactionEventEnum)
        {
            if (!IsAllowedCustomLogic(gameState)) return;

            DungeonTileCard dungeonTileCard;
            if (!gameState.DraggingEntityObject.TryGetComponent(out dungeonTileCard))
            {
                Debug.LogError("DungeonTileCard type object is missing DungeonTileCard component");
                return;
            }

            Ray pointerRay = GameInput.GetPointerRay();
            Transform boardTransform = GlobalManager.DungeonBoardController.InteractionGridContainer.transform;
            // The plane passes through the interaction grid container with its up vector as
            // normal, so a tilted or raised board is still hit.
            Plane boardPlane = new Plane(boardTransform.up, boardTransform.position);
            bool boardHit = boardPlane.Raycast(pointerRay, out float enter);

            // Plane.Raycast returns false when the ray is parallel to the board or meets it behind
            // the ray origin. In that case the drag is aborted.
            if (!boardHit)
            {
                GlobalManager.AbortActionManager.AbortEntityDragging();
                return;
            }

            // Converting to local space first makes the tile lookup independent of the board's
            // world position and rotation.
            Vector3 hitPointLocal = boardTransform.InverseTransformPoint(pointerRay.GetPoint(enter));
            TilePosition tilePosition = ConversionHelper.LocalPositionToTilePosition(hitPointLocal);
            // If the grid finds no free position near the hit, the drag is aborted instead of
            // placing the tile.
            if (!GlobalManager.DungeonBoardController.DungeonGrid.TryFindNearestFreeTilePosition(tilePosition, out TilePosition targetTilePosition))
            {
                GlobalManager.AbortActionManager.AbortEntityDragging();
                return;
            }

            if (dungeonTileCard.DungeonTileController != null)
            {
                if (GlobalManager.DungeonBoardController.MoveOnBoardPlacementDungeonTile(dungeonTileCard.DungeonTileController, targetTilePosition))
                {
                    GameEventDispatcher.InvokeOnPlayedCard(new PlayedCardEvent(dungeonTileCard.gameObject));
                    return;
                }
            }
            else
            {
                if (GlobalManager.DungeonBoardController.SpawnPlacementTile(dungeonTileCard.DungeonTilerPrefab, targetTilePosition))
                {
                    GameEventDispatcher.InvokeOnPlayedCard(new PlayedCardEvent(dungeonTileCard.gameObject));
                    return;
                }

                GlobalManager.AbortActionManager.AbortEntityDragging();
            }
        }
    }
}
