using System.Collections.Generic;
using Enums;

namespace Combat
{
    /// <summary>
    /// The cards engaging this encounter, in the order they did, held on
    /// <see cref="CombatController"/>. Each entry is the card's id and its full tag flags;
    /// multi-tag cards are one entry with the whole mask (queries ask "contains X", never
    /// "exactly X").
    /// </summary>
    public class EngagementCardLog
    {
        private readonly struct Entry
        {
            public readonly CardId CardId;
            public readonly CardTagEnum Tags;

            public Entry(CardId cardId, CardTagEnum tags)
            {
                CardId = cardId;
                Tags = tags;
            }
        }

        private readonly List<Entry> _entries = new List<Entry>();

        /// <summary>
        /// How many cards have engaged this encounter.
        /// </summary>
        public int Count => _entries.Count;

        /// <summary>
        /// Records a card engaging.
        /// </summary>
        public void Record(CardId cardId, CardTagEnum tags)
        {
            // Duplicates are kept; the same card played twice counts twice.
            _entries.Add(new Entry(cardId, tags));
        }

        /// <summary>
        /// Clears the log - the engagement ended.
        /// </summary>
        public void Clear()
        {
            _entries.Clear();
        }

        /// <summary>
        /// How many recorded cards carry <paramref name="tag"/>. Multi-tag cards count under
        /// each of their tags.
        /// </summary>
        public int CountWithTag(CardTagEnum tag)
        {
            int count = 0;
            foreach (Entry entry in _entries)
            {
                // Matches on any shared bit, so a multi-tag query counts cards carrying any of its
                // tags.
                if ((entry.Tags & tag) != 0)
                {
                    count++;
                }
            }

            return count;
        }
    }
}
