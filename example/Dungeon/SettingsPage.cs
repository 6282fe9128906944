// DungeonCanvas's settings: the root menu's Settings, Credits, Exit, Discord and Guild Roll entries, the hub's
// Settings entry, and the settings page each of those menu trees stacks: its tabs (one per SettingsTab, each
// with one row per setting of SettingsCatalog, drawn as the kind of the setting asks, and its Restore
// defaults), the Video tab's Apply, Reset tutorials, the telemetry consent row, the version label, the FAQ and
// bug report links, Back, and the credits page nested in it.
using System.Linq;
using Settings;
using UI;
using UI.RootMenu;
using UI.SettingsPage;
using UI.Tabs;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;
using UnityEngine.UI;
using UnityStandIn;
using static Example.SceneBuilder;

namespace Example
{
    static class SettingsPage
    {
        const string ChoiceListPath = "Assets/UI/Settings/SettingChoiceList.json";

        // The canvas's scaler, which the UI scale setting resizes, and the project's render pipeline (its Graphics
        // settings), a copy of which the graphics options change. The tab group's manager is HubTabs' TabManager.
        public static void BuildCanvas(GameObject canvas)
        {
            GraphicsSettings.defaultRenderPipeline = Assets.Load<UniversalRenderPipelineAsset>("Assets/Settings/UniversalRenderPipeline.json");
            var scaler = Get<CanvasScaler>(canvas);
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            canvas.AddComponent<CanvasScaleTarget>();
        }

        // The root menu's entries below Load campaign, its settings page and its credits page.
        public static void BuildRootEntries(MenuController root, RootMenuController rootMenu, Transform entries)
        {
            Set(rootMenu, "_settingsButton", Button("Settings", entries, "ui_settings"));
            Set(rootMenu, "_creditsButton", Button("Credits", entries, "ui_credits"));
            var exit = Button("Exit", entries, "ui_exit");
            Set(rootMenu, "_exitButton", exit);
            Set(rootMenu, "_exitCommand", exit.gameObject.AddComponent<CommandGameExitToDesktop>());
            Set(rootMenu, "_discordButton", Button("Discord", entries, "ui_discord"));
            Set(rootMenu, "_guildRollButton", Button("GuildRoll", entries, "ui_guild_roll"));
            Set(rootMenu, "_settingsPage", Build(root.transform, "SettingsTabs"));
            Set(rootMenu, "_creditsPage", Credits(root.transform));
        }

        // The hub's Settings entry, whose click the inspector points at the menu's PushPage.
        public static void BuildHubEntry(MenuController main, Transform hub)
        {
            var page = Build(main.transform, "HubSettingsTabs");
            Button("Settings", hub, "ui_settings").onClick.AddListener(() => main.PushPage(page));
        }

        // The page with its own tab group, one per menu tree.
        static Page Build(Transform menu, string tabGroup)
        {
            var page = Node("Settings", menu, typeof(Page), typeof(SettingsPageNavigation));
            page.SetActive(false);
            Localized(Text("Title", page.transform), "ui_settings");
            var tabs = Node("Tabs", page.transform);
            var group = Assets.Load<TabGroupDefinition>($"Assets/UI/Settings/{tabGroup}.json");
            foreach (var tab in new[] { SettingsTab.GAME, SettingsTab.AUDIO, SettingsTab.VIDEO, SettingsTab.ACCOUNT })
            {
                BuildTab(tab, page.transform, tabs.transform, group);
            }

            var navigation = Get<SettingsPageNavigation>(page);
            var buttons = Node("Navigation", page.transform);
            Button("Credits", buttons.transform, "ui_credits").onClick.AddListener(navigation.OpenCredits);
            Button("Back", buttons.transform, "ui_back").onClick.AddListener(navigation.Back);
            Set(navigation, "_creditsPage", Credits(page.transform));
            return Get<Page>(page);
        }

        // A tab's button in the tab group and its content: the tab's rows, then its own buttons.
        static void BuildTab(SettingsTab tab, Transform page, Transform tabs, TabGroupDefinition group)
        {
            var name = tab.ToString().Substring(0, 1) + tab.ToString().Substring(1).ToLowerInvariant();
            var content = Node(name, page);
            var button = Button(name, tabs, "ui_settings_tab_" + name.ToLowerInvariant());
            var element = button.gameObject.AddComponent<TabElement>();
            Set(element, "_tabGroup", group);
            Set(element, "_button", button);
            Set(element, "_image", Get<Image>(button.gameObject));
            Set(element, "_tabContent", content);
            Set(element, "_selectOnStart", tab == SettingsTab.GAME);
            button.onClick.AddListener(element.Select);

            foreach (var definition in SettingsCatalog.All.Where(d => d.Tab == tab))
            {
                Row(definition, content.transform);
            }
            if (tab == SettingsTab.GAME)
            {
                Button("ResetTutorials", content.transform, "ui_settings_reset_tutorials").gameObject.AddComponent<SettingsResetTutorialsButton>();
            }
            if (tab == SettingsTab.VIDEO)
            {
                Set(Button("Apply", content.transform, "ui_settings_apply").gameObject.AddComponent<SettingsApplyButton>(), "_tab", tab);
            }
            if (tab == SettingsTab.ACCOUNT)
            {
                BuildAccountExtras(content.transform);
            }
            Set(Button("RestoreDefaults", content.transform, "ui_settings_restore_defaults").gameObject.AddComponent<SettingsRestoreDefaultsButton>(), "_tab", tab);
        }

        // One setting's row on its plate, named by its key, with its translated name and the control of its kind.
        static void Row(SettingDefinition definition, Transform content)
        {
            var kind = definition.Kind == SettingKind.BOOL ? typeof(SettingToggleRow) : definition.Kind == SettingKind.FLOAT ? typeof(SettingSliderRow) : typeof(SettingChoiceRow);
            var row = Node(definition.Key, content, typeof(Image), typeof(SettingRowBackground), typeof(CanvasGroup), kind);
            Localized(Text("Label", row.transform), "ui_settings_" + definition.Key.Replace('.', '_'));
            var view = (SettingRow)row.GetComponent(kind);
            Set(view, "_key", definition.Key);
            Set(view, "_canvasGroup", Get<CanvasGroup>(row));
            if (definition.Key == "video.fps_limit")
            {
                Set(view, "_disabledWhileOnKey", "video.vsync");
            }
            switch (view)
            {
                case SettingToggleRow toggle:
                    Set(toggle, "_toggle", Get<Toggle>(Node("Toggle", row.transform, typeof(Image), typeof(Toggle))));
                    break;
                case SettingSliderRow slider:
                    Set(slider, "_slider", Get<Slider>(Node("Slider", row.transform, typeof(Image), typeof(Slider))));
                    Set(slider, "_valueText", Text("Value", row.transform));
                    Set(slider, "_moveCue", DungeonAudio.Cue("SliderTick", "Ui"));
                    break;
                case SettingChoiceRow choice:
                    Set(choice, "_previousButton", Button("Previous", row.transform, null));
                    Set(choice, "_valueText", Text("Value", row.transform));
                    Set(choice, "_nextButton", Button("Next", row.transform, null));
                    Set(choice, "_listPrefab", Assets.Load<SettingChoiceListView>(ChoiceListPath));
                    break;
            }
        }

        // The account tab's telemetry consent, version and links.
        static void BuildAccountExtras(Transform content)
        {
            var consent = Node("TelemetryConsent", content, typeof(TelemetryConsentRow));
            var shown = Node("Content", consent.transform);
            Localized(Text("Label", shown.transform), "ui_settings_telemetry_consent");
            Set(Get<TelemetryConsentRow>(consent), "_content", shown);
            Set(Get<TelemetryConsentRow>(consent), "_toggle", Get<Toggle>(Node("Toggle", shown.transform, typeof(Image), typeof(Toggle))));

            var version = Node("Version", content, typeof(GameVersionLabel));
            Set(Get<GameVersionLabel>(version), "_text", Text("Text", version.transform));

            Set(Button("Faq", content, "ui_settings_faq").gameObject.AddComponent<SettingsLinkButton>(), "_target", SettingsLinkButton.LinkTarget.FAQ);
            Set(Button("BugReport", content, "ui_settings_bug_report").gameObject.AddComponent<SettingsLinkButton>(), "_target", SettingsLinkButton.LinkTarget.BUG_REPORT);
        }

        // A credits page under the menu tree or nested in the settings page; its Back pops it.
        static Page Credits(Transform parent)
        {
            var page = Node("Credits", parent, typeof(Page));
            page.SetActive(false);
            Localized(Text("Title", page.transform), "ui_credits");
            Localized(Text("Text", page.transform), "ui_credits_text");
            var back = Button("Back", page.transform, "ui_back");
            back.onClick.AddListener(() => back.GetComponentInParent<MenuController>(true).PopPage());
            return Get<Page>(page);
        }
    }
}
