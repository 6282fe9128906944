using UnityEngine;

namespace Campaigns
{
    /// <summary>The main menu's authored link addresses (CAMPAIGNS.md) - one asset, one place a link changes.</summary>
    [CreateAssetMenu(fileName = "MainMenuConfig", menuName = "Create/DcgAssets/Main Menu Config")]
    public class MainMenuConfig : ScriptableObject
    {
        /// <summary>The alpha entries: Discord/Feedback and Guild Roll.</summary>
        [Tooltip("The alpha entries: Discord/Feedback and Guild Roll.")]
        [SerializeField] bool _showAlphaEntries = true;
        public bool ShowAlphaEntries => _showAlphaEntries;

        [SerializeField] string _discordUrl;
        public string DiscordUrl => _discordUrl;

        /// <summary>The public site's Albo delle Gilde.</summary>
        [Tooltip("The public site's Albo delle Gilde.")]
        [SerializeField] string _guildRollUrl;
        public string GuildRollUrl => _guildRollUrl;

        public static bool IsOpenableLink(string address)
        {
            // Only absolute http and https addresses count as openable. An empty value, a relative
            // path or any other scheme returns false.
            return !string.IsNullOrWhiteSpace(address)
                   && System.Uri.TryCreate(address.Trim(), System.UriKind.Absolute, out System.Uri uri)
                   && (uri.Scheme == System.Uri.UriSchemeHttp || uri.Scheme == System.Uri.UriSchemeHttps);
        }
    }
}
