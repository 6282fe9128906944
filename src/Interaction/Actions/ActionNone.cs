/*
 * Forwards every interaction to the single action registered with EmptyClickActionController,
 * which decides whether it runs.
 */
using Enums;
using Game;
using Managers;

namespace Interaction.Actions
{
    public class ActionNone : Action
    {
        public override void ActivateAction(GameContext gameState, InteractionEventEnum interactionEventEnum)
        {
            EmptyClickActionController.ActivateAction(gameState, interactionEventEnum);
        }
    }
}
