/*
 * Picks the encounter definitions for a dungeon level from the first direct child pack whose level
 * range contains that level, in child order. The master's own range and components are not
 * consulted. When no child matches, it logs a warning and returns an empty array.
 */
using UnityEngine;

namespace Encounters
{
    public class EncounterDefinitionPackMaster : EncounterDefinitionPack
    {
        public override EncounterDefinition[] GetEncounterDefinitions(int dungeonLevel)
        {
            int totalPacksFound = 0;

            foreach (Transform child in transform)
            {
                if (child.TryGetComponent(out EncounterDefinitionPack encounterDefinitionPack))
                {
                    totalPacksFound++;
                    // Ranges are tested in child order, so when two sibling ranges overlap the
                    // earlier child wins; children without a pack component are skipped and not
                    // counted.
                    if (encounterDefinitionPack.IsLevelInRange(dungeonLevel))
                    {
                        return encounterDefinitionPack.GetEncounterDefinitions(dungeonLevel);
                    }
                }
            }

            Debug.LogWarning($"No encounter packs found for dungeon level {dungeonLevel} in {totalPacksFound} children Packs attached to {gameObject.name}.");

            // An empty array rather than null, so callers can iterate the result without a null
            // check.
            return System.Array.Empty<EncounterDefinition>();
        }
    }
}
