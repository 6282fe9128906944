/*
 * Counter-based objective: subclasses report a current count, which is compared with the
 * serialized target and shown as progress text such as 3/5.
 */
using Helpers;
using UnityEngine;

namespace Quests.Objectives
{
    public abstract class QuestObjectiveCompletion : QuestObjective
    {
        [SerializeField] protected int _requiredCompletions = 1;

        protected abstract int GetCurrentCompletions();

        public override bool Achived()
        {
            // Equality is enough: a count of 5 against a target of 5 achieves it.
            return GetCurrentCompletions() >= _requiredCompletions;
        }

        public override string GetProgressText()
        {
            return GetCurrentCompletions().ToString() + "/" + _requiredCompletions.ToString();
        }

        public override string GetDescriptionText()
        {
            return Managers.GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(_descriptionLabel, "tot_amount", _requiredCompletions, _requiredCompletions);
        }
    }
}
