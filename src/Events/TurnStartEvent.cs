/*
 * Payload for the start of a turn, carrying its number and how many tiles and rooms were explored
 * during the previous turn.
 */
namespace Events
{
    public struct TurnStartEvent
    {
        private int _turnNumber;
        private int _exploredTilesInThePreviousTurn;
        private int _exploredRoomsInThePreviousTurn;

        public int TurnNumber => _turnNumber;
        public int ExploredTilesInThePreviousTurn => _exploredTilesInThePreviousTurn;
        public int ExploredRoomsInThePreviousTurn => _exploredRoomsInThePreviousTurn;

        /// <summary>
        /// Arguments follow field order: turn number, then tiles, then rooms. The counts are stored
        /// as given, without checks.
        /// </summary>
        public TurnStartEvent(int turnNumber, int exploredTilesInThePreviousTurn, int exploredRoomsInThePreviousTurn)
        {
            _turnNumber = turnNumber;
            _exploredTilesInThePreviousTurn = exploredTilesInThePreviousTurn;
            _exploredRoomsInThePreviousTurn = exploredRoomsInThePreviousTurn;
        }
    }
}
