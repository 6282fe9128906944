/*
 * Victory state. It marks the last floor cleared when the run is on it, resolves the outcome as
 * victory, then opens the state panel.
 */
using Enums;
using Managers;
using UnityEngine;

namespace Game.States
{
    public class GameStateWin : GameStateOpenPanel
    {
        public override void OnEnterLogic()
        {
            if (GlobalManager.GameManager.IsOnLastFloor)
                GlobalManager.GameContext.SetLastFloorCleared(true);

            GlobalManager.GameManager.ResolveEndOutcome(GameEndOutcome.VICTORY);

            base.OnEnterLogic();
        }
    }
}
