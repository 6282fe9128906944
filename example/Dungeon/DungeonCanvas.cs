// DungeonScene's canvas: the background, the root menu tree (its entries page with Continue, New campaign and
// Load campaign, and the campaign list page of slot rows), the main menu tree (the guild hub's first page with
// its guild card), their settings pages (Dungeon/SettingsPage.cs), the in-game menu tree, the debug overlay,
// and the shared dialogs, whose controllers sit on "Dialogs" and whose roots are the modal screens they show
// and hide.
using System.Linq;
using Managers;
using TMPro;
using UI;
using UI.Dialogs;
using UI.GuildLibrary;
using UI.Localizzation;
using UI.RootMenu;
using UI.Tutorial;
using UnityEngine;
using UnityEngine.UI;
using UnityStandIn;
using static Example.SceneBuilder;

namespace Example
{
    /// <summary>
    /// Builds the canvas and its trees, then hands them to their controllers. Each object comes
    /// from SceneBuilder's Node, Text and Button helpers. Each controller field is filled by name
    /// through Set. The class keeps no state between calls.
    /// </summary>
    static class DungeonCanvas
    {
        /// <summary>
        /// The steps run in this order: background, settings pieces, root menu, main menu,
        /// MenuManager's three trees, debug overlay, then the dialogs. Under one canvas, later
        /// siblings draw over earlier ones. So the dialogs, made last, draw over the menus, and the
        /// background, made first, sits beneath everything.
        /// </summary>
        public static GameObject Build(MenuManager menus)
        {
            var canvas = Root("Canvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));
            BuildBackground(canvas.transform);
            SettingsPage.BuildCanvas(canvas);

            // Other code finds these nodes by path, such as "RootMenu/Entries" for the entry
            // buttons' audio. Renaming the tree or its first page breaks those lookups.
            var root = Menu("RootMenu", canvas.transform, "Entries", out var entries);
            // The entries step aside while a page is pushed over them, and come back when it is popped.
            Set(Get<Page>(entries), "_exitOnNewPagePush", true);
            // The controller sits on the same node as the root MenuController, so both are reached
            // from that one object.
            var rootMenu = root.gameObject.AddComponent<RootMenuController>();
            Set(rootMenu, "_menuController", root);
            // The buttons, which the menu hides inside their page while the welcome quest stands before them.
            var buttons = Node("Buttons", entries.transform).transform;
            Set(rootMenu, "_entries", buttons.gameObject);
            // Continue's summary text is a child of the button. It moves and hides with the
            // button.
            var continueButton = Button("Continue", buttons, "ui_continue");
            Set(rootMenu, "_continueButton", continueButton);
            Set(rootMenu, "_continueSummary", Text("Summary", continueButton.transform));
            Set(rootMenu, "_newCampaignButton", Button("NewCampaign", buttons, "ui_new_campaign"));
            Set(rootMenu, "_loadCampaignButton", Button("LoadCampaign", buttons, "ui_load_campaign"));
            // BuildCampaignList takes both the MenuController, for its page and PopPage, and the
            // RootMenuController. This is why the controller must exist before this call.
            Set(rootMenu, "_campaignList", BuildCampaignList(root, rootMenu));
            // The settings entry goes into the same Buttons node after the three campaign buttons.
            // That puts it after them in sibling order.
            SettingsPage.BuildRootEntries(root, rootMenu, buttons);

            // DungeonInterface looks up the hub's dungeon entries, LeaveCampaign and Hero under
            // "MainMenu/Hub". HubTabs also adds its pages and tab through the canvas and this
            // Page.
            var main = Menu("MainMenu", canvas.transform, "Hub", out var hub);
            BuildGuildInfo(hub.transform);
            HubTabs.Build(canvas.transform, main, Get<Page>(hub));
            SettingsPage.BuildHubEntry(main, hub.transform);

            Set(menus, "_rootMenuController", root);
            Set(menus, "_mainMenuController", main);
            // The in-game tree's first page, "Run", isn't kept here. DungeonAudio reaches its
            // Pause button by the path "InGameMenu/Run/Pause".
            Set(menus, "_inGameMenuController", Menu("InGameMenu", canvas.transform, "Run", out _));

            var overlay = Node("DebugOverlay", canvas.transform, typeof(DebugOverlayController));
            // Enumerable.Range(1, 6) gives 1 through 6. So the array holds six texts, Line1 at
            // index 0 up to Line6 at index 5, in that order.
            Set(Get<DebugOverlayController>(overlay), "_debugTextArray", Enumerable.Range(1, 6).Select(i => Text("Line" + i, overlay.transform)).ToArray());

            // All eight dialog controllers share the "Dialogs" node. Each Build call below takes
            // one of them and gives it its own root under the canvas. Each root is a sibling of
            // the menus, created after them.
            var dialogs = Node("Dialogs", canvas.transform,
                typeof(ConfirmationDialogController), typeof(TelemetryConsentDialogController), typeof(TextInputDialogController),
                typeof(QuantityDialogController), typeof(UpdateAvailableDialogController), typeof(TestSnapshotListDialogController),
                typeof(LibraryCardDiscoveredDialogController), typeof(TutorialDialogController));
            BuildConfirmation(Get<ConfirmationDialogController>(dialogs), canvas.transform);
            BuildTelemetryConsent(Get<TelemetryConsentDialogController>(dialogs), canvas.transform);
            BuildTextInput(Get<TextInputDialogController>(dialogs), canvas.transform);
            BuildQuantity(Get<QuantityDialogController>(dialogs), canvas.transform);
            BuildUpdateAvailable(Get<UpdateAvailableDialogController>(dialogs), canvas.transform);
            BuildTestSnapshotList(Get<TestSnapshotListDialogController>(dialogs), canvas.transform);
            BuildLibraryCardDiscovered(Get<LibraryCardDiscoveredDialogController>(dialogs), canvas.transform);
            BuildTutorialDialog(Get<TutorialDialogController>(dialogs), canvas.transform);
            return canvas;
        }

        // A menu tree, shown and hidden by MenuManager, with its first page; both start hidden.
        static MenuController Menu(string name, Transform parent, string pageName, out GameObject page)
        {
            var menu = Node(name, parent, typeof(MenuController));
            page = Page(pageName, menu.transform);
            // The tree's first page must be set before the tree is hidden. It is the Page
            // component of the node just made under it.
            Set(Get<MenuController>(menu), "_initialPage", Get<Page>(page));
            menu.SetActive(false);
            return Get<MenuController>(menu);
        }

        static GameObject Page(string name, Transform menu)
        {
            // Every page, first pages and pushed ones alike, is made inactive here.
            var page = Node(name, menu, typeof(Page));
            page.SetActive(false);
            return page;
        }

        static void BuildBackground(Transform canvas)
        {
            var background = Node("Background", canvas, typeof(BackgroundManager));
            var manager = Get<BackgroundManager>(background);
            // Both images sit on the same node as BackgroundManager, in the order A then B, with
            // the black sprite loaded alongside.
            Set(manager, "_imageA", Get<Image>(Node("ImageA", background.transform, typeof(Image))));
            Set(manager, "_imageB", Get<Image>(Node("ImageB", background.transform, typeof(Image))));
            Set(manager, "_blackSprite", Assets.Load<Sprite>("Assets/UI/Black.png"));
        }

        // The campaign list page over the root menu's entries: its title, one row per slot (built from the row
        // prefab) and Back, whose click the inspector points at the menu's PopPage.
        static CampaignListController BuildCampaignList(MenuController root, RootMenuController rootMenu)
        {
            // The list page is a child of the root MenuController, a sibling of Entries. It stays
            // hidden until something pushes it.
            var page = Page("CampaignList", root.transform);
            var list = page.AddComponent<CampaignListController>();
            Set(list, "_menuController", root);
            Set(list, "_page", Get<Page>(page));
            Set(list, "_titleText", Text("Title", page.transform));
            // Rows is the parent the controller puts each copy of the row prefab under. The prefab
            // itself is loaded as an asset, not built here.
            Set(list, "_rowParent", Node("Rows", page.transform).transform);
            Set(list, "_rowPrefab", Assets.Load<CampaignSlotRow>("Assets/UI/RootMenu/CampaignSlotRow.json"));
            Set(list, "_rootMenu", rootMenu);
            Button("Back", page.transform, "ui_back").onClick.AddListener(root.PopPage);
            return list;
        }

        // The guild card on the hub's first page: the registration prompt until the guild's opening quest is done,
        // then the guild's name, act, prestige and funds.
        static void BuildGuildInfo(Transform hub)
        {
            var card = Node("GuildInfo", hub, typeof(HubGuildInfo));
            var info = Get<HubGuildInfo>(card);
            // The two roots are siblings under the card. Unregistered holds only a translated
            // label, while Registered carries the name and the three labelled values.
            var unregistered = Node("Unregistered", card.transform);
            Localized(Text("Label", unregistered.transform), "ui_hub_guild_unregistered");
            var registered = Node("Registered", card.transform);
            Set(info, "_unregisteredRoot", unregistered);
            Set(info, "_registeredRoot", registered);
            Set(info, "_guildNameText", Text("GuildName", registered.transform));
            Set(info, "_actValueText", Labelled("Act", registered.transform, "ui_hub_guild_act"));
            Set(info, "_prestigeValueText", Labelled("Prestige", registered.transform, "ui_hub_guild_prestige"));
            Set(info, "_fundsValueText", Labelled("Funds", registered.transform, "ui_hub_guild_funds"));
        }

        // A value with its translated label beside it.
        public static TMP_Text Labelled(string name, Transform parent, string key)
        {
            // Only the value text is returned, since the label is translated once here and never
            // touched again. For example, Labelled("Funds", registered, "ui_hub_guild_funds")
            // makes Funds/Label and Funds/Value and returns Funds/Value's text.
            var row = Node(name, parent);
            Localized(Text("Label", row.transform), key);
            return Text("Value", row.transform);
        }

        static void BuildConfirmation(ConfirmationDialogController dialog, Transform canvas)
        {
            // The root has a full-size Image, and the Panel inside it is what _panelRect points
            // at. The cast to RectTransform throws InvalidCastException if the node has a plain
            // Transform.
            var root = Node("ConfirmationDialog", canvas, typeof(Image));
            var panel = Node("Panel", root.transform, typeof(Image));
            Set(dialog, "_dialogRoot", root);
            Set(dialog, "_panelRect", (RectTransform)panel.transform);
            Set(dialog, "_titleText", Text("Title", panel.transform));
            Set(dialog, "_dialogText", Text("Text", panel.transform));
            Set(dialog, "_countdownText", Text("Countdown", panel.transform));
            // The field prefix is completed by DialogButton. "_confirm" fills _confirmButton and
            // _confirmLabel.
            DialogButton(dialog, "_confirm", "Confirm", panel.transform);
            DialogButton(dialog, "_cancel", "Cancel", panel.transform);
        }

        static void BuildTelemetryConsent(TelemetryConsentDialogController dialog, Transform canvas)
        {
            // This dialog has no Panel node. Its texts and buttons sit straight on the root, and
            // no _panelRect is set.
            var root = Node("TelemetryConsentDialog", canvas, typeof(Image));
            Set(dialog, "_dialogRoot", root);
            Set(dialog, "_titleText", Text("Title", root.transform));
            Set(dialog, "_bodyText", Text("Body", root.transform));
            Set(dialog, "_statusText", Text("Status", root.transform));
            DialogButton(dialog, "_agree", "Agree", root.transform);
            DialogButton(dialog, "_decline", "Decline", root.transform);
        }

        static void BuildTextInput(TextInputDialogController dialog, Transform canvas)
        {
            var root = Node("TextInputDialog", canvas, typeof(Image));
            var panel = Node("Panel", root.transform, typeof(Image));
            Set(dialog, "_dialogRoot", root);
            Set(dialog, "_panelRect", (RectTransform)panel.transform);
            Set(dialog, "_titleText", Text("Title", panel.transform));
            var field = Node("Field", panel.transform, typeof(Image), typeof(TMP_InputField));
            Set(dialog, "_inputField", Get<TMP_InputField>(field));
            Set(dialog, "_placeholderText", Text("Placeholder", field.transform));
            DialogButton(dialog, "_confirm", "Confirm", panel.transform);
            DialogButton(dialog, "_cancel", "Cancel", panel.transform);
        }

        static void BuildQuantity(QuantityDialogController dialog, Transform canvas)
        {
            var root = Node("QuantityDialog", canvas, typeof(Image));
            var panel = Node("Panel", root.transform, typeof(Image));
            Set(dialog, "_dialogRoot", root);
            Set(dialog, "_panelRect", (RectTransform)panel.transform);
            Set(dialog, "_iconImage", Get<Image>(Node("Icon", panel.transform, typeof(Image))));
            Set(dialog, "_nameText", Text("Name", panel.transform));
            Set(dialog, "_quantityText", Text("Quantity", panel.transform));
            Set(dialog, "_totalLabel", Text("TotalLabel", panel.transform));
            Set(dialog, "_totalText", Text("Total", panel.transform));
            Set(dialog, "_totalCurrencyIcon", Get<Image>(Node("Currency", panel.transform, typeof(Image))));
            Set(dialog, "_slider", Get<Slider>(Node("Slider", panel.transform, typeof(Slider))));
            Set(dialog, "_minQuantityText", Text("Min", panel.transform));
            Set(dialog, "_maxQuantityText", Text("Max", panel.transform));
            // Minus, Plus and Close go through Button rather than DialogButton. Only their button
            // fields are set, with no label field.
            Set(dialog, "_minusButton", Button("Minus", panel.transform, null));
            Set(dialog, "_plusButton", Button("Plus", panel.transform, null));
            DialogButton(dialog, "_confirm", "Confirm", panel.transform);
            Set(dialog, "_closeButton", Button("Close", panel.transform, null));
        }

        static void BuildUpdateAvailable(UpdateAvailableDialogController dialog, Transform canvas)
        {
            // Like the telemetry dialog, everything sits on the root with no panel. The two
            // version texts are separate fields the controller fills.
            var root = Node("UpdateAvailableDialog", canvas, typeof(Image));
            Set(dialog, "_dialogRoot", root);
            Set(dialog, "_titleText", Text("Title", root.transform));
            Set(dialog, "_bodyText", Text("Body", root.transform));
            Set(dialog, "_latestVersionText", Text("LatestVersion", root.transform));
            Set(dialog, "_currentVersionText", Text("CurrentVersion", root.transform));
            DialogButton(dialog, "_download", "Download", root.transform);
            DialogButton(dialog, "_later", "Later", root.transform);
        }

        // The test snapshot list, whose row is a template inside the dialog that the controller hides and copies.
        static void BuildTestSnapshotList(TestSnapshotListDialogController dialog, Transform canvas)
        {
            var root = Node("TestSnapshotListDialog", canvas, typeof(Image));
            var panel = Node("Panel", root.transform, typeof(Image));
            Set(dialog, "_dialogRoot", root);
            Set(dialog, "_panelRect", (RectTransform)panel.transform);
            Set(dialog, "_titleText", Text("Title", panel.transform));
            var rows = Node("Rows", panel.transform);
            Set(dialog, "_rowContainer", (RectTransform)rows.transform);
            // The template row carries its own Image, Button and row view. The component itself
            // becomes _rowPrefab, unlike the campaign list, whose row prefab is a loaded asset.
            var row = Node("Row", rows.transform, typeof(Image), typeof(Button), typeof(TestSnapshotRowView));
            Set(Get<TestSnapshotRowView>(row), "_nameText", Text("Name", row.transform));
            Set(Get<TestSnapshotRowView>(row), "_capturedAtText", Text("CapturedAt", row.transform));
            Set(Get<TestSnapshotRowView>(row), "_deleteButton", Button("Delete", row.transform, null));
            Set(dialog, "_rowPrefab", Get<TestSnapshotRowView>(row));
            Set(dialog, "_closeButton", Button("Close", panel.transform, null));
        }

        static void BuildLibraryCardDiscovered(LibraryCardDiscoveredDialogController dialog, Transform canvas)
        {
            var root = Node("LibraryCardDiscoveredDialog", canvas, typeof(Image));
            Set(dialog, "_dialogRoot", root);
            Set(dialog, "_headerText", Text("Header", root.transform));
            Set(dialog, "_titleText", Text("Title", root.transform));
            var card = Node("Card", root.transform, typeof(LibraryCardDisplay));
            // The display's card area is the card node's own RectTransform, not a child of it.
            Set(Get<LibraryCardDisplay>(card), "_cardArea", (RectTransform)card.transform);
            Set(dialog, "_card", Get<LibraryCardDisplay>(card));
            Set(dialog, "_rosterText", Text("Roster", root.transform));
            Set(dialog, "_progressText", Text("Progress", root.transform));
            DialogButton(dialog, "_continue", "Continue", root.transform);
        }

        static void BuildTutorialDialog(TutorialDialogController dialog, Transform canvas)
        {
            // This root has a CanvasGroup instead of an Image. It is the only dialog here whose
            // root gets no Image.
            var root = Node("TutorialDialog", canvas, typeof(CanvasGroup));
            Set(dialog, "_dialogRoot", root);
            Set(dialog, "_skipStepButton", Button("SkipStep", root.transform, "ui_tutorial_skip_step"));
            Set(dialog, "_skipAllButton", Button("SkipAll", root.transform, "ui_tutorial_skip_all"));
        }

        // A dialog's button and its label, set on the dialog's `field`Button and `field`Label.
        static void DialogButton(object dialog, string field, string name, Transform parent)
        {
            // The null key is passed through unchanged, and the label is found afterwards by the
            // child name "Label". If Button makes no such child, Find returns null and
            // GetComponent throws NullReferenceException.
            var button = Button(name, parent, null);
            // The two field names are built by appending the suffix. For "_cancel" they are
            // "_cancelButton" and "_cancelLabel".
            Set(dialog, field + "Button", button);
            Set(dialog, field + "Label", button.transform.Find("Label").GetComponent<TMP_Text>());
        }
    }
}
