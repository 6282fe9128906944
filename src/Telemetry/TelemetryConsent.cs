namespace Telemetry
{
    /// <summary>Persisted on the device, outside the account: it holds no campaign data.</summary>
    public enum TelemetryConsent
    {
        /// <summary>
        /// Unknown at zero, so a device with no stored choice is neither granted nor denied.
        /// </summary>
        Unknown,
        Granted,
        Denied
    }

    /// <summary>
    /// Region deciding the dialog a new device sees: notice-and-let-out in the United States, explicit
    /// opt-in in the European Union and in Brazil. A country-level choice, not a GDPR/CCPA/LGPD law
    /// flag, because the dialog a campaign runs under follows the market it ships in.
    /// </summary>
    public enum TelemetryConsentMode
    {
        /// <summary>
        /// Notice lets tracking run until the player turns it off; OptIn waits for an explicit yes.
        /// </summary>
        Notice,
        OptIn
    }
}
