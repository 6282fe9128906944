/*
 * Turns a serialized list of per-level XP deltas into two cached arrays when the asset is enabled,
 * then answers lookups from them: the XP each level needs on its own, and the cumulative XP to
 * reach it. Out-of-range levels read as 0.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Guild
{
    [CreateAssetMenu(fileName = "GuildExperienceTable", menuName = "NordetraAssets/Experience Table")]
    public class GuildExperienceTable : ScriptableObject
    {
        [SerializeField] private List<int> _experienceDelta = new();

        /// <summary>
        /// Level indices run from 0 to Count - 1, so an empty list gives -1.
        /// </summary>
        public int MaxLevel => _experienceDelta.Count - 1;

        private int[] _neededExperiencePerLevel;
        private int[] _neededTotalExperiencePerLevel;

        public int TotalExperienceForLevel(int level)
        {
            if (level < 0 || level >= _neededTotalExperiencePerLevel.Length)
            {
                return 0;
            }

            return _neededTotalExperiencePerLevel[level];
        }

        public int ExperienceForNextLevelFromThis(int level)
        {
            // Returns 0 at or past the last level, and GuildLogic.AddExperience stops levelling on
            // a 0.
            if (level + 1 >= _neededExperiencePerLevel.Length)
            {
                return 0;
            }

            return _neededExperiencePerLevel[level + 1];
        }

        /// <summary>
        /// The arrays are rebuilt only here, so edits to the deltas show only after the asset is
        /// enabled again.
        /// </summary>
        void OnEnable()
        {
            CalculateExperiencePerLevel();
        }

        void CalculateExperiencePerLevel()
        {
            int levels = _experienceDelta.Count;

            _neededExperiencePerLevel = new int[levels];
            _neededTotalExperiencePerLevel = new int[levels];

            int running = 0;
            int totalRunning = 0;

            // Deltas accumulate twice: deltas 0, 100, 50 give per-level needs of 0, 100, 150 and
            // totals of 0, 100, 250.
            for (int level = 0; level < levels; level++)
            {
                running += _experienceDelta[level];
                totalRunning += running;

                _neededExperiencePerLevel[level] = running;
                _neededTotalExperiencePerLevel[level] = totalRunning;
            }
        }

        [ContextMenu("Debug XP Table")]
        void DebugExperienceTable()
        {
            Debug.Log("=== Guild Experience Table ===");

            for (int level = 0; level < _neededExperiencePerLevel.Length; level++)
            {
                Debug.Log($"Level {level} | XP Level: {_neededExperiencePerLevel[level]} | Total XP: {_neededTotalExperiencePerLevel[level]}");
            }
        }
    }
}
