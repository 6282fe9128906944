using System.Collections.Generic;
using Enums;
using Game;
using UnityEngine;

namespace Cards.Progression
{
    /// <summary>
    /// The deck size limits in force for a hero, by how many cards it has available.
    ///
    /// The table lives in <c>GlobalSettingsSO.DeckSizeLimits</c>. Every place that
    /// needs the limit goes through here (see <see cref="PlayerDeckSanitizer"/>).
    /// </summary>
    public static class DeckSizeLimits
    {
        /// <summary>The limits in force for the hero with the cards currently available to it.</summary>
        public static Limits Resolve(HeroId heroId)
        {
            return Resolve(CardCollection.GetAvailableCards(heroId).Count);
        }

        /// <summary>The limits in force with this many cards available.</summary>
        public static Limits Resolve(int availableCardCount)
        {
            return Resolve(Managers.GlobalManager.GameSettings.DeckSizeLimits, availableCardCount);
        }

        /// <summary>The limits of <paramref name="table"/> with this many cards available.</summary>
        public static Limits Resolve(IReadOnlyList<DeckSizeLimitEntry> table, int availableCardCount)
        {
            if (table == null || table.Count == 0)
            {
                Debug.LogError("DECK_SIZE_LIMITS : the deck size limit table is empty");
                // An empty or missing table still yields a usable one-card range, so callers never
                // divide or loop on zero.
                return new Limits(1, 1);
            }

            // The least-threshold entry is the floor used when nothing qualifies,
            // whatever the order of the table.
            var floor = table[0];
            var selected = default(DeckSizeLimitEntry);
            var found = false;
            foreach (var entry in table)
            {
                if (entry.Threshold < floor.Threshold)
                {
                    floor = entry;
                }

                // The highest threshold not above the count wins; ties keep the first entry met.
                // With thresholds 0, 10, 20 and 15 cards available, the entry at 10 is used.
                if (entry.Threshold <= availableCardCount && (!found || entry.Threshold > selected.Threshold))
                {
                    selected = entry;
                    found = true;
                }
            }

            var entryToUse = found ? selected : floor;
            // Max is raised to Min when the table has it lower, so Min never exceeds Max: an entry
            // of Min 12, Max 8 gives 12 to 12.
            return new Limits(entryToUse.Min, Mathf.Max(entryToUse.Min, entryToUse.Max));
        }

        /// <summary>
        /// A value pair with Min never above Max when built by Resolve.
        /// </summary>
        public readonly struct Limits
        {
            public Limits(int min, int max)
            {
                Min = min;
                Max = max;
            }

            public int Min { get; }
            public int Max { get; }
        }
    }
}
