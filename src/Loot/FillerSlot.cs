/*
 * Adds loot only when the loot gathered so far is short. If the previous list already holds at
 * least _minRequiredSlots entries it returns nothing; otherwise it joins the loot of every
 * non-null child table, handing each child the caller's previous list and level.
 */
using System.Collections.Generic;
using Loot;
using UnityEngine;

namespace Loot
{
    public class FillerSlot : LootTableBase
    {
        [SerializeField] private int _minRequiredSlots = 1;
        [SerializeField] private LootTableBase[] _lootTableArray;

        public override List<LootLeafData> GetLoot(List<LootLeafData> previousLoot, int level)
        {
            List<LootLeafData> effectiveLoot = new List<LootLeafData>();

            // With _minRequiredSlots at 1, a null or empty previous list lets the fillers run,
            // while a single earlier entry stops them.
            if (previousLoot != null && previousLoot.Count >= _minRequiredSlots)
            {
                return effectiveLoot;
            }

            if (_lootTableArray == null || _lootTableArray.Length == 0)
            {
                return effectiveLoot;
            }

            foreach (var lootTable in _lootTableArray)
            {
                if (lootTable == null)
                {
                    continue;
                }

                effectiveLoot.AddRange(lootTable.GetLoot(previousLoot, level));
            }

            return effectiveLoot;
        }
    }
}
