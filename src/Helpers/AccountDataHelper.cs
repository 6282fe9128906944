/*
 * Builds the string keys under which dungeon exploration and quest progress are stored, and routes
 * quest, objective and tutorial completion to one of two stores. Account-wide quests and all
 * tutorial state go to the PlayerProfile singleton. Other quests and objectives are saved as
 * integer properties on the current GameContext's AccountData, where a value above zero means
 * completed. Reads of quest completion check the profile first and then AccountData, so either
 * store can mark a quest done.
 */
using UnityEngine;

namespace Helpers
{
    public class AccountDataHelper
    {
        /// <summary>
        /// Prefixes are joined directly to a quest or objective Id, so quest "q1" is stored under
        /// "quest_completed_q1". The two prefixes differ, so quest and objective keys stay apart
        /// even when their Ids match.
        /// </summary>
        public const string QuestCompletedPrefix = "quest_completed_";
        public const string QuestObjectiveCompletedPrefix = "quest_objective_completed_";

        /// <summary>
        /// All dungeon keys share this base. Tag "crypt" gives "exploration_crypt", and the
        /// victory, max level and max deep keys below add a suffix to it, for example
        /// "exploration_crypt_maxLevel".
        /// </summary>
        public static string GetDungeonTagPropertyKey(string dungeonTag)
        {
            return "exploration_" + dungeonTag;
        }

        public static string GetDungeonTagVictoryPropertyKey(string dungeonTag)
        {
            return GetDungeonTagPropertyKey(dungeonTag) + "_victory";
        }

        public static string GetDungeonTagMaxLevelPropertyKey(string dungeonTag)
        {
            return GetDungeonTagPropertyKey(dungeonTag) + "_maxLevel";
        }

        public static string GetDungeonTagMaxDeepPropertyKey(string dungeonTag)
        {
            return GetDungeonTagPropertyKey(dungeonTag) + "_maxDeep";
        }

        /// <summary>
        /// Account-wide quests are recorded only on the profile and return before touching
        /// AccountData, so if no profile instance exists nothing is recorded. Other quests store 1
        /// under their quest key.
        /// </summary>
        public static void SetQuestCompleted(Quests.Quest quest)
        {
            if (quest.AccountWide)
            {
                Player.PlayerProfile profile = Player.PlayerProfile.Instance;
                profile?.SetAccountWideQuestCompleted(quest.Id);
                return;
            }

            Managers.GlobalManager.GameContext.AccountData.SetProperty(QuestCompletedPrefix + quest.Id, 1);
        }

        public static bool IsQuestCompleted(Quests.Quest quest)
        {
            return quest != null && IsQuestCompleted(quest.Id);
        }

        /// <summary>
        /// Whether a quest has been completed - checks account-wide completion first, then the
        /// per-account GameContext data.
        /// </summary>
        public static bool IsQuestCompleted(string questId)
        {
            // A null or empty Id counts as not completed. The profile check runs for any Id,
            // whether or not the quest is account-wide.
            if (string.IsNullOrEmpty(questId)) return false;

            Player.PlayerProfile profile = Player.PlayerProfile.Instance;
            if (profile != null && profile.IsAccountWideQuestCompleted(questId)) return true;

            // AccountData is read only when a GlobalManager instance exists, so this returns false
            // rather than failing before that manager is set up.
            Player.AccountData accountData = Managers.GlobalManager.Instance != null ? Managers.GlobalManager.GameContext.AccountData : null;
            return accountData != null && accountData.GetProperty(QuestCompletedPrefix + questId) > 0;
        }

        /// <summary>
        /// Unlike the quest reads, objective completion uses AccountData alone and expects
        /// GameContext to be reachable.
        /// </summary>
        public static void SetQuestObjectiveCompleted(Quests.Objectives.QuestObjective objective)
        {
            Managers.GlobalManager.GameContext.AccountData.SetProperty(QuestObjectiveCompletedPrefix + objective.Id, 1);
        }

        public static bool IsQuestObjectiveCompleted(Quests.Objectives.QuestObjective objective)
        {
            return Managers.GlobalManager.GameContext.AccountData.GetProperty(QuestObjectiveCompletedPrefix + objective.Id) > 0;
        }

        // Tutorial completion stays account-wide in PlayerProfile.

        private static Player.PlayerProfile Profile { get { return Player.PlayerProfile.Instance; } }

        public static bool IsTutorialStepCompleted(string stepId)
        {
            return Profile != null && Profile.IsTutorialStepCompleted(stepId);
        }

        public static void SetTutorialStepCompleted(string stepId)
        {
            // The profile is saved only when SetTutorialStepCompleted returns true.
            if (Profile != null && Profile.SetTutorialStepCompleted(stepId))
            {
                Profile.Save();
            }
        }

        public static bool IsTutorialSuspended()
        {
            return Profile != null && Profile.SkipAllTutorials;
        }

        public static void SetTutorialSuspended(bool suspended)
        {
            // Returns early when the flag already has the requested value, so no save happens for
            // a no-op.
            if (Profile == null || Profile.SkipAllTutorials == suspended) return;

            Profile.SetSkipAllTutorials(suspended);
            Profile.Save();
        }

        public static void ClearTutorialStepCompletions()
        {
            if (Profile == null) return;

            Profile.ClearTutorialStepCompletions();
            Profile.Save();
        }
    }
}
