namespace Enums
{
    // Do not change for backwards compatibility 
    public enum DeckOfCardsId
    {
        /// <summary>
        /// Values are persisted, so existing numbers must never be reassigned.
        /// </summary>
        NONE = 0,
        DUNGEON_DECK = 1,
        PLAYER_DECK = 2,
    }
}
