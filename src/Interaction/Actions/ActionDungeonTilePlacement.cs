/*
 * Routes presses on a placement tile to the board controller. A primary press interacts with the
 * tile and an alternate press requests placement confirmation; both are ignored while the tile's
 * board position is taken.
 */
using DungeonTiles;
using Enums;
using Game;
using Managers;
using UI;
using Visual.DragMovementController;
using UnityEngine;

namespace Interaction.Actions
{
    public class ActionDungeonTilePlacement : Action
    {
        [SerializeField] 
        private DungeonTileController _dungeonTileController;
        
        protected override bool IsAllowedCustomLogic(GameContext gameState)
        {
            if (!GlobalManager.DungeonBoardController.TileIsFree(_dungeonTileController.Position))
            {
                return false;
            }
            
            return true;
        }
        
        public override void ActivateAction(GameContext gameState, InteractionEventEnum interactionEventEnum)
        {
            if (!IsAllowedCustomLogic(gameState))
            {
                return;
            }

            // DOWN is tested first, so an event carrying both DOWN and DOWN_ALT flags only
            // interacts with the tile.
            if (interactionEventEnum.HasFlag(InteractionEventEnum.DOWN))
            {
                GlobalManager.DungeonBoardController.InteractPlacementTile(_dungeonTileController);
                return;
            }
            
            if (interactionEventEnum.HasFlag(InteractionEventEnum.DOWN_ALT))
            {
                GlobalManager.DungeonBoardController.RequestPlacementConfirmation();
                return;
            }
        }
        
    }
}
