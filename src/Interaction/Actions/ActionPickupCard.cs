/*
 * Interaction action that starts dragging its card. When the current dragging state is one the
 * action allows, it hands its own GameObject to the global drag controller. Game phase, resources
 * and the card's own playability are checked only by IsPlayableLogic, which IsAllowed and
 * ActivateAction do not call.
 */
using Enums;
using Game;
using Managers;
using UnityEngine;

namespace Interaction.Actions
{
    public class ActionPickupCard : Action
    {
        [SerializeField]
        protected Cards.CardController _cardController;

        public override void ActivateAction(GameContext gameState, InteractionEventEnum interactionEventEnum)
        {
            if (!IsAllowed(gameState)) return;

            GlobalManager.DragController.SetDraggingObject(this.gameObject);
        }

        public override bool IsAllowed(GameContext gameState, GamePhaseEnum gamePhaseEnumOverride = GamePhaseEnum.NONE)
        {
            if (!_allowedDraggingState.HasFlag(gameState.GetDraggingState()))
            {
                return false;
            }

            return true;
        }

        public bool IsPlayableLogic(GameContext gameState, GamePhaseEnum gamePhaseEnumOverride = GamePhaseEnum.NONE)
        {
            // A phase override other than NONE replaces the context's current phase for this
            // check.
            GamePhaseEnum currentGamePhase = gamePhaseEnumOverride != GamePhaseEnum.NONE ? gamePhaseEnumOverride : gameState.GamePhaseEnum;

            if (!_allowedGamePhase.HasFlag(currentGamePhase))
                return false;

            return _cardController.Card.PlayerHasResourceToCast() && _cardController.Card.CanBePlayed();
        }
    }
}
