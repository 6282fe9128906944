// DungeonScene's canvas: the root menu tree (its entries page with Continue and New campaign), the main and
// in-game menu trees the campaign switches to, and the shared dialogs (confirmation, telemetry consent), whose
// controllers sit on "Dialogs" and whose roots are the modal screens they show and hide.
using Managers;
using TMPro;
using UI.Dialogs;
using UI.Localizzation;
using UI.RootMenu;
using UnityEngine;
using UnityEngine.UI;
using static Example.SceneBuilder;

namespace Example
{
    static class DungeonCanvas
    {
        public static GameObject Build(MenuManager menus)
        {
            var canvas = Root("Canvas", typeof(RectTransform), typeof(Canvas), typeof(CanvasScaler), typeof(GraphicRaycaster));

            var root = Menu("RootMenu", canvas.transform, "Entries", out var entries);
            root.gameObject.AddComponent<RootMenuController>();
            var rootMenu = Get<RootMenuController>(root.gameObject);
            Set(rootMenu, "_menuController", root);
            var continueButton = Button("Continue", entries.transform, "ui_continue");
            Set(rootMenu, "_continueButton", continueButton);
            Set(rootMenu, "_continueSummary", Text("Summary", continueButton.transform));
            Set(rootMenu, "_newCampaignButton", Button("NewCampaign", entries.transform, "ui_new_campaign"));

            Set(menus, "_rootMenuController", root);
            Set(menus, "_mainMenuController", Menu("MainMenu", canvas.transform, "Hub", out _));
            Set(menus, "_inGameMenuController", Menu("InGameMenu", canvas.transform, "Run", out _));

            var dialogs = Node("Dialogs", canvas.transform, typeof(ConfirmationDialogController), typeof(TelemetryConsentDialogController));
            BuildConfirmation(Get<ConfirmationDialogController>(dialogs), canvas.transform);
            BuildTelemetryConsent(Get<TelemetryConsentDialogController>(dialogs), canvas.transform);
            return canvas;
        }

        // A menu tree, shown and hidden by MenuManager, with its first page; both start hidden.
        static MenuController Menu(string name, Transform parent, string pageName, out GameObject page)
        {
            var menu = Node(name, parent, typeof(MenuController));
            page = Node(pageName, menu.transform, typeof(Page));
            Set(Get<MenuController>(menu), "_initialPage", Get<Page>(page));
            page.SetActive(false);
            menu.SetActive(false);
            return Get<MenuController>(menu);
        }

        static void BuildConfirmation(ConfirmationDialogController dialog, Transform canvas)
        {
            var root = Node("ConfirmationDialog", canvas, typeof(Image));
            var panel = Node("Panel", root.transform, typeof(Image));
            Set(dialog, "_dialogRoot", root);
            Set(dialog, "_panelRect", (RectTransform)panel.transform);
            Set(dialog, "_dialogText", Text("Text", panel.transform));
            var confirm = Button("Confirm", panel.transform, null);
            Set(dialog, "_confirmButton", confirm);
            Set(dialog, "_confirmLabel", confirm.GetComponentInChildren<TMP_Text>(true));
            var cancel = Button("Cancel", panel.transform, null);
            Set(dialog, "_cancelButton", cancel);
            Set(dialog, "_cancelLabel", cancel.GetComponentInChildren<TMP_Text>(true));
        }

        static void BuildTelemetryConsent(TelemetryConsentDialogController dialog, Transform canvas)
        {
            var root = Node("TelemetryConsentDialog", canvas, typeof(Image));
            Set(dialog, "_dialogRoot", root);
            Set(dialog, "_titleText", Text("Title", root.transform));
            Set(dialog, "_bodyText", Text("Body", root.transform));
            Set(dialog, "_statusText", Text("Status", root.transform));
            var agree = Button("Agree", root.transform, null);
            Set(dialog, "_agreeButton", agree);
            Set(dialog, "_agreeLabel", agree.GetComponentInChildren<TMP_Text>(true));
            var decline = Button("Decline", root.transform, null);
            Set(dialog, "_declineButton", decline);
            Set(dialog, "_declineLabel", decline.GetComponentInChildren<TMP_Text>(true));
        }

        // A button with its label: a localization key the label translates itself, or empty for one its dialog sets.
        static Button Button(string name, Transform parent, string key)
        {
            var button = Node(name, parent, typeof(Image), typeof(Button));
            var label = Text("Label", button.transform);
            if (key != null)
            {
                label.text = key;
                label.gameObject.AddComponent<LocalizedString>();
                Set(Get<LocalizedString>(label.gameObject), "_tmpTextToLocalize", label);
            }
            return Get<Button>(button);
        }

        static TMP_Text Text(string name, Transform parent) => Get<TextMeshProUGUI>(Node(name, parent, typeof(TextMeshProUGUI)));
    }
}
