namespace Events
{
    /// <summary>
    /// Raised once a game has ended, after its outcome is settled.
    /// </summary>
    public struct GameEndEvent
    {
    }
}
