/*
 * Always-available action that gives its setup data to the game starter, starts a new game and
 * reports success at once. Both references must be assigned, since neither is checked for null.
 */
using Game;
using Managers;
using UnityEngine;

namespace Quests.Objectives
{
    public class StoryActionsExploreDungeon : StoryActions
    {
        [SerializeField] protected GameSetupData _gameSetupData;
        [SerializeField] protected GameStarter _gameStarter;

        public override bool ActionRequirementsMeet()
        {
            return true;
        }

        protected override bool ActionLogic()
        {
            _gameStarter.SetGameSetupData(_gameSetupData);
            _gameStarter.StartNewGame();
            return true;
        }

        public override string GetActionText()
        {
            return GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(_actionLabel);
        }
    }
}
