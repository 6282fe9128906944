/*
 * Payload for a player level-up holding both the old and the new level; the constructor takes the
 * previous level first.
 */
namespace Events
{
    public struct PlayerLevelUpEvent
    {
        private int _newLevel;
        private int _previousLevel;

        public int NewLevel => _newLevel;
        public int PreviousLevel => _previousLevel;

        public PlayerLevelUpEvent(int previousLevel, int newLevel)
        {
            _previousLevel = previousLevel;
            _newLevel = newLevel;
        }
    }
}
