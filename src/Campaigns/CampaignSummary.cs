using System.Collections.Generic;
using Enums;
using Player;
using UnityEngine;

namespace Campaigns
{
    public static class CampaignSummary
    {
        /// <summary>
        /// The campaign configuration, so that <see cref="ActOf(AccountDataSave)"/> can
        /// read the milestones; null wherever none is wired - every campaign is then
        /// in act 1.
        /// </summary>
        public static CampaignConfig Config { get; set; }

        /// <summary>
        /// The act a campaign has reached, from its save: the highest milestone's act of
        /// those whose quest the campaign has completed, else 1.
        /// </summary>
        public static int ActOf(AccountDataSave save)
        {
            return save == null
                ? 1
                : ActOf(questId => IsQuestCompletedIn(save, questId));
        }

        /// <summary>The act a campaign has reached, however the caller reaches its completed quests.</summary>
        public static int ActOf(System.Func<string, bool> isQuestCompleted)
        {
            var act = 1;
            // Without a config or a test, every campaign is in act 1.
            if (Config == null || isQuestCompleted == null)
            {
                return act;
            }

            foreach (var milestone in Config.ActMilestones)
            {
                if (milestone != null && !string.IsNullOrEmpty(milestone.QuestId)
                    && milestone.Act > act && isQuestCompleted(milestone.QuestId))
                {
                    act = milestone.Act;
                }
            }

            return act;
        }

        private static bool IsQuestCompletedIn(AccountDataSave save, string questId)
        {
            // A completion the player profile recorded at the account root counts,
            // whatever the campaign's own properties say.
            if (PlayerProfile.Instance != null && PlayerProfile.Instance.IsAccountWideQuestCompleted(questId))
            {
                return true;
            }

            if (save.Properties == null)
            {
                return false;
            }

            // The property "quest_completed_" + questId, value > 0.
            var key = "quest_completed_" + questId;
            foreach (var property in save.Properties)
            {
                if (property != null && property.Key == key && property.Value > 0)
                {
                    return true;
                }
            }

            return false;
        }

        public static CampaignIndexEntry FromSave(AccountDataSave save, string campaignId)
        {
            return new CampaignIndexEntry
            {
                CampaignId = campaignId,
                Slot = save.SlotIndex,
                GuildName = save.GuildName,
                PrestigeLevel = save.GuildLevel,
                Act = ActOf(save),
                Heroes = save.HeroesPlayed != null ? new List<HeroId>(save.HeroesPlayed) : new List<HeroId>(),
                PlayTimeSeconds = save.PlayTimeSeconds,
                LastSessionUtc = save.LastSessionUtc,
                CreatedUtc = save.CreatedUtc,
            };
        }

        /// <summary>The shape the title screen's previews test for "no guild name chosen yet".</summary>
        public static bool IsUnnamed(string guildName)
        {
            // A name that is blank or only the default counts as unchosen, surrounding spaces
            // ignored.
            return string.IsNullOrWhiteSpace(guildName) || guildName.Trim() == "The Guild";
        }
    }
}
