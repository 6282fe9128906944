/*
 * Rolls each chance entry on its own at the given level and joins the loot of every child table
 * whose roll succeeds, so none, some or all entries can contribute.
 */
using System.Collections.Generic;
using Loot;
using UnityEngine;

namespace Loot
{
    public class FromEachSlot : LootTableBase
    {
        [SerializeField] private LootChanceData[] _lootChanceArray;

        public override List<LootLeafData> GetLoot(List<LootLeafData> previousLoot, int level)
        {
            List<LootLeafData> effectiveLoot = new List<LootLeafData>();

            if (_lootChanceArray == null || _lootChanceArray.Length == 0)
            {
                return effectiveLoot;
            }

            foreach (var lootChance in _lootChanceArray)
            {
                if (lootChance == null || lootChance.Table == null || !lootChance.RollSuccessfull(level))
                {
                    continue;
                }

                // Each child gets the list built so far in this slot, not the caller's previous
                // loot, so a filler child sees only what earlier entries here produced.
                effectiveLoot.AddRange(lootChance.Table.GetLoot(effectiveLoot, level));
            }

            return effectiveLoot;
        }
    }
}
