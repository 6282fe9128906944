/*
 * Reads the highest level the account recorded for one dungeon setup tag, capped at the target, so
 * reaching that level meets the objective.
 */
using Managers;
using UnityEngine;

namespace Quests.Objectives
{
    public class QuestObjectiveExploreLevel : QuestObjectiveCompletion
    {
        [SerializeField] protected Game.GameSetupData _gameSetupDataReference;

        protected override int GetCurrentCompletions()
        {
            string key = Helpers.AccountDataHelper.GetDungeonTagMaxLevelPropertyKey(_gameSetupDataReference.DungeonSetupTag);
            return Mathf.Min(GlobalManager.GameContext.AccountData.GetProperty(key), _requiredCompletions);
        }
    }
}
