/*
 * Plays a dragged combat spell card on the encounter currently in combat when the drag is
 * released. GetCustomRejectionReasons builds a set of flag reasons why the card cannot be played,
 * and play is allowed only when that set is empty. On release, the card's cost discounts are
 * consumed, it is played on the combat encounter and recorded for the engagement.
 * ConsumeCardOnPlay then receives its effective cost.
 */
using Cards;
using Enums;
using Game;
using Managers;
using UnityEngine;

namespace Interaction.Actions
{
    public class ActionPlayCombatSpellCard : Action
    {
        public override bool IsCardPlayAction { get { return true; } }

        protected override bool IsAllowedCustomLogic(GameContext gameState)
        {
            return GetCustomRejectionReasons(gameState) == CardPlayRejectionReasonEnum.NONE;
        }

        protected override CardPlayRejectionReasonEnum GetCustomRejectionReasons(GameContext gameState)
        {
            // A drag that is not ongoing, a wrong entity type or a missing component each return
            // one reason at once. The checks after this point add their flags together.
            if (!gameState.IsDraggingOngoing() || !gameState.DraggingEntityType.Equals(EntityTypeEnum.COMBAT_SPELL_CARD))
            {
                return CardPlayRejectionReasonEnum.NOT_APPLICABLE_ENTITY;
            }

            CombatSpellCard combatSpellCard = GetCombatSpellCard(gameState);
            if (combatSpellCard == null)
            {
                return CardPlayRejectionReasonEnum.CARD_COMPONENT_MISSING;
            }

            CardPlayRejectionReasonEnum rejectionReasons = CardPlayRejectionReasonEnum.NONE;

            if (!GlobalManager.CombatController.CombatIsOngoing)
            {
                rejectionReasons |= CardPlayRejectionReasonEnum.COMBAT_NOT_ONGOING;
            }

            if (!combatSpellCard.PlayerHasResourceToCast())
            {
                rejectionReasons |= CardPlayRejectionReasonEnum.INSUFFICIENT_RESOURCE;
            }

            // The target check needs an ongoing combat, so it is skipped once COMBAT_NOT_ONGOING
            // is set. For example, no combat plus too few resources yields COMBAT_NOT_ONGOING |
            // INSUFFICIENT_RESOURCE, with no INVALID_CAST_TARGET.
            if (!rejectionReasons.HasFlag(CardPlayRejectionReasonEnum.COMBAT_NOT_ONGOING) && !combatSpellCard.CanBeCasted(GlobalManager.CombatController.EncounterControllerCombat))
            {
                rejectionReasons |= CardPlayRejectionReasonEnum.INVALID_CAST_TARGET;
            }

            return rejectionReasons;
        }

        public override void ActivateAction(GameContext gameState, InteractionEventEnum interactionEventEnum)
        {
            // The full rejection check runs for every event, but the card is played only on
            // RELEASE.
            if (!IsAllowedCustomLogic(gameState) || !interactionEventEnum.Equals(InteractionEventEnum.RELEASE)) return;

            CombatSpellCard combatSpellCard = GetCombatSpellCard(gameState);
            // The cost is read before discounts are consumed and the card is played, so
            // ConsumeCardOnPlay gets the value as it stood beforehand.
            int effectivePointCost = combatSpellCard.EffectivePointCost;
            GlobalManager.CombatController.ConsumeCostDiscounts(combatSpellCard);
            combatSpellCard.Play(GlobalManager.CombatController.EncounterControllerCombat);
            GlobalManager.CombatController.RecordEngagementCard(combatSpellCard);
            combatSpellCard.ConsumeCardOnPlay(effectivePointCost);
            Debug.Log("CombatSpellCard played");
        }

        private CombatSpellCard GetCombatSpellCard(GameContext gameState)
        {
            CombatSpellCard combatSpellCard;
            if (!gameState.DraggingEntityObject.TryGetComponent(out combatSpellCard))
            {
                Debug.LogError("CombatSpellCard type object is missing CombatSpellCard component");
                return null;
            }

            return combatSpellCard;
        }
    }
}
