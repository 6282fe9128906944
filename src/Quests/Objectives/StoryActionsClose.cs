/*
 * Action with no requirements and no effect that always reports success. It returns the configured
 * completion delay and falls back to a built-in localization key for its button text when no
 * action label is set.
 */
using Managers;
using UnityEngine;

namespace Quests.Objectives
{
    public class StoryActionsClose : StoryActions
    {
        private const string DefaultActionLabel = "quest_action_close";
        [SerializeField] protected float _completionDelay;

        public override bool ActionRequirementsMeet()
        {
            return true;
        }

        protected override bool ActionLogic()
        {
            return true;
        }

        public override float GetCompletionDelay()
        {
            return _completionDelay;
        }

        public override string GetActionText()
        {
            if (!string.IsNullOrEmpty(_actionLabel))
            {
                return base.GetActionText();
            }

            return GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(DefaultActionLabel);
        }
    }
}
