/*
 * A ScriptableObject asset holding project-wide values: the deck size limit table, the buff bubble
 * bar prefab and the pause between two chained encounter deaths. The static validator checks a
 * copy of the table sorted by threshold and returns one readable string per broken rule.
 * OnValidate runs it in the editor whenever the asset changes and logs each problem as a warning
 * linked to the asset.
 */
using System.Collections.Generic;
using UnityEngine;
using Visual.BuffBubbles;

namespace Game
{
    /// <summary>
    /// Project-wide settings that are not tied to a scene.
    /// </summary>
    [CreateAssetMenu(menuName = "DcgAssets/Game Settings")]
    public class GameSettings : ScriptableObject
    {
        [Tooltip("Deck size limits, shared by every hero. The row in force is the one with the highest threshold" +
                 " not above the number of cards available to the hero (its own unlocked cards plus the unlocked" +
                 " Common ones); below every threshold, the lowest row. Min and Max must never decrease as the" +
                 " threshold rises, so unlocking a card can never shrink a deck.")]
        [SerializeField]
        private List<DeckSizeLimitEntry> _deckSizeLimits = new List<DeckSizeLimitEntry>();

        /// <summary>
        /// The deck size limit table. Thresholds must be unique, and Min and Max must never decrease as the
        /// threshold rises.
        /// </summary>
        public IReadOnlyList<DeckSizeLimitEntry> DeckSizeLimits => _deckSizeLimits;

        [Tooltip("The row of buff bubbles an encounter shows above itself while it carries a buff authored with" +
                 " ShowBubble. Instantiated under the encounter on its first such buff.")]
        [SerializeField]
        private BuffBubbleBar _buffBubbleBarPrefab;

        public BuffBubbleBar BuffBubbleBarPrefab => _buffBubbleBarPrefab;

        [Tooltip("Minimum seconds between two encounter deaths resolving. The one place this interval is " +
                 "authored - no spell, trait or encounter carries its own copy. 0 or less resolves every " +
                 "death immediately, which is the behaviour from before chain deaths were paced.")]
        [SerializeField]
        private float _chainDeathDelay = 0.5f;

        public float ChainDeathDelay => _chainDeathDelay;

        /// <summary>
        /// Checks the limit table and returns a description of every problem found; empty when the table
        /// is valid.
        /// </summary>
        public static List<string> ValidateDeckSizeLimits(IReadOnlyList<DeckSizeLimitEntry> limits)
        {
            var problems = new List<string>();

            // A null or empty table yields a single problem right away, so the sorting and
            // comparing below never run on nothing.
            if (limits == null || limits.Count == 0)
            {
                problems.Add("the deck size limit table is empty");

                return problems;
            }

            // Sorting a copy leaves the serialized order as authored while letting each row be
            // compared with its neighbour in threshold order; rows authored as thresholds 20 then
            // 10 are checked as 10 then 20.
            var rows = new List<DeckSizeLimitEntry>(limits);

            rows.Sort((a, b) => a.Threshold.CompareTo(b.Threshold));

            for (var i = 0; i < rows.Count; i++)
            {
                DeckSizeLimitEntry row = rows[i];

                // These per-row checks apply to every row, the first included.
                if (row.Min < 1) problems.Add($"row {row.Threshold}: minimum {row.Min} is below 1");
                if (row.Max < row.Min) problems.Add($"row {row.Threshold}: maximum {row.Max} is below its minimum {row.Min}");

                // The lowest row has no predecessor, so only the per-row checks above apply to it.
                if (i == 0) continue;

                DeckSizeLimitEntry previous = rows[i - 1];

                // Sorting puts equal thresholds side by side, so comparing neighbours finds every
                // duplicate: thresholds 10, 20, 10 sort to 10, 10, 20 and report threshold 10
                // twice-listed.
                if (row.Threshold == previous.Threshold) problems.Add($"threshold {row.Threshold} appears twice");
                // Rows (threshold 10, min 20, max 30) and (threshold 20, min 15, max 35) report
                // that row 20's minimum 15 is lower than row 10's 20, while the maximum 35 passes.
                if (row.Min < previous.Min) problems.Add($"row {row.Threshold}: minimum {row.Min} is lower than row {previous.Threshold}'s {previous.Min}");
                if (row.Max < previous.Max) problems.Add($"row {row.Threshold}: maximum {row.Max} is lower than row {previous.Threshold}'s {previous.Max}");
            }

            return problems;
        }

        private void OnValidate()
        {
            foreach (string problem in ValidateDeckSizeLimits(_deckSizeLimits))
            {
                Debug.LogWarning($"{name}: {problem}.", this);
            }
        }
    }
}
