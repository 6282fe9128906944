/*
 * Counts victories recorded on the account for one dungeon setup tag, capped at the required count
 * so progress never reads above the target.
 */
using Managers;
using UnityEngine;

namespace Quests.Objectives
{
    public class QuestObjectiveDungeonCompletion : QuestObjectiveCompletion
    {
        [SerializeField] protected Game.GameSetupData _gameSetupDataToBeExplored;

        protected override int GetCurrentCompletions()
        {
            string key = Helpers.AccountDataHelper.GetDungeonTagVictoryPropertyKey(_gameSetupDataToBeExplored.DungeonSetupTag);
            return Mathf.Min(GlobalManager.GameContext.AccountData.GetProperty(key), _requiredCompletions);
        }
    }
}
