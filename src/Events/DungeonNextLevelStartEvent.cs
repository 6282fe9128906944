namespace Events
{
    /// <summary>
    /// Raised when the next dungeon level starts.
    /// </summary>
    public struct DungeonNextLevelStartEvent
    {
    }
}
