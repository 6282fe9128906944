/*
 * Lets an encounter trigger only when every game objective is achieved, except objectives bound to
 * the encounter's own entity. A null controller fails the check, and a missing objective system
 * lets the trigger through with a warning. The first unmet objective found stops the check and
 * shows a localized pop-up through SpawnFailFeedback.
 */
using Encounters;
using Game;
using Game.Objective;
using GameEntities;
using Managers;
using UnityEngine;

namespace Encounters.TriggerRequirements
{
    public class TriggerRequirementObjectivesAchieved : TriggerRequirement
    {
        /// <summary>
        /// Localization key of the pop-up shown when the trigger is refused.
        /// </summary>
        [SerializeField] protected string _popUpMessageKey;

        public override bool IsMet(EncounterController encounterController, bool onExploration)
        {
            if (encounterController == null)
            {
                Debug.LogError("TRIGGER REQUIREMENT : EncounterController not found");
                return false;
            }

            GameObjectiveSystem gameObjectiveSystem = GlobalManager.GameObjectiveSystem;
            if (gameObjectiveSystem == null)
            {
                Debug.LogWarning($"TRIGGER REQUIREMENT : No GameObjectiveSystem available, letting {encounterController.name} trigger unguarded");
                return true;
            }

            // An objective bound to this encounter's own entity is exempt;
            // every other objective must be achieved first.
            GameEntity thisEntity = encounterController.EncounterGameEntity;

            // Objectives are checked in list order and null entries are skipped, so only the first
            // outstanding objective is reported.
            foreach (GameObjective gameObjective in gameObjectiveSystem.GetObjectiveList())
            {
                if (gameObjective == null)
                {
                    continue;
                }

                if (gameObjective is GameObjectiveEncounterBase bindingObjective && bindingObjective.Matches(thisEntity))
                {
                    continue;
                }

                if (!gameObjective.Achived())
                {
                    RefuseTrigger(encounterController, gameObjective);
                    return false;
                }
            }

            return true;
        }

        private void RefuseTrigger(EncounterController encounterController, GameObjective outstandingObjective)
        {
            // The message text comes from the localization manager's lookup with a default, using
            // the configured key.
            string locString = GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(_popUpMessageKey);
            SpawnFailFeedback(encounterController, locString);

            Debug.Log($"TRIGGER REQUIREMENT : Unable to trigger encounter {encounterController.name}. Objective still outstanding : {outstandingObjective.name}");
        }
    }
}
