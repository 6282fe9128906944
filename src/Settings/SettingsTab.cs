namespace Settings
{
    /// <summary>
    /// Tabs of the settings panel, in the order the buttons group is built. Only GAME is enabled
    /// while the engine-gated categories are built.
    /// </summary>
    public enum SettingsTab
    {
        /// <summary>
        /// Order here is the order the tab buttons appear in.
        /// </summary>
        GAME,
        AUDIO,
        VIDEO,
        ACCOUNT
    }
}
