/*
 * Pays a guild resource. The action is available while the guild's stored amount is at least the
 * configured amount, and it succeeds only if SpendResource does. The amount is shown in the button
 * text and reported through GetAmountValue.
 */
using Enums;
using Managers;
using UnityEngine;

namespace Quests.Objectives
{
    public class StoryActionsPayResource : StoryActions
    {
        [SerializeField] protected GuildResourceTypeEnum _resourceType;
        [SerializeField] protected int _amount;

        public override bool ActionRequirementsMeet()
        {
            return GlobalManager.GuildLogic.GetResourceAmount(_resourceType) >= _amount;
        }

        protected override bool ActionLogic()
        {
            return GlobalManager.GuildLogic.SpendResource(_resourceType, _amount);
        }

        public override int GetAmountValue()
        {
            return _amount;
        }

        public override string GetActionText()
        {
            return GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(_actionLabel, "tot_amount", _amount);
        }
    }
}
