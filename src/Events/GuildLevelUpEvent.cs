/*
 * Payload for a guild level-up, carrying only the level just reached.
 */
namespace Events
{
    public struct GuildLevelUpEvent
    {
        private int _newGuildLevel;

        public int NewGuildLevel => _newGuildLevel;

        public GuildLevelUpEvent(int newGuildLevel)
        {
            _newGuildLevel = newGuildLevel;
        }
    }
}
