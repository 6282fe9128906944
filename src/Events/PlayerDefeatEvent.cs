namespace Events
{
    /// <summary>
    /// Raised when the player's hit points reach zero.
    /// </summary>
    public struct PlayerDefeatEvent
    {
    }
}
