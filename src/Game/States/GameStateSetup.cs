/*
 * Initialises a new game on entry. On exit it raises the game-start event, which the card turn
 * state uses to reset its turn counters, then announces the last floor.
 */
using Enums;
using Events;
using Managers;
using UnityEngine;

namespace Game.States
{
    public class GameStateSetup : GameState
    {
        public override void OnEnterLogic()
        {
            GlobalManager.GameManager.InitGame();
        }

        public override void OnExitLogic()
        {
            GameEventDispatcher.InvokeOnGameStart(new GameStartEvent());
            GlobalManager.GameManager.AnnounceLastFloor();
        }
    }
}
