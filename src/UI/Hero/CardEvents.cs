/*
 * Static hub that relays card clicks, slot clicks and per-card deck counts, and stores the last
 * count published for each card so that count can be read without having received the event.
 * ResetCardDeckCounters clears that store without raising any event.
 */
using Enums;
using System;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UI.Hero
{
    public static class CardEvents
    {
        public static event Action<CardId, PointerEventData.InputButton> OnCardClicked;

        public static void CardClicked(CardId cardId, PointerEventData.InputButton button)
        {
            OnCardClicked?.Invoke(cardId, button);
        }

        public static event Action<CardId> OnCardSlotClicked;

        public static void CardSlotClicked(CardId cardId)
        {
            OnCardSlotClicked?.Invoke(cardId);
        }

        public static event Action<CardId, int> OnCardDeckCounterChange;

        /// <summary>
        /// Last count per card, written before the change event is raised.
        /// </summary>
        private static readonly Dictionary<CardId, int> _deckCountStates = new Dictionary<CardId, int>();

        public static void CardDeckCounterChange(CardId cardId, int cardsInDeck)
        {
            _deckCountStates[cardId] = cardsInDeck;
            OnCardDeckCounterChange?.Invoke(cardId, cardsInDeck);
        }

        public static bool TryGetCardDeckCount(CardId cardId, out int cardsInDeck)
        {
            // Returns false for a card with no count published since the last reset.
            return _deckCountStates.TryGetValue(cardId, out cardsInDeck);
        }

        public static void ResetCardDeckCounters()
        {
            _deckCountStates.Clear();
        }
    }   
}
