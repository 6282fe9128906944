/*
 * Picks at most one child table per call. It turns the entries into cumulative thresholds for the
 * level, draws one number from 1 to 100, and passes the caller's previous loot to the first
 * non-null entry whose threshold reaches the draw. Entries whose base chance is 0 share whatever
 * percentage the others leave unused.
 */
using System.Collections.Generic;
using Loot;
using UnityEngine;

namespace Loot
{
    public class OnlyOneSlot : LootTableBase
    {
        [SerializeField] private LootChanceData[] _lootChanceArray;

        public override List<LootLeafData> GetLoot(List<LootLeafData> previousLoot, int level)
        {
            if (_lootChanceArray == null || _lootChanceArray.Length == 0)
            {
                return new List<LootLeafData>();
            }

            LootChanceData[] _compiledLootChanceArray = CompileAutoChanceDefinitions(_lootChanceArray, level);

            int roll = UnityEngine.Random.Range(1, 101);
            foreach (var lootChance in _compiledLootChanceArray)
            {
                if (lootChance != null && lootChance.Table != null && roll <= lootChance.Chance)
                {
                    return lootChance.Table.GetLoot(previousLoot, level);
                }
            }

            return new List<LootLeafData>();
        }

        /// <summary>
        /// Entries with base Chance 0 count as automatic; the others subtract their level chance
        /// from 100, and integer division splits the rest evenly among the automatic ones. Each
        /// compiled entry holds the running sum, capped at 100. Example: base chances 30, 0, 0
        /// leave 70, a share of 35 each, and thresholds 30, 65, 100, so a draw of 50 picks the
        /// second. With no automatic entries, a draw above the summed chances yields no loot.
        /// </summary>
        private LootChanceData[] CompileAutoChanceDefinitions(LootChanceData[] lootChanceArray, int level)
        {
            int definedCount = 0;
            int remainingPercentage = 100;
            foreach (var lootChance in lootChanceArray)
            {
                if (lootChance != null)
                {
                    var chance = lootChance.CalculateChance(level);
                    Debug.Log($"------ Chance for {(lootChance.Table != null ? lootChance.Table.name : "none")} in {name} is {chance}%");
                    // The automatic case is decided by the base Chance, not the level-adjusted
                    // value, so a base-0 entry with growth per level still takes a share.
                    if (lootChance.Chance == 0)
                    {
                        definedCount++;
                        continue;
                    }

                    remainingPercentage -= chance;
                }
            }

            if (remainingPercentage < 0)
            {
                Debug.LogError($"Total chances are greater than 100 ({100 - remainingPercentage}) in {name} loot table. Please check the configuration.");
            }

            int chancePartial = definedCount == 0 ? 0 : remainingPercentage / definedCount;
            int accumulation = 0;

            // Null entries stay null at the same index, and GetLoot skips them.
            LootChanceData[] compiledLootChanceArray = new LootChanceData[lootChanceArray.Length];
            for (int i = 0; i < lootChanceArray.Length; i++)
            {
                if (lootChanceArray[i] == null)
                {
                    continue;
                }

                LootChanceData originalLootChanceData = lootChanceArray[i];
                var calculatedChance = originalLootChanceData.Chance == 0 ? 0 : originalLootChanceData.CalculateChance(level);

                var compiledLootChanceData = new LootChanceData(originalLootChanceData.Table, calculatedChance);

                accumulation += originalLootChanceData.Chance == 0 ? chancePartial : calculatedChance;
                compiledLootChanceData.Chance = Mathf.Min(100, accumulation);

                compiledLootChanceArray[i] = compiledLootChanceData;
            }

            foreach (var lootChance in compiledLootChanceArray)
            {
                if (lootChance != null)
                {
                    Debug.Log($"------ Compiled Chance for {(lootChance.Table != null ? lootChance.Table.name : "none")} in {name} is {lootChance.Chance}%");
                }
            }

            return compiledLootChanceArray;
        }
    }
}
