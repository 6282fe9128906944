/*
 * After evaluating success conditions, it requests victory if all objectives are achieved, the
 * setup's defeat state if they can no longer be achieved, and otherwise _nextState. The victory
 * check comes first, so a run that meets both goes to victory.
 */
using Managers;
using UnityEngine;

namespace Game.States
{
    public class GameStateObjectivesCheck : GameState
    {
        public override void OnEnterLogic()
        {
            GlobalManager.GameObjectiveSystem.EvaluateSuccessConditions();

            if (GlobalManager.GameObjectiveSystem.ObjectivesAchived())
            {
                Debug.Log("STATE OBJECTIVES CHECK : All objectives achieved, transitioning to Victory state");
                RequestNextState(GlobalManager.GameManager.VictoryState);
                return;
            }

            if (!GlobalManager.GameObjectiveSystem.ObjectivesAreAchiveable())
            {
                RequestNextState(GlobalManager.GameManager.CurrentGameSetupData.GameStateSet.GameStateDefeat);
                return;
            }

            RequestNextState();
        }
    }
}
