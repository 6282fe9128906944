namespace Events
{
    /// <summary>
    /// Raised when the selected language changes.
    /// </summary>
    public struct LanguageChangedEvent
    {
    }
}
