using System;
using Helpers;
using Managers;
using Player;
using UnityEngine;

namespace Cards.Shelves.Conditions
{
    /// <summary>
    /// Unlocked once a specific quest — main or guild — is done.
    /// </summary>
    [Serializable]
    public class LibraryShelfUnlockQuestCompleted : LibraryShelfUnlockCondition
    {
        private const string DescriptionKey = "ui_library_condition_quest";

        [SerializeField] private string _questId;

        // Saved with the requirement so a missing quest can still be named without loading it.
        [SerializeField] private string _questTitleKey;

        /// <summary>Quest's Generation_Id, main or guild.</summary>
        public string QuestId => _questId;

        /// <summary>Localization key of the quest's title, shown when the quest itself cannot be loaded for its title.</summary>
        public string QuestTitleKey => _questTitleKey;

        #region Construction

        /// <summary>Parameterless constructor for the Unity serializer.</summary>
        public LibraryShelfUnlockQuestCompleted() { }

        /// <summary>Builds the requirement for a given quest.</summary>
        /// <param name="questId">The quest's Generation_Id, main or guild.</param>
        /// <param name="questTitleKey">Localization key of its title, for messages that cannot load the quest.</param>
        public LibraryShelfUnlockQuestCompleted(string questId, string questTitleKey)
        {
            _questId = questId;
            _questTitleKey = questTitleKey;
        }

        #endregion

        public override bool IsMet(AccountData accountData)
        {
            // An empty quest id never counts as met, so a shelf with an unfilled quest condition
            // stays locked.
            if (accountData == null || string.IsNullOrEmpty(_questId))
                return false;

            // Completion is read through AccountDataHelper, not from the accountData argument,
            // which is only checked for null.
            return AccountDataHelper.IsQuestCompleted(_questId);
        }

        public override string Describe()
        {
            LocalizationManager localizationManager = GlobalManager.LocalizationManager;
            // Without a title key the raw quest id is shown as the title.
            string title = string.IsNullOrEmpty(_questTitleKey)
                ? _questId
                : localizationManager.GetLocalizedStringOrDefault(_questTitleKey);
            return localizationManager.GetLocalizedStringOrDefault(DescriptionKey, "entity_name", title);
        }

        /// <summary>
        /// An empty id never matches, even against an empty _questId.
        /// </summary>
        public override bool NamesQuest(string questId) => !string.IsNullOrEmpty(questId) && questId == _questId;

        public override string ToString() => $"quest '{_questId}' completed";
    }
}
