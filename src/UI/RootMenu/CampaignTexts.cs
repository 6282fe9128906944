using System;
using System.Globalization;
using UnityEngine.Localization;

namespace UI.RootMenu
{
    /// <summary>
    /// Display strings of the campaign index UI. Beyond the strings themselves this owns the localized guild name fallback
    /// and the date formatting following the current locale.
    /// </summary>
    public static class CampaignTexts
    {
        /// <summary>Localization key of a campaign's "unnamed guild" fallback.</summary>
        public const string UnnamedGuildKey = "ui_campaign_unnamed_guild";

        /// <summary>Localization key of the prestige level label.</summary>
        public const string PrestigeKey = "ui_campaign_prestige";

        /// <summary>Localization key of the act label.</summary>
        public const string ActKey = "ui_campaign_act";

        /// <summary>Localization key of the last-session label.</summary>
        public const string LastSessionKey = "ui_campaign_last_session";

        /// <summary>Localization key of the slot number label.</summary>
        public const string SlotKey = "ui_campaign_slot";

        /// <summary>Localization key of an empty slot's label.</summary>
        public const string EmptySlotKey = "ui_campaign_empty_slot";

        private static string Localize(string key)
        {
            // With no manager or localization service, the raw key is shown instead of a
            // translated string.
            return Managers.GlobalManager.Instance != null && Managers.GlobalManager.LocalizationManager != null
                ? Managers.GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(key)
                : key;
        }

        /// <summary>The guild name of an entry, the localized fallback when it is a placeholder or blank.</summary>
        public static string GuildLabel(Campaigns.CampaignIndexEntry entry) => GuildLabel(entry != null ? entry.GuildName : null);

        /// <summary>The guild name of a value, the localized fallback when it is a placeholder or blank.</summary>
        public static string GuildLabel(string guildName)
        {
            // Placeholder and blank names take the localized fallback; real names are trimmed of
            // surrounding whitespace.
            return Campaigns.CampaignSummary.IsUnnamed(guildName) ? Localize(UnnamedGuildKey) : guildName.Trim();
        }

        /// <summary>The prestige level label value of an entry.</summary>
        public static string Prestige(Campaigns.CampaignIndexEntry entry) => Localize(PrestigeKey) + " " + (entry != null ? entry.PrestigeLevel : 0);

        /// <summary>The act label value of an entry.</summary>
        public static string Act(Campaigns.CampaignIndexEntry entry) => Localize(ActKey) + " " + Math.Max(1, entry != null ? entry.Act : 1);

        /// <summary>A slot's number label value.</summary>
        public static string Slot(int slot) => Localize(SlotKey) + " " + slot;

        /// <summary>An empty slot's label value.</summary>
        public static string EmptySlot() => Localize(EmptySlotKey);

        /// <summary>The play time of an entry, as hours and minutes (locale-free).</summary>
        public static string PlayTime(Campaigns.CampaignIndexEntry entry)
        {
            // Negative play time is clamped to zero. TotalHours is not capped at 24, so 90061 s
            // reads "25h 01min".
            TimeSpan time = TimeSpan.FromSeconds(Math.Max(0d, entry != null ? entry.PlayTimeSeconds : 0d));
            // "min" and "h" are fixed text, not localized, and the minutes always have two digits.
            return $"{(int)time.TotalHours}h {time.Minutes:00}min";
        }

        /// <summary>The last-session label value of an entry: the date and time in the locale's current culture, or the bare label when the timestamp was never read.</summary>
        public static string LastSession(Campaigns.CampaignIndexEntry entry)
        {
            DateTime lastSession = entry != null ? entry.LastSession : DateTime.MinValue;
            // MinValue marks a timestamp that was never set; it is also what a null entry gets.
            if (lastSession == DateTime.MinValue)
            {
                return Localize(LastSessionKey);
            }

            CultureInfo culture = CurrentCulture();
            // The stored time is converted to the machine's local zone before formatting. A Kind
            // of Unspecified is treated as UTC here.
            DateTime local = lastSession.ToLocalTime();
            // "d" and "t" are the culture's short date and short time patterns, so order and
            // separators follow the selected locale.
            return Localize(LastSessionKey) + " " + local.ToString("d", culture) + " " + local.ToString("t", culture);
        }

        private static CultureInfo CurrentCulture()
        {
            try
            {
                Locale locale = UnityEngine.Localization.Settings.LocalizationSettings.SelectedLocale;
                if (locale != null)
                {
                    // A locale with no matching .NET culture falls back to the thread's culture.
                    return locale.Identifier.CultureInfo ?? CultureInfo.CurrentCulture;
                }
            }
            catch (Exception)
            {
                // No localization in the host: fall through to the current culture.
            }

            return CultureInfo.CurrentCulture;
        }
    }
}
