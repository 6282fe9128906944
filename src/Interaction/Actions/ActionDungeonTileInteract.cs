/*
 * Hands a pointer down on this object to the dungeon tile interaction manager, which also decides
 * whether the interaction is allowed; activation checks only that rule, not the dragging-state or
 * phase checks of IsAllowed.
 */
using Enums;
using Game;
using Managers;

namespace Interaction.Actions
{
    public class ActionDungeonTileInteract : Action
    {
        protected override bool IsAllowedCustomLogic(GameContext gameContext)
        {
            return GlobalManager.DungeonTileInteractionManager.InteractionAllowed(gameObject, gameContext);
        }

        public override void ActivateAction(GameContext gameContext, InteractionEventEnum interactionEventEnum)
        {
            if (!interactionEventEnum.Equals(InteractionEventEnum.DOWN) || !IsAllowedCustomLogic(gameContext))
            {
                return;
            }

            GlobalManager.DungeonTileInteractionManager.ActivateAction(gameObject);
        }
    }
}
