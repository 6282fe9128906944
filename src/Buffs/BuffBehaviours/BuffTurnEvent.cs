/*
 * Event value holding a current turn and a remaining-turn count, both read-only and set only by
 * the constructor; a default instance holds zeros.
 */
namespace Buffs.BuffBehaviours
{
    public struct BuffTurnEvent
    {
        private int _currentTurn;
        private int _remainingTurns;

        public int CurrentTurn => _currentTurn;
        public int RemainingTurns => _remainingTurns;

        public BuffTurnEvent(int currentTurn, int remainingTurns)
        {
            _currentTurn = currentTurn;
            _remainingTurns = remainingTurns;
        }
    }
}
