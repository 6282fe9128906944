/*
 * Decides whether to swap a rolled item encounter for the alternative, like the inventory
 * processor. The difference is that the substitution curve is read at a combined total: matching
 * items the player holds plus matching encounters already deployed on the map. Either count can be
 * switched off; with both off the total is 0, and the curve is read at 0.
 */
using Enums;
using UnityEngine;
using Managers;
using Helpers;
using GameEntities; // For GameEntity and GameEntityItem.

namespace Encounters
{
    public class EncounterDirectorProcessorGlobalPresence : EncounterDirectorProcessorPlayerInventory
    {
        // === Serialized Fields ===

        [SerializeField] private bool _countPlayerInventory = true;
        [SerializeField] private bool _countMapPresence = true;

        // === Processing ===

        public override bool ProcessEncounter(EncounterDefinition currentEncounter, out EncounterDefinition processedEncounter)
        {
            // Any false return leaves the caller's encounter untouched.
            processedEncounter = currentEncounter;

            // Only item entities are candidates. The prefab is not null-checked here, because the
            // director returns early for a definition without one.
            if (!currentEncounter.GameEntityPrefab.TryGetComponent(out GameEntityItem gameEntityItem))
            {
                return false;
            }

            if (!IsMyEncounter(gameEntityItem))
            {
                return false;
            }

            // Example: 2 held and 1 deployed on the map gives a total of 3, and the curve is
            // evaluated at 3.
            int totalQuantity = GetGlobalQuantity(gameEntityItem);

            float substitutionChance = EvaluateSubstitutionChance(totalQuantity);

            Debug.Log($"EncounterDirectorProcessorGlobalPresence : total {totalQuantity} => Substitution chance ({substitutionChance * 100}%)");

            // Random.value lies in [0, 1], so a curve value of 0.25 swaps about one roll in four,
            // and a value of 0 or less never swaps.
            if (substitutionChance < 1f && Random.value < substitutionChance)
            {
                Debug.Log("EncounterDirectorProcessorGlobalPresence : Substituting encounter");
                SubstituteEncounter(currentEncounter, out processedEncounter);
                return true;
            }

            return false;
        }

        protected int GetGlobalQuantity(GameEntityItem gameEntity)
        {
            int totalQuantity = 0;

            if (_countPlayerInventory)
            {
                totalQuantity += GetPlayersQuantity(gameEntity);
            }

            if (_countMapPresence)
            {
                totalQuantity += GetMapQuantity(gameEntity);
            }

            return totalQuantity;
        }

        protected int GetMapQuantity(GameEntityItem gameEntity)
        {
            int count = 0;

            foreach (EncounterController encounterController in EncounterController.GlobalEncounterList)
            {
                // Only live encounters count: those deployed, not terminated, and with an entity.
                if (encounterController == null
                    || !encounterController.Deployed
                    || encounterController.Terminated
                    || encounterController.EncounterGameEntity == null)
                {
                    continue;
                }

                // Matching uses this processor's configured id and resource filters, not the item
                // passed in; that item is only named in the log.
                if (encounterController.EncounterGameEntity.TryGetComponent(out GameEntityItem encounterGameEntityItem)
                    && IsMyEncounter(encounterGameEntityItem))
                {
                    count++;
                }
            }

            Debug.Log($"EncounterDirectorProcessorGlobalPresence : Found {count} instances of {gameEntity.name} on the map.");

            return count;
        }
    }
}
