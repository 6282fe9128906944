namespace Events
{
    /// <summary>
    /// Raised once the dungeon board has been built.
    /// </summary>
    public struct DungeonBuildEndEvent
    {
    }
}
