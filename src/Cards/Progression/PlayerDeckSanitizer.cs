using System.Collections.Generic;
using System.Linq;
using Enums;
using Player;
using UnityEngine;

namespace Cards.Progression
{
    /// <summary>
    /// Brings a saved deck back within the rules.
    ///
    /// Cards the hero can no longer use are removed, copies beyond a card's per-deck
    /// maximum are dropped, the size is brought back within the limits in force, and
    /// what is missing is drawn among the cards currently available.
    ///
    /// A deck already within the rules is left as it was.
    /// </summary>
    public static class PlayerDeckSanitizer
    {
        /// <returns><c>true</c> when the deck was changed and must be saved again.</returns>
        public static bool Sanitize(PlayerDeck deck)
        {
            if (deck == null)
            {
                return false;
            }

            var heroId = deck.HeroId;
            var original = deck.CardIdSet ?? new List<CardId>();
            var inRules = new List<CardId>(original);

            // Cards the hero cannot use any more go.
            inRules.RemoveAll(cardId => !CardCollection.IsAvailableTo(cardId, heroId));

            // Copies beyond a card's per-deck maximum go.
            var counts = new Dictionary<CardId, int>();
            inRules = inRules.Where(cardId =>
            {
                // The count starts at 0 for a card not seen yet, so the first copy counts as 1.
                counts.TryGetValue(cardId, out var count);
                counts[cardId] = ++count;

                var cardMaxPerDeck = CardCollection.GetResolved(cardId).MaxPerDeck;

                // A maximum of 0 or less means no cap. With a maximum of 2, the third and later
                // copies are dropped, earlier ones kept in deck order.
                return cardMaxPerDeck <= 0 || count <= cardMaxPerDeck;
            }).ToList();

            // Only so many slots are granted: whatever overflowed is let go, the
            // cards the builder would display first being kept.
            var limits = DeckSizeLimits.Resolve(heroId);
            if (inRules.Count > limits.Max)
            {
                // Sorting before Take makes the kept cards independent of the saved order.
                inRules = InDeckBuilderOrder(inRules).Take(limits.Max).ToList();
            }

            // What is missing is drawn from among the cards available. The completion
            // is targeted at the same ceiling the pruning settles on, so the two
            // never fight.
            if (inRules.Count < limits.Min)
            {
                var available = CardCollection.GetAvailableCards(heroId);
                // The completed deck is re-sorted, so a deck that needed filling is always saved
                // in builder order.
                inRules = InDeckBuilderOrder(
                    PlayerDeckAutoCompletionLogic.CompleteToMinDeckSize(inRules, available, limits.Min, limits.Max)).ToList();

                // The available cards may not reach Min; the short deck is still kept and saved,
                // only logged.
                if (inRules.Count < limits.Min)
                {
                    Debug.LogWarning($"PLAYER_DECK_SANITIZER : {heroId}'s available cards fill only {inRules.Count} of the {limits.Min} the deck needs ('{deck.Name}').");
                }
            }

            // Compared in order, so a deck holding the right cards in another order still counts
            // as changed when it went through pruning or completion.
            if (inRules.SequenceEqual(original))
            {
                return false;
            }

            Debug.Log($"PLAYER_DECK_SANITIZER : deck '{deck.Name}' brought back within the rules ({original.Count} -> {inRules.Count} cards).");
            deck.CardIdSet = inRules;
            return true;
        }

        /// <summary>
        /// The builder's own order: cost first, and the enum otherwise, so the very
        /// same deck is always left.
        /// </summary>
        private static IEnumerable<CardId> InDeckBuilderOrder(IEnumerable<CardId> cards)
        {
            return cards
                .OrderBy(id => CardCollection.GetResolved(id)?.ActionPointCost ?? int.MaxValue)
                .ThenBy(id => id);
        }
    }
}
