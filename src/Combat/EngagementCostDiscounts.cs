using System.Collections.Generic;
using Enums;

namespace Combat
{
    /// <summary>
    /// Per-fight rebates on what an engagement's next card costs, held on
    /// <see cref="CombatController"/>.
    ///
    /// A discount targets a <see cref="CardTagEnum"/> mask; it applies to the next card that
    /// carries any of those tags and is consumed by it: several discounts for the same tag all
    /// apply to that one first card, while a second card of the same tag pays the undiscounted
    /// cost.
    /// </summary>
    public class EngagementCostDiscounts
    {
        private readonly struct Entry
        {
            public readonly CardTagEnum Tag;
            public readonly int Amount;

            public Entry(CardTagEnum tag, int amount)
            {
                Tag = tag;
                Amount = amount;
            }
        }

        private readonly List<Entry> _entries = new List<Entry>();

        /// <summary>
        /// How many discount entries are live this fight.
        /// </summary>
        public int Count => _entries.Count;

        /// <summary>
        /// Adds a discount. Several for the same tag apply to the same next card (see class
        /// summary).
        /// </summary>
        public void Add(CardTagEnum tag, int amount)
        {
            _entries.Add(new Entry(tag, amount));
        }

        /// <summary>
        /// Clears every discount - the engagement ended.
        /// </summary>
        public void Clear()
        {
            _entries.Clear();
        }

        /// <summary>
        /// The summed discount for a card carrying <paramref name="cardTags"/>: every entry
        /// whose tag the card carries counts, and a multi-tag card sums every matching entry's
        /// amount. Read-only - paying consumes the discount, reading it does not.
        /// </summary>
        public int GetDiscountFor(CardTagEnum cardTags)
        {
            int total = 0;
            foreach (Entry entry in _entries)
            {
                // Any overlap counts, e.g. discounts of 1 and 2 on one tag both match a card with
                // that tag and sum to 3.
                if ((entry.Tag & cardTags) != 0)
                {
                    total += entry.Amount;
                }
            }

            return total;
        }

        /// <summary>
        /// Consumes every discount matching a card carrying <paramref name="cardTags"/>.
        /// Returns whether any entry was consumed.
        /// </summary>
        public bool ConsumeFor(CardTagEnum cardTags)
        {
            // Removes every matching entry at once, which is why a second card of the same tag
            // pays full cost.
            return _entries.RemoveAll(entry => (entry.Tag & cardTags) != 0) > 0;
        }
    }
}
