using Campaigns;
using Managers;
using Sound;
using UI;

namespace UI.RootMenu
{
    /// <summary>
    /// The campaign-entry transition shared by the root menu and the CampaignListController's
    /// rows: a screen fade runs the action that opens the campaign, and the campaign config's
    /// entry cue plays.
    /// </summary>
    public static class CampaignEntryFade
    {
        /// <summary>
        /// False when the fade did not start, such as a repeated click while one is running;
        /// otherwise the fade runs the action and the entry cue plays.
        /// </summary>
        public static bool Play(System.Func<bool> openCampaign)
        {
            // The cue plays only when the fade actually starts, so a repeated click gives no
            // second cue.
            if (!ScreenFade.Play(openCampaign, true, ScreenFade.DefaultFadeInSeconds, ScreenFade.DefaultFadeOutSeconds))
                return false;

            CampaignConfig config = CampaignBootstrap.Instance != null
                ? CampaignBootstrap.Instance.CampaignConfig
                : null;
            if (config != null)
                SoundPlayer.Play(config.EnterCampaignCue);

            return true;
        }
    }
}
