/*
 * Requires that every listed quest and story quest is completed, and describes each of them by its
 * localized label.
 */
using System.Collections.Generic;
using Helpers;
using Managers;
using UnityEngine;

namespace Quests
{
    public class RequirementQuests : Requirement
    {
        [SerializeField]
        private List<Quest> questList = new List<Quest>();

        [SerializeField]
        private List<StoryQuest> storyQuestList = new List<StoryQuest>();

        public override bool Achived()
        {
            // Both lists must pass in full; with both empty the requirement is met.
            foreach (Quest quest in questList)
            {
                if (!quest.IsCompleted())
                    return false;
            }

            foreach (StoryQuest storyQuest in storyQuestList)
            {
                if (!storyQuest.IsCompleted())
                    return false;
            }

            return true;
        }

        public override List<string> GetDescription()
        {
            List<string> descriptions = new List<string>();
            foreach (Quest quest in questList)
            {
                // Quests are shown by their short description label and story quests by their
                // title, quests first.
                descriptions.Add(quest.ShortDescriptionLabel);
            }

            foreach (StoryQuest storyQuest in storyQuestList)
            {
                descriptions.Add(storyQuest.TitleLabel);
            }

            // Labels are gathered first and localized in place in a second pass.
            for (int i = 0; i < descriptions.Count; i++)
            {
                descriptions[i] = GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(descriptions[i], 0);
            }

            return descriptions;
        }
    }
}
