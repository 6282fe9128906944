/*
 * On a release while a drag is ongoing, cancels the drag through the abort manager; any other
 * event, or a release with nothing dragged, does nothing.
 */
using Enums;
using Game;
using Managers;

namespace Interaction.Actions
{
    public class ActionAbortDragging : Action
    {
        public override void ActivateAction(GameContext gameState, InteractionEventEnum interactionEventEnum)
        {
            if (!interactionEventEnum.Equals(InteractionEventEnum.RELEASE))
            {
                return;
            }
            
            if (!gameState.IsDraggingOngoing())
            {
                return;
            }

            GlobalManager.AbortActionManager.AbortEntityDragging(false);
        }
    }
}
