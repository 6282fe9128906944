/*
 * Payload for a game phase change, holding both the phase being left and the phase being entered.
 */
using Enums;

namespace Events
{
    public struct GamePhaseChangedEvent
    {
        private GamePhaseEnum _previousPhase;
        private GamePhaseEnum _newPhase;

        public GamePhaseEnum PreviousPhase => _previousPhase;
        public GamePhaseEnum NewPhase => _newPhase;

        /// <summary>
        /// The previous phase comes first in the argument order, ahead of the new one.
        /// </summary>
        public GamePhaseChangedEvent(GamePhaseEnum previousPhase, GamePhaseEnum newPhase)
        {
            _previousPhase = previousPhase;
            _newPhase = newPhase;
        }
    }
}
