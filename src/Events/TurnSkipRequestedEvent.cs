/*
 * Payload for a turn skip request, carrying only the id of the card behind it.
 */
using Enums;

namespace Events
{
    public struct TurnSkipRequestedEvent
    {
        private CardId _cardId;

        public CardId CardId => _cardId;

        public TurnSkipRequestedEvent(CardId cardId)
        {
            _cardId = cardId;
        }
    }
}
