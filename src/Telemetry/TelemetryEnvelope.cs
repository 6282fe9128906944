/*
 * Plain fields copied into each telemetry record: build and device identity as strings, a send
 * time in Unix seconds, and guild figures as integers.
 */
namespace Telemetry
{
    /// <summary>Context shared by every telemetry record a device sends.</summary>
    internal struct TelemetryEnvelope
    {
        public string GameVersion;
        public string BuildType;
        public string Platform;
        public string Locale;
        public string InstallId;
        public string CampaignId;
        /// <summary>
        /// Seconds since the Unix epoch, held in a long, which is wider than the 32-bit range an
        /// int would give.
        /// </summary>
        public long SentAtUnixSeconds;
        public int GuildPrestigeLevel;
        public int GuildPx;
        public int GuildVaultGold;
        public int GuildPxBalance;
    }
}
