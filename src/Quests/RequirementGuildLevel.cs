/*
 * Passes once the account's guild level reaches the configured minimum, and describes that minimum
 * through one localized line.
 */
using System.Collections.Generic;
using Managers;
using UnityEngine;

namespace Quests
{
    public class RequirementGuildLevel : Requirement
    {
        [SerializeField]
        private int _requiredGuildLevel;

        [SerializeField]
        private string _descriptionLocalizationKey;

        public override bool Achived()
        {
            // Inclusive: a required level of 3 is met at guild level 3.
            return GlobalManager.GameContext.AccountData.GuildLevel >= _requiredGuildLevel;
        }

        public override List<string> GetDescription()
        {
            List<string> descriptions = new List<string>();
            descriptions.Add(GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(_descriptionLocalizationKey, "tot_amount", _requiredGuildLevel, 0));
            return descriptions;
        }
    }
}
