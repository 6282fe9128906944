/*
 * Gates a tile placement confirmation on the tile under this action. A drag of anything other than
 * a dungeon tile refuses it, and so does an occupied board position; activation only logs the
 * event and repeats that check.
 */
using Cards;
using DungeonTiles;
using Enums;
using Game;
using Helpers;
using Managers;
using UI;
using Visual.DragMovementController;
using UnityEngine;

namespace Interaction.Actions
{
    public class ActionConfirmTilePlacement : Action
    {
        [SerializeField] 
        private DungeonTileController _dungeonTileController;
        
        /// <summary>
        /// With no drag in progress the entity-type test is skipped, so only the board position
        /// decides.
        /// </summary>
        protected override bool IsAllowedCustomLogic(GameContext gameState)
        {
            if (gameState.IsDraggingOngoing() && gameState.DraggingEntityType != EntityTypeEnum.DUNGEON_TILE)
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
            Debug.Log("ActionConfirmTilePlacement " + interactionEventEnum.ToString());
            if (!IsAllowedCustomLogic(gameState))
            {
                return;
            }
        }
        
    }
}
