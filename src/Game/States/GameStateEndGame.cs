/*
 * On entry, hands control to the game manager's EndGame; its transitions are the base ones.
 */
using Managers;

namespace Game.States
{
    public class GameStateEndGame : GameState
    {
        public override void OnEnterLogic()
        {
            GlobalManager.GameManager.EndGame();
        }
    }
}
