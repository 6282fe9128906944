/*
 * Runs the board's Explore on entry. When the result includes an exploration-blocking encounter,
 * it requests the blocked-exploration state; otherwise it leaves through the base conditions.
 */
using Enums;
using Events;
using Helpers;
using Managers;
using UnityEngine.InputSystem.UI;
using UnityEngine;

namespace Game.States
{
    public class GameStateDungeonExploration : GameState
    {
        /// <summary>
        /// If left unassigned, a blocked result requests null, and OnTick falls back to the
        /// conditions.
        /// </summary>
        [SerializeField] protected GameState _blockedExplorationState;

        //Exposed so a restored run can resume blocked directly. See Game.States.GameStateRestoreRun.OnEnterLogic.
        public GameState BlockedExplorationState => _blockedExplorationState;

        public override void OnEnterLogic()
        {
            if (DungeonExplorationHelper.ThereAreExplorationBlockingEncounter(GlobalManager.DungeonBoardController.Explore()))
            {
                Debug.Log("STATE DUNGEON EXPLORATION : Exploration blocked by encounter");
                RequestNextState(_blockedExplorationState);
            }
        }
    }
}
