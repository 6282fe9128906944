/*
 * Payload raised when a game starts, carrying the game mode chosen for it.
 */
using Enums;

namespace Events
{
    public struct GameStartEvent
    {
        private GameModeEnum _gameMode;

        public GameModeEnum GameMode => _gameMode;

        public GameStartEvent(GameModeEnum gameMode)
        {
            _gameMode = gameMode;
        }
    }
}
