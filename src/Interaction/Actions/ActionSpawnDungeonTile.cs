/*
 * Places a dragged dungeon tile card on the specific board position this action belongs to. If the
 * card already has a tile controller on the board, that tile is moved to the position; otherwise
 * the card's prefab is spawned there. A successful placement raises the played-card event.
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
    public class ActionSpawnDungeonTile : Action
    {
        [SerializeField]
        private DungeonTileController _dungeonTileController;

        protected override bool IsAllowedCustomLogic(GameContext gameState)
        {
            // Allowed only while a dungeon tile card is dragged and this action's position is
            // still free.
            if(gameState.DraggingEntityType != EntityTypeEnum.DUNGEON_TILE_CARD)
            {
                return false;
            }

            if (!GlobalManager.DungeonBoardController.TileIsFree(_dungeonTileController.Position))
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

            if (dungeonTileCard.DungeonTileController != null)
            {
                if (GlobalManager.DungeonBoardController.MoveOnBoardPlacementDungeonTile(dungeonTileCard.DungeonTileController, _dungeonTileController.Position))
                {
                    GameEventDispatcher.InvokeOnPlayedCard(new PlayedCardEvent(dungeonTileCard.gameObject));
                    return;
                }
            }
            else
            {
                // This branch means no tile was pre-spawned for the card, hence the warning. If
                // spawning fails, the drag is aborted.
                if (GlobalManager.DungeonBoardController.SpawnPlacementTile(dungeonTileCard.DungeonTilerPrefab, _dungeonTileController.Position))
                {
                    Debug.LogWarning("Found non pre spawned dungeon tile");
                    GameEventDispatcher.InvokeOnPlayedCard(new PlayedCardEvent(dungeonTileCard.gameObject));
                    return;
                }

                GlobalManager.AbortActionManager.AbortEntityDragging();
            }
        }
    }
}
