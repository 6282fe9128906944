using Managers;
using UnityEngine;

namespace Encounters
{
    /// <summary>
    /// Swapping a rolled encounter for a guaranteed one. The alternative's amount is re-evaluated
    /// against the dungeon level being built.
    /// </summary>
    public static class EncounterSubstitution
    {
        /// <summary>
        /// Copy of the current encounter with the alternative's entity and controller, and the
        /// alternative's amount for the current dungeon level. The current encounter's loot-table
        /// override is kept; the alternative's is used only when the current one has none.
        /// </summary>
        public static EncounterDefinition Substitute(EncounterDefinition currentEncounter, EncounterDefinition alternative)
        {
            // The rolled definition is cloned so the shared definition asset is not modified; its
            // spawner binding comes along with the copy.
            EncounterDefinition processedEncounter = currentEncounter.Clone();

            processedEncounter.SetGameEntityPrefab(alternative.GameEntityPrefab);
            processedEncounter.SetEncounterControllerPrefab(alternative.EncounterControllerPrefab);
            // The amount is forced from the alternative at the current dungeon level, not taken
            // from the rolled encounter.
            processedEncounter.SetForcedAmount(alternative.CalculateAmount(GlobalManager.GameContext.DungeonLevel));

            // The rolled encounter's loot-table override has priority.
            if (processedEncounter.LootTableOverride == null)
            {
                processedEncounter.SetLootTableOverride(alternative.LootTableOverride);
            }

            return processedEncounter;
        }

        /// <summary>
        /// For a slot that rolled nothing: a copy of the alternative bound to the given spawner,
        /// with the alternative's amount for the current dungeon level.
        /// </summary>
        public static EncounterDefinition Fill(EncounterDefinition alternative, GameObject spawnerObject)
        {
            EncounterDefinition processedEncounter = alternative.Clone();
            // The alternative carries no spawner of its own here, so the copy is bound to the
            // slot's spawner.
            processedEncounter.SetEncounterSpawnerObject(spawnerObject);
            processedEncounter.SetForcedAmount(alternative.CalculateAmount(GlobalManager.GameContext.DungeonLevel));

            return processedEncounter;
        }
    }
}
