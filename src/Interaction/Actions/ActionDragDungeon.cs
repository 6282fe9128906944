/*
 * Starts board dragging on a pointer down, but only once IsAllowed passes: suppression, dragging
 * state, game phase, recent board drag and custom logic.
 */
using Enums;
using Game;
using Managers;

namespace Interaction.Actions
{
    public class ActionDragDungeon : Action
    {
        public override void ActivateAction(GameContext gameState, InteractionEventEnum interactionEventEnum)
        {
            if (!IsAllowed(gameState))
            {
                return;
            }
            
            if(interactionEventEnum.Equals(InteractionEventEnum.DOWN))
            {
                GlobalManager.DungeonBoardMovement.ActivateDragging();
            }
        }
    }
}
