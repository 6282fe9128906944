// DungeonScene's helper components, on the objects the scene puts them on: the debug overlay (shown in a debug build
// while a game runs, one line a label the game reports, and a debug tool's button) and the raycast debugger beside it,
// the pause page's hold on the board's input and tooltips and its dimming of the run's bar, the UI particles' container,
// the settings page's way out of the campaign (shown while a campaign is open, so not on the root menu's page), and the
// credits pages' links.
using UI;
using UI.SettingsPage;
using UnityEngine;
using static Example.SceneBuilder;

namespace Example
{
    static class SceneHelpers
    {
        public static void Build(GameObject canvas)
        {
            var overlay = canvas.transform.Find("DebugOverlay").gameObject;
            overlay.AddComponent<EnabledOnGameStart>();
            var tools = overlay.AddComponent<Utils.DebugTools>();
            Button("AddActionPoints", overlay.transform, "ui_debug_add_action_points").onClick.AddListener(() => tools.AddActionPoints(1));
            overlay.SetActive(Debug.isDebugBuild);
            Node("RaycastDebugger", canvas.transform, typeof(RaycastDebugger)).SetActive(Debug.isDebugBuild);

            // The pause page holds the run still: while it is open the board takes no input and shows no tooltip. It
            // leaves when the run's summary comes over it, so the summary's tooltips show.
            var pause = canvas.transform.Find("InGameMenu/Pause").gameObject;
            Set(pause.AddComponent<Utils.ToggleInteractionIfEnabled>(), "_alsoTooltips", true);
            Set(Get<Page>(pause), "_exitOnNewPagePush", true);
            // The run's bar dims while the pause page is open.
            var dim = pause.AddComponent<UIColorChanger>();
            Set(dim, "_rootObject", canvas.transform.Find("InGameMenu/Run").gameObject);
            Set(dim, "_brightShift", -30);
            Set(dim, "_triggerOnEnable", true);
            // The UI particles (a quest step's success sparkles) are moved under one container over the canvas.
            Node("UiParticles", canvas.transform, typeof(UiParticleContainer));

            foreach (var settings in canvas.GetComponentsInChildren<SettingsPageNavigation>(true))
            {
                var leave = Button("LeaveCampaign", settings.transform.Find("Navigation"), "ui_leave_campaign");
                leave.onClick.AddListener(leave.gameObject.AddComponent<CommandLeaveCampaign>().LeaveCampaign);
                Set(settings.gameObject.AddComponent<ShownWhileCampaignOpen>(), "_targets", new System.Collections.Generic.List<GameObject> { leave.gameObject });
            }

            foreach (Transform credits in canvas.GetComponentsInChildren<Transform>(true))
            {
                if (credits.name != "Credits" || credits.GetComponent<Page>() == null) continue;
                var links = credits.gameObject.AddComponent<LinkOpener>();
                Button("Facebook", credits, "ui_credits_facebook").onClick.AddListener(links.OpenFacebook);
                Button("Youtube", credits, "ui_credits_youtube").onClick.AddListener(links.OpenYoutube);
            }
        }
    }
}
