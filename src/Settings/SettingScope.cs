namespace Settings
{
    /// <summary>
    /// Whether a setting describes the device or the player's profile in the Account slot.
    /// </summary>
    public enum SettingScope
    {
        /// <summary>
        /// DEVICE settings stay with the machine; ACCOUNT settings travel with the player's
        /// profile.
        /// </summary>
        DEVICE,
        ACCOUNT
    }
}
