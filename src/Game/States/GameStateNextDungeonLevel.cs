/*
 * Level-transition state. It opens its panel and shuts the board down on entry, and on exit closes
 * the panel before asking the game manager to start the next dungeon level.
 */
using Enums;
using Helpers;
using Managers;
using UnityEngine;

namespace Game.States
{
    public class GameStateNextDungeonLevel : GameStateOpenPanel
    {
        public override void OnEnterLogic()
        {
            base.OnEnterLogic();

            GlobalManager.DungeonBoardController.ShutDown();
        }

        public override void OnExitLogic()
        {
            base.OnExitLogic();

            GlobalManager.GameManager.StartNextDungeonLevel();
        }
    }
}
