/*
 * Returns a copy of every non-null configured leaf without any roll, so each call yields a fresh
 * list of new LootLeafData objects.
 */
using System.Collections.Generic;
using Loot;
using UnityEngine;

namespace Loot
{
    public class LeafSlot : LootTableBase
    {
        [SerializeField] private LootLeafData[] _lootElementArray;

        public override List<LootLeafData> GetLoot(List<LootLeafData> previousLoot, int level)
        {
            var effectiveLoot = new List<LootLeafData>();

            if (_lootElementArray == null)
            {
                return effectiveLoot;
            }

            foreach (var lootElement in _lootElementArray)
            {
                if (lootElement == null)
                {
                    continue;
                }

                // Copying matters because CalculateAmount writes its corrected and grown bounds
                // back into the instance; a shared serialized entry would keep those changes.
                effectiveLoot.Add(new LootLeafData(lootElement));
            }

            return effectiveLoot;
        }
    }
}
