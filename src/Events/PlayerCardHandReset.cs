namespace Events
{
    /// <summary>
    /// Raised once the player's hand has been rebuilt.
    /// </summary>
    public struct PlayerCardHandReset
    {
    }
}
