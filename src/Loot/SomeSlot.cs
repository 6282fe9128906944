/*
 * Collects the loot of every non-null child, each child seeing the list built so far, removes
 * duplicates, shuffles, and returns up to _quantity entries.
 */
using System.Collections.Generic;
using System.Linq;
using Loot;
using UnityEngine;

namespace Loot
{
    public class SomeSlot : LootTableBase
    {
        [SerializeField] private int _quantity = 1;
        [SerializeField] private LootTableBase[] _lootTableArray;

        public override List<LootLeafData> GetLoot(List<LootLeafData> previousLoot, int level)
        {
            List<LootLeafData> fullLoot = new List<LootLeafData>();

            if (_lootTableArray == null || _lootTableArray.Length == 0)
            {
                return fullLoot;
            }

            foreach (var lootTable in _lootTableArray)
            {
                if (lootTable == null)
                {
                    continue;
                }

                fullLoot.AddRange(lootTable.GetLoot(fullLoot, level));
            }

            // Distinct uses LootLeafData equality, so of two entries for the same resource or item
            // only the first, with its quantity range, remains. Ordering by a random key shuffles
            // what is left.
            var totalLootList = fullLoot
                .Distinct()
                .OrderBy(_ => UnityEngine.Random.value)
                .ToList();

            // A quantity above the pool size returns the whole pool; zero or a negative quantity
            // returns an empty list.
            var takeCount = Mathf.Clamp(_quantity, 0, totalLootList.Count);
            return totalLootList.Take(takeCount).ToList();
        }
    }
}
