/*
 * Makes the player pay an encounter's resource cost before it triggers. Encounters with no entity,
 * or whose entity has no ResourceReference, pass at no cost. Otherwise the amount is spent from
 * the player instance; when SpendResource reports failure, the check fails and a localized pop-up
 * about the missing amount is shown.
 */
using Encounters;
using GameEntities;
using Managers;
using Stats;
using UnityEngine;

namespace Encounters.TriggerRequirements
{
    public class TriggerRequirementSpendResource : TriggerRequirement
    {
        [SerializeField] protected string _popUpMessageKey;

        /// <summary>
        /// Cached on each IsMet call so the feedback method can reach the controller; every call
        /// overwrites it.
        /// </summary>
        private EncounterController _encounterController;

        public override bool IsMet(EncounterController encounterController, bool onExploration)
        {
            _encounterController = encounterController;
            if (_encounterController == null)
            {
                Debug.LogError("TRIGGER REQUIREMENT : EncounterController not found");
                return false;
            }

            if (_encounterController.EncounterGameEntity == null)
            {
                return true;
            }

            if (!_encounterController.EncounterGameEntity.TryGetComponent(out ResourceReference resourceReference))
            {
                return true;
            }

            // The cost is spent inside the check itself, so each successful call deducts the
            // amount once.
            if (!GlobalManager.GameContext.PlayerInstance.SpendResource(resourceReference.ResourceType, resourceReference.Amount))
            {
                SpawnMissingRequirementsGameEvent(resourceReference);
                return false;
            }

            return true;
        }

        private void SpawnMissingRequirementsGameEvent(ResourceReference resourceReference)
        {
            string gameEventText = GlobalLabels.GetTranslatedLabel(resourceReference.ResourceType, resourceReference.Amount);
            // The translated label is stored as a global variable before the lookup, so the
            // localized string is built while that variable holds the current label.
            GlobalManager.LocalizationManager.SetGlobalVariable("picked_item", gameEventText);
            string locString = GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(
                _popUpMessageKey,
                "missing_amount",
                resourceReference.Amount,
                resourceReference.Amount
            );

            SpawnFailFeedback(_encounterController, locString);

            Debug.Log($"TRIGGER REQUIREMENT : Unable to trigger encounter. Missing required resource : {resourceReference.ResourceType} x{resourceReference.Amount} : {locString}");
        }
    }
}
