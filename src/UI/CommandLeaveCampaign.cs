using Campaigns;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Returns the player to the root menu behind a screen fade.
    /// </summary>
    public class CommandLeaveCampaign : MonoBehaviour
    {
        public void LeaveCampaign()
        {
            // The menu switch runs inside the fade, with 0.2 before and 0.2 after.
            ScreenFade.Play(() =>
            {
                CampaignSession.ShowRootMenu();
                Managers.GlobalManager.BackgroundManager.SetBlackBackground();
                return true;
            }, true, ScreenFade.DefaultFadeInSeconds, ScreenFade.DefaultFadeOutSeconds);
        }
    }
}
