/*
 * Swaps a rolled item encounter for a configured alternative with a chance that depends on how
 * many of that item the player already holds. The chance is read from an animation curve. The
 * helpers here (target matching, player quantity, curve evaluation, substitution) are protected so
 * the global-presence subclass can reuse them with a different quantity.
 */
using UnityEngine;
using Managers;
using Helpers;
using UI;
using GameEntities;
using Enums;
using Game;

namespace Encounters
{
    public class EncounterDirectorProcessorPlayerInventory : EncounterDirectorProcessor
    {
        // === Serialized Fields ===

        [SerializeField] private GameEntityId _targetGameEntityId;
        /// <summary>
        /// ResourceTypeEnum.NONE, like GameEntityId.NONE for the entity id, disables that filter in
        /// IsMyEncounter.
        /// </summary>
        [SerializeField] private ResourceTypeEnum _targetResourceId;
        /// <summary>
        /// X axis is the held quantity; Y is the substitution probability, compared against
        /// Random.value.
        /// </summary>
        [SerializeField] private AnimationCurve _substitutionCurve;
        [SerializeField] private EncounterDefinition _alternativeEncounter;

        // === Processing ===

        public override bool ProcessEncounter(EncounterDefinition currentEncounter, out EncounterDefinition processedEncounter)
        {
            processedEncounter = currentEncounter;

            // Non-item encounters pass through unchanged.
            if (!currentEncounter.GameEntityPrefab.TryGetComponent<GameEntityItem>(out GameEntityItem gameEntityItem))
            {
                return false;
            }

            if (!IsMyEncounter(gameEntityItem))
            {
                return false;
            }

            int inventoryQuantity = GetPlayersQuantity(gameEntityItem);

            // Example: with a curve of (0, 0) to (5, 1), holding 2 gives 0.4, so about 40% of
            // matching rolls are swapped.
            float substitutionChance = _substitutionCurve.Evaluate(inventoryQuantity);

            if (substitutionChance < 1f
                && Random.value < substitutionChance)
            {
                Debug.Log($"EncounterDirectorProcessorPlayerInventory : Substituting encounter ({substitutionChance * 100}%)");
                SubstituteEncounter(currentEncounter, out processedEncounter);
                return true;
            }

            return false;
        }

        // === Helpers ===

        protected bool IsMyEncounter(GameEntityItem gameEntity)
        {
            // Both filters must pass. With both set to NONE, every item matches. With only the
            // resource set, any item of that resource type matches regardless of its id.
            if (_targetGameEntityId != GameEntityId.NONE && gameEntity.ID != _targetGameEntityId)
            {
                return false;
            }

            if (_targetResourceId != ResourceTypeEnum.NONE && gameEntity.ResourceTypeEnum != _targetResourceId)
            {
                return false;
            }

            return true;
        }

        protected int GetPlayersQuantity(GameEntityItem gameEntity)
        {
            int quantity;

            // Resource items are counted from the player's resource pool by type; other items are
            // counted by id as available inventory quantity.
            if (gameEntity.IsResource())
            {
                quantity = GlobalManager.GameContext.PlayerInstance.GetResource(gameEntity.ResourceTypeEnum);
            }
            else
            {
                quantity = GlobalManager.GameContext.PlayerInstance.InventoryController.GetAvailableQuantity(gameEntity.ID);
            }

            Debug.Log($"EncounterDirectorProcessorPlayerInventory : Found {quantity} instances of {gameEntity.name} in the player's inventory.");

            return quantity;
        }

        protected float EvaluateSubstitutionChance(int quantity)
        {
            return _substitutionCurve.Evaluate(quantity);
        }

        protected void SubstituteEncounter(EncounterDefinition currentEncounter, out EncounterDefinition processedEncounter)
        {
            // Delegates to EncounterSubstitution. The result is a clone carrying the alternative's
            // prefabs and its amount for the current dungeon level, so the original definition is
            // not modified.
            processedEncounter = EncounterSubstitution.Substitute(currentEncounter, _alternativeEncounter);
        }
    }
}
