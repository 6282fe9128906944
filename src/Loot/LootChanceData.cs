/*
 * Serializable entry pairing a loot table with a percent chance that grows per level above a
 * minimum level and is capped. CalculateChance gives the effective percent, and RollSuccessfull
 * draws against it.
 */
using System;
using UnityEngine;

namespace Loot
{
    [Serializable]
    public class LootChanceData
    {
        [SerializeField]
        private LootTableBase _table;

        [SerializeField, Range(0, 100)]
        private int _chance;

        [SerializeField]
        private float _chancePerLevel;

        [SerializeField, Range(0, 100)]
        private int _maxChance = 100;

        [SerializeField]
        private int _minLevel = 1;

        public LootTableBase Table
        {
            get => _table;
            set => _table = value;
        }

        public int Chance
        {
            get => _chance;
            set => _chance = value;
        }

        public float ChancePerLevel
        {
            get => _chancePerLevel;
            set => _chancePerLevel = value;
        }

        public int MaxChance
        {
            get => _maxChance;
            set => _maxChance = value;
        }

        public LootChanceData()
        {
        }

        public LootChanceData(LootTableBase table, int chance = 0, float chancePerLevel = 0f, int maxChance = 100, int minLevel = 1)
        {
            _table = table;
            _chance = chance;
            _chancePerLevel = chancePerLevel;
            _maxChance = maxChance;
            _minLevel = minLevel;
        }

        /// <summary>
        /// Below _minLevel the result is 0; otherwise base plus growth per level above the minimum,
        /// rounded and clamped to 0 through _maxChance. Example: chance 20, per level 2.5, min
        /// level 1, level 5 gives 20 + 10 = 30.
        /// </summary>
        public int CalculateChance(int level)
        {
            if (level < _minLevel)
            {
                return 0;
            }

            return Mathf.Clamp(Mathf.RoundToInt(_chance + (_chancePerLevel * (level - _minLevel))), 0, _maxChance);
        }

        public bool RollSuccessfull(int level = 1)
        {
            int chance = CalculateChance(level);
            if (chance <= 0)
            {
                return false;
            }

            if (chance >= 100)
            {
                return true;
            }

            // Integer Random.Range excludes its upper bound, so the draw is 1 to 100 and a chance
            // of 30 succeeds on 30 of the 100 values.
            return UnityEngine.Random.Range(1, 101) <= chance;
        }
    }
}
