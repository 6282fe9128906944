/*
 * Interaction action whose ActivateAction override has an empty body, so activating it has no
 * effect.
 */
using Game;
using Enums;
using UnityEngine;

namespace Interaction.Actions
{
    public class ActionViewCard : Action
    {
        public override void ActivateAction(GameContext gameState, InteractionEventEnum interactionEventEnum)
        {
        }
    }
}
