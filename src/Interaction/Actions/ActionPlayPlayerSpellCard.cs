/*
 * Plays a dragged player spell card, which needs no board or encounter target, when the drag is
 * released. Rejection reasons are collected as combined flags. The card is played and then
 * consumed only when none apply.
 */
using Cards;
using Enums;
using Game;
using Managers;
using UnityEngine;

namespace Interaction.Actions
{
    public class ActionPlayPlayerSpellCard : Action
    {
        public override bool IsCardPlayAction { get { return true; } }

        protected override bool IsAllowedCustomLogic(GameContext gameState)
        {
            return GetCustomRejectionReasons(gameState) == CardPlayRejectionReasonEnum.NONE;
        }

        protected override CardPlayRejectionReasonEnum GetCustomRejectionReasons(GameContext gameState)
        {
            // A drag that is not ongoing, or that carries another entity type, is rejected at once
            // as not applicable.
            if (!gameState.IsDraggingOngoing() || gameState.DraggingEntityType != EntityTypeEnum.PLAYER_SPELL_CARD)
            {
                return CardPlayRejectionReasonEnum.NOT_APPLICABLE_ENTITY;
            }

            PlayerSpellCard playerSpellCard = GetPlayerSpellCard(gameState);
            if (playerSpellCard == null)
            {
                return CardPlayRejectionReasonEnum.CARD_COMPONENT_MISSING;
            }

            CardPlayRejectionReasonEnum rejectionReasons = CardPlayRejectionReasonEnum.NONE;

            // Both checks always run, so a card that is short on resource and also cannot be
            // played reports INSUFFICIENT_RESOURCE | INVALID_CAST_TARGET.
            if (!playerSpellCard.PlayerHasResourceToCast())
            {
                rejectionReasons |= CardPlayRejectionReasonEnum.INSUFFICIENT_RESOURCE;
            }

            // A failed CanBePlayed is reported as INVALID_CAST_TARGET, the same flag the targeted
            // spell actions use.
            if (!playerSpellCard.CanBePlayed())
            {
                rejectionReasons |= CardPlayRejectionReasonEnum.INVALID_CAST_TARGET;
            }

            return rejectionReasons;
        }

        public override void ActivateAction(GameContext gameState, InteractionEventEnum interactionEventEnum)
        {
            // Only a RELEASE event with no rejection reasons plays the card.
            if (!IsAllowedCustomLogic(gameState) || !interactionEventEnum.Equals(InteractionEventEnum.RELEASE)) return;

            PlayerSpellCard playerSpellCard = GetPlayerSpellCard(gameState);
            playerSpellCard.Play();
            playerSpellCard.ConsumeCardOnPlay();

            Debug.Log("PlayerSpellCard played");
        }

        private PlayerSpellCard GetPlayerSpellCard(GameContext gameState)
        {
            PlayerSpellCard playerSpellCard;
            if (!gameState.DraggingEntityObject.TryGetComponent(out playerSpellCard))
            {
                Debug.LogError("PlayerSpellCard type object is missing PlayerSpellCard component");
                return null;
            }

            return playerSpellCard;
        }
    }
}
