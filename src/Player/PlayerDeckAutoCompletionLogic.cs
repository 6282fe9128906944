/*
 * Tops up a deck of card IDs to a minimum size from a hero's roster, working on a copy so the
 * caller's list is unchanged. Roster cards are resolved once, ranked by auto-completion priority
 * and added in four passes that share one deck list and one per-card count map. Cards with
 * negative priority are never added, and a deck is never trimmed.
 */
using System.Collections.Generic;
using System.Linq;
using Cards;
using Cards.Progression;
using Enums;

namespace Player
{
    public static class PlayerDeckAutoCompletionLogic
    {
        public static List<CardId> CompleteToMinDeckSize(
            List<CardId> currentDeckCardIds,
            List<CardId> heroRosterCardIds,
            int minDeckSize,
            int maxDeckSize)
        {
            // The target size is minDeckSize; the maxDeckSize passed in is overwritten and has no
            // effect on the result.
            maxDeckSize = minDeckSize;
            
            var deck = (currentDeckCardIds ?? new List<CardId>()).ToList();
            // A non-positive minimum or a deck already at or above it returns the copied deck
            // unchanged.
            if (maxDeckSize <= 0 || deck.Count >= maxDeckSize)
            {
                return deck;
            }

            // Counts copies already in the deck, so duplicates the player chose count against
            // per-deck limits.
            var currentCounts = deck
                .GroupBy(cardId => cardId)
                .ToDictionary(group => group.Key, group => group.Count());

            var orderedCandidates = BuildOrderedCandidates(heroRosterCardIds ?? new List<CardId>());
            var priorityCandidates = orderedCandidates
                .Where(candidate => candidate.Definition.AutoCompletionPriority > 0)
                .ToList();
            var fallbackCandidates = orderedCandidates
                .Where(candidate => candidate.Definition.AutoCompletionPriority == 0)
                .OrderBy(candidate => candidate.CardId)
                .ToList();

            // First pass: one copy of each priority card not yet in the deck, highest priority
            // first, then by card ID.
            foreach (var candidate in priorityCandidates)
            {
                if (deck.Count >= maxDeckSize)
                {
                    break;
                }

                TryAddSingleCopyIfMissing(deck, currentCounts, candidate, maxDeckSize);
            }

            // Second pass raises priority cards to their suggested amount. Example: minimum 5,
            // empty deck, A (priority 2, suggested 3, MaxPerDeck 2) and B (priority 1): the first
            // pass gives A, B, then A's target is min(3, 2) = 2, adding one more A.
            foreach (var candidate in priorityCandidates.Where(candidate => candidate.Definition.AutoCompletionSuggestedAmount > 1))
            {
                if (deck.Count >= maxDeckSize)
                {
                    break;
                }

                var targetAmount = GetTargetAmountFromSuggested(candidate.Definition);
                AddCopiesUpToTarget(deck, currentCounts, candidate, targetAmount, maxDeckSize);
            }

            if (deck.Count < maxDeckSize)
            {
                // Priority-zero cards are used only after both priority passes: first one copy
                // each, then repeated copies.
                foreach (var candidate in fallbackCandidates)
                {
                    if (deck.Count >= maxDeckSize)
                    {
                        break;
                    }
                    
                    TryAddSingleCopyIfMissing(deck, currentCounts, candidate, maxDeckSize);
                }

                foreach (var candidate in fallbackCandidates)
                {
                    if (deck.Count >= maxDeckSize)
                    {
                        break;
                    }

                    // A card whose MaxPerDeck is zero or less has no limit, so the first such card
                    // fills every remaining slot; with C (priority 0, no limit) the example ends
                    // as A, B, A, C, C.
                    AddCopiesUntilMaxDeckSize(deck, currentCounts, candidate, maxDeckSize);
                }
            }

            return deck;
        }

        private static List<Candidate> BuildOrderedCandidates(List<CardId> heroRosterCardIds)
        {
            // Duplicate roster IDs collapse to one candidate, and IDs whose definition resolves to
            // null are dropped.
            return heroRosterCardIds
                .Distinct()
                .Select(cardId => new Candidate(cardId, CardCollection.GetResolved(cardId)))
                .Where(candidate => candidate.Definition != null)
                .OrderByDescending(candidate => candidate.Definition.AutoCompletionPriority)
                .ThenBy(candidate => candidate.CardId)
                .ToList();
        }

        private static bool TryAddSingleCopyIfMissing(List<CardId> deck, Dictionary<CardId, int> currentCounts, Candidate candidate, int maxDeckSize)
        {
            if (deck.Count >= maxDeckSize)
            {
                return false;
            }

            currentCounts.TryGetValue(candidate.CardId, out var count);
            // Any existing copy, even one the player added, means this card is skipped in this
            // pass.
            if (count > 0)
            {
                return false;
            }

            if (!CanAdd(candidate.Definition, count))
            {
                return false;
            }

            deck.Add(candidate.CardId);
            currentCounts[candidate.CardId] = count + 1;
            return true;
        }

        private static void AddCopiesUpToTarget(List<CardId> deck, Dictionary<CardId, int> currentCounts, Candidate candidate, int targetAmount, int maxDeckSize)
        {
            currentCounts.TryGetValue(candidate.CardId, out var count);
            while (count < targetAmount && deck.Count < maxDeckSize && CanAdd(candidate.Definition, count))
            {
                deck.Add(candidate.CardId);
                count++;
            }

            currentCounts[candidate.CardId] = count;
        }

        private static void AddCopiesUntilMaxDeckSize(List<CardId> deck, Dictionary<CardId, int> currentCounts, Candidate candidate, int maxDeckSize)
        {
            currentCounts.TryGetValue(candidate.CardId, out var count);
            while (deck.Count < maxDeckSize && CanAdd(candidate.Definition, count))
            {
                deck.Add(candidate.CardId);
                count++;
            }

            currentCounts[candidate.CardId] = count;
        }

        private static int GetTargetAmountFromSuggested(CardDefinition definition)
        {
            var maxPerDeckLimit = GetDefinitionMaxCopies(definition);
            var suggestedAmount = definition.AutoCompletionSuggestedAmount;
            // Caps the suggestion at the per-deck limit, e.g. suggested 3 with MaxPerDeck 2 gives
            // 2.
            return suggestedAmount >= maxPerDeckLimit ? maxPerDeckLimit : suggestedAmount;
        }

        private static int GetDefinitionMaxCopies(CardDefinition definition)
        {
            // Zero or negative MaxPerDeck means unlimited copies.
            return definition.MaxPerDeck <= 0 ? int.MaxValue : definition.MaxPerDeck;
        }

        private static bool CanAdd(CardDefinition definition, int currentCount)
        {
            if (definition == null)
            {
                return false;
            }

            var maxCopies = GetDefinitionMaxCopies(definition);
            return currentCount < maxCopies;
        }

        /// <summary>
        /// Pairs an ID with its definition so each card is resolved only once.
        /// </summary>
        private readonly struct Candidate
        {
            public Candidate(CardId cardId, CardDefinition definition)
            {
                CardId = cardId;
                Definition = definition;
            }

            public CardId CardId { get; }
            public CardDefinition Definition { get; }
        }
    }
}
