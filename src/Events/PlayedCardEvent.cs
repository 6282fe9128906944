/*
 * Payload for a played card, recording the card object along with the deck id and card type read
 * from its CardController at construction.
 */
using Cards;
using Enums;
using UnityEngine;

namespace Events
{
    public struct PlayedCardEvent
    {
        private GameObject _playedCardObject;
        private DeckOfCardsId _deckOfCardsId;
        private CardTypeEnum? _cardType;

        public GameObject PlayedCardObject => _playedCardObject;
        public DeckOfCardsId DeckOfCardsId => _deckOfCardsId;

        public CardTypeEnum? CardType => _cardType;

        public PlayedCardEvent(GameObject playedCardObject)
        {
            _playedCardObject = playedCardObject;
            _cardType = null;
            // Without a CardController, the error is logged, the deck id becomes NONE and the card
            // type stays null.
            if (!playedCardObject.TryGetComponent<CardController>(out var cardControllerController))
            {
                Debug.LogError("PlayedCardEvent : Missing CardController component");
                _deckOfCardsId = DeckOfCardsId.NONE;
                return;
            }

            _deckOfCardsId = cardControllerController.DeckOfCardsId;
            // The card type stays null when the controller has no card or the card has no
            // definition.
            var def = cardControllerController.Card != null ? cardControllerController.Card.Definition : null;
            if (def != null)
                _cardType = def.CardType;
        }
    }
}
