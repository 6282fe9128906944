/*
 * Abstract node of the loot tree. Each node implements GetLoot from the loot produced so far and a
 * level, and the one-argument overload starts a tree with an empty list. The distribution-test
 * settings are exposed with level and sample count floored at 1.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Loot
{
    public abstract class LootTableBase : MonoBehaviour
    {
        [SerializeField]
        [Min(1)]
        private int _distributionTestDungeonLevel = 1;

        [SerializeField]
        [Min(1)]
        private int _distributionTestSamples = 10000;

        [SerializeField] private int _distributionTestSeed = 0;

        public int DistributionTestDungeonLevel => Mathf.Max(1, _distributionTestDungeonLevel);
        public int DistributionTestSamples => Mathf.Max(1, _distributionTestSamples);
        public int DistributionTestSeed => _distributionTestSeed;

        public abstract List<LootLeafData> GetLoot(List<LootLeafData> previousLoot, int level);

        public List<LootLeafData> GetLoot(int level)
        {
            return GetLoot(new List<LootLeafData>(), level);
        }
    }
}
