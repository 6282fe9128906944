/*
 * Pairs a card view with the deck id it belongs to; InitializeCard forwards a definition to the
 * card, which sets up texts, cost and art.
 */
using Enums;
using UnityEngine;

namespace Cards
{
    public class CardController : MonoBehaviour
    {
        [SerializeField] private Card _card;

        private DeckOfCardsId _deckOfCardsId;

        public Card Card => _card;
        public DeckOfCardsId DeckOfCardsId => _deckOfCardsId;

        public void SetDeckOfCardsId(DeckOfCardsId deckOfCardsId)
        {
            _deckOfCardsId = deckOfCardsId;
        }

        public void InitializeCard(CardDefinition cardDefinition)
        {
            _card.SetupByDefinition(cardDefinition);
        }
    }
}
