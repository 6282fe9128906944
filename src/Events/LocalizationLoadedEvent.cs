namespace Events
{
    /// <summary>
    /// Raised once the localization tables have loaded.
    /// </summary>
    public struct LocalizationLoadedEvent
    {
    }
}
