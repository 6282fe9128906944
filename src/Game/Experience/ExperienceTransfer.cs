/*
 * Scales run experience by a percent looked up in a transfer table keyed by prestige level minus
 * dungeon tier.
 */
using UnityEngine;

namespace Game.Experience
{


    public static class ExperienceTransfer
    {
        public const int FullPercent = 100;



        /// <summary>
        /// Uses the row with the largest MinDelta not above delta, else the row with the smallest
        /// MinDelta. Example: rows (0,100), (-2,50), (-5,10) with delta -3 give 10; delta -7
        /// matches no row and also falls back to 10. Tier 0 or less, a null table or an empty table
        /// give 100. On tied MinDelta the first row wins, and the result is clamped to 0..100.
        /// </summary>
        public static int ResolvePercent(ExperienceTransferTable table, int prestigeLevel, int tier)
        {
            if (tier <= 0 || table == null || table.Entries.Count == 0)
            {
                return FullPercent;
            }

            int delta = prestigeLevel - tier;
            bool applies = false;
            int bestMinDelta = 0;
            int percent = FullPercent;
            bool hasLowest = false;
            int lowestMinDelta = 0;
            int lowestPercent = FullPercent;
            foreach (ExperienceTransferTable.Entry entry in table.Entries)
            {

                if (!hasLowest || entry.MinDelta < lowestMinDelta)
                {
                    hasLowest = true;
                    lowestMinDelta = entry.MinDelta;
                    lowestPercent = entry.Percent;
                }

                if (entry.MinDelta <= delta)
                {

                    if (!applies || entry.MinDelta > bestMinDelta)
                    {
                        applies = true;
                        bestMinDelta = entry.MinDelta;
                        percent = entry.Percent;
                    }
                }
            }
            return Mathf.Clamp(applies ? percent : lowestPercent, 0, FullPercent);
        }
        /// <summary>
        /// Zero or negative XP gives 0. Otherwise the math runs in long so baseXp times 100 cannot
        /// overflow, the result is truncated and then floored at 1. So 7 XP at 10 percent gives 1,
        /// even at 0 percent.
        /// </summary>
        public static int Apply(int baseXp, int percent)
        {
            if (baseXp <= 0) return 0;
            long scaled = (long)baseXp * Mathf.Clamp(percent, 0, FullPercent) / FullPercent;
            return Mathf.Max(1, (int)scaled);
        }
    }
}
