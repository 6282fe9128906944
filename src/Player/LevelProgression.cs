using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Player
{
    [CreateAssetMenu(fileName = "LevelProgression", menuName = "DcgAssets/Level Progression")]
    public class LevelProgression : ScriptableObject
    {
        /// <summary>
        /// Per-level XP deltas; entry i is the XP needed to go from level i to level i+1.
        /// </summary>
        [SerializeField] private List<int> _xpToNextLevel = new List<int>();

        private int[] _cumulativeXpToLevel;

        public IReadOnlyList<int> XpDeltas => _xpToNextLevel;

        /// <summary>
        /// Builds running totals, so deltas [100, 150, 200] give [100, 250, 450]. Queries before
        /// Awake see a null array.
        /// </summary>
        private void Awake()
        {
            Debug.Log($"LevelProgression: Initializing cumulative XP to level array {name}.");
            _cumulativeXpToLevel = new int[_xpToNextLevel.Count];
            var cumulativeXp = 0;
            for (var i = 0; i < _xpToNextLevel.Count; i++)
            {
                cumulativeXp += _xpToNextLevel[i];
                _cumulativeXpToLevel[i] = cumulativeXp;
            }
        }

        /// <summary>
        /// Gets the amount of XP required for the given level to be achieved, from the current level.
        /// </summary>
        /// <param name="currentLevel">The player's current level</param>
        public int GetXpRequiredToLevelUp(int currentLevel)
        {
            // Out-of-range levels, including the last level and beyond, need 0 XP.
            if (currentLevel >= 0 && currentLevel < _xpToNextLevel.Count)
            {
                return _xpToNextLevel[currentLevel];
            }

            return 0;
        }

        /// <summary>
        /// Gets the cumulative XP required for the given level to be reached.
        /// </summary>
        /// <param name="level">Level used to calculate the cumulative XP (min == 1)</param>
        public int GetTotalXpToReachThisLevel(int level)
        {
            if (level <= 0)
            {
                Debug.LogWarning($"Requested total XP to reach level {level}. Returning 0 as this is the minimum.");
                return 0;
            }

            // Throws for a level above the number of deltas; level 1 returns the first running
            // total.
            return _cumulativeXpToLevel[level - 1];
        }

        /// <summary>
        /// Gets the level of the player based on the amount of cumulative XP gathered.
        /// The result is capped at the size of the XP list.
        /// </summary>
        /// <param name="totalXp">Total amount of XP gathered by the player</param>
        public int GetLevelFromXp(int totalXp)
        {
            // Linear scan for the first total not yet reached: with totals [100, 250, 450], 120 XP
            // gives level 1 and 450 or more gives level 3.
            for (var i = 0; i < _cumulativeXpToLevel.Length; i++)
            {
                if (totalXp < _cumulativeXpToLevel[i])
                {
                    return i;
                }
            }

            return _cumulativeXpToLevel.Length;
        }
    }
}
