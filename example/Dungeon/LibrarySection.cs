// The hub's guild library: its tab and page (GuildLibraryController with the hero selector, the Guild last), the
// library's own tabs, Research (the shelf list and the selected shelf: random research on it, and one of its cards'
// study screen for targeted research, both asked through the confirmation dialog) and Upgrade (the hero's owned cards below their last
// level, and the selected one at its level and the next, with the differences, cost, requirements and the button),
// the card zoom shown over a hovered card, and the shortcuts between the library and the hero's deck. Also the
// listener that opens shelves on a guild level or a quest, the card prefab of the card-discovered dialog and the
// cost widgets of the confirmation dialog.
using Cards.Shelves;
using UI.Dialogs;
using UI.Guild;
using UI.GuildLibrary;
using UI.Hero;
using UI.Tabs;
using UnityEngine;
using UnityEngine.UI;
using static Example.SceneBuilder;
using Assets = UnityStandIn.Assets;

namespace Example
{
    static class LibrarySection
    {
        const string Prefabs = "Assets/UI/GuildLibrary/";
        const string TabGroupPath = "Assets/UI/Tabs/LibraryTabs.json";

        static CardUI CardPrefab => Assets.Load<CardUI>("Assets/UI/Hero/CardUI.json");
        static CostWidgetController CostWidget => Assets.Load<CostWidgetController>("Assets/UI/Guild/CostWidget.json");

        public static void Build(GameObject game, GameObject canvas)
        {
            // First, so it hears of the account's load before the guild brings its level up to date.
            Node("LibraryShelfUnlockListener", game.transform, typeof(LibraryShelfUnlockListener)).transform.SetAsFirstSibling();
            var confirmation = canvas.GetComponentInChildren<ConfirmationDialogController>(true);
            Set(confirmation, "_costArea", (RectTransform)Node("Cost", canvas.transform.Find("ConfirmationDialog/Panel")).transform);
            Set(confirmation, "_costWidgetPrefab", CostWidget);
            Set(canvas.transform.Find("LibraryCardDiscoveredDialog/Card").GetComponent<LibraryCardDisplay>(), "_cardPrefab", CardPrefab);

            var page = HubTabs.Add(canvas.transform, "Library", "ui_hub_tab_library");
            var library = page.AddComponent<GuildLibraryController>();
            Set(library, "_heroSelector", HeroSelector(page.transform));
            var tabs = Node("Tabs", page.transform);
            var zoom = Zoom(page.transform);

            var research = Node("Research", page.transform, typeof(LibraryResearchViewController));
            var view = Get<LibraryResearchViewController>(research);
            Set(view, "_library", library);
            Set(view, "_shelfList", ShelfList(research.transform));
            Set(view, "_shelfDetail", ShelfDetail(research.transform, zoom));
            Set(view, "_cardDetail", StudyDetail(research.transform));

            var upgrade = Node("Upgrade", page.transform, typeof(LibraryUpgradeViewController));
            upgrade.SetActive(false);
            var upgrades = Get<LibraryUpgradeViewController>(upgrade);
            Set(upgrades, "_library", library);
            Set(upgrades, "_listTitleText", Text("Title", upgrade.transform));
            Set(upgrades, "_slotArea", (RectTransform)Node("Slots", upgrade.transform).transform);
            Set(upgrades, "_slotPrefab", Assets.Load<LibraryUpgradeSlotController>(Prefabs + "LibraryUpgradeSlot.json"));
            Set(upgrades, "_emptyText", Text("Empty", upgrade.transform));
            Set(upgrades, "_detail", UpgradeDetail(upgrade.transform, zoom));

            Set(HubTabs.Tab(tabs.transform, "Research", "ui_library_tab_research", research, TabGroupPath), "_selectOnStart", true);
            HubTabs.Tab(tabs.transform, "Upgrade", "ui_library_tab_upgrade", upgrade, TabGroupPath);

            // The hub is the guild's page: the shortcut closes what is over it and opens the library's tab there.
            var shortcut = page.AddComponent<GuildLibraryShortcut>();
            var main = canvas.transform.Find("MainMenu");
            Set(shortcut, "_menu", main.GetComponent<MenuController>());
            Set(shortcut, "_mainPage", main.Find("Hub").GetComponent<Page>());
            Set(shortcut, "_guildPage", main.Find("Hub").GetComponent<Page>());
            Set(shortcut, "_libraryTab", main.Find("Tabs/Library").GetComponent<TabElement>());
            Set(shortcut, "_libraryPage", Get<Page>(page));
            // The hero's deck leads to the library through it.
            var toLibrary = Button("GoToLibrary", main.Find("Heroes/Hero/Deck/Deck"), "ui_library_go_to_library");
            var deckButton = toLibrary.gameObject.AddComponent<DeckGoToLibraryButton>();
            Set(deckButton, "_button", toLibrary);
            Set(deckButton, "_shortcut", shortcut);
            // And the library to the selected hero's deck, beside the hero selector.
            var toDeck = Button("GoToDeck", page.transform.Find("Heroes"), "ui_library_go_to_deck");
            var libraryButton = toDeck.gameObject.AddComponent<LibraryGoToDeckButton>();
            Set(libraryButton, "_button", toDeck);
            Set(libraryButton, "_library", library);
            Set(libraryButton, "_shortcut", main.Find("Heroes").GetComponent<HeroDeckShortcut>());
        }

        // The heroes the library is seen for, as avatar buttons, and the selected one's name.
        static LibraryHeroSelectorController HeroSelector(Transform page)
        {
            var heroes = Node("Heroes", page, typeof(LibraryHeroSelectorController));
            var selector = Get<LibraryHeroSelectorController>(heroes);
            Set(selector, "_buttonArea", (RectTransform)Node("Buttons", heroes.transform).transform);
            Set(selector, "_buttonPrefab", Assets.Load<LibraryHeroButtonController>(Prefabs + "LibraryHeroButton.json"));
            Set(selector, "_selectedNameText", Text("Name", heroes.transform));
            Set(selector, "_guildAvatar", Assets.Load<Sprite>("Assets/UI/Icons/Guild.png"));
            return selector;
        }

        static LibraryShelfListController ShelfList(Transform research)
        {
            var shelves = Node("Shelves", research, typeof(LibraryShelfListController));
            var list = Get<LibraryShelfListController>(shelves);
            Set(list, "_slotArea", (RectTransform)Node("Slots", shelves.transform).transform);
            Set(list, "_slotPrefab", Assets.Load<LibraryShelfSlotController>(Prefabs + "LibraryShelfSlot.json"));
            return list;
        }

        // The selected shelf: its random research with its cost and button, and its cards, each studied on its own.
        static LibraryShelfDetailController ShelfDetail(Transform research, LibraryCardZoom zoom)
        {
            var shelf = Node("Shelf", research, typeof(LibraryShelfDetailController));
            var detail = Get<LibraryShelfDetailController>(shelf);
            Set(detail, "_titleText", Text("Title", shelf.transform));
            Set(detail, "_cardsOfText", Text("CardsOf", shelf.transform));
            var random = Node("Random", shelf.transform);
            Set(detail, "_randomTitleText", Text("Title", random.transform));
            Set(detail, "_randomDescriptionText", Text("Description", random.transform));
            Set(detail, "_randomRemainingText", Text("Remaining", random.transform));
            Set(detail, "_randomCost", Cost(random.transform));
            var button = Button("Research", random.transform, null);
            Set(detail, "_researchButton", button);
            Set(detail, "_researchButtonLabel", button.transform.Find("Label").GetComponent<TMPro.TMP_Text>());
            var targeted = Node("Targeted", shelf.transform);
            Set(detail, "_targetedTitleText", Text("Title", targeted.transform));
            Set(detail, "_targetedDescriptionText", Text("Description", targeted.transform));
            var toggle = Node("OnlyToDiscover", targeted.transform, typeof(Toggle));
            Set(detail, "_onlyToDiscoverToggle", Get<Toggle>(toggle));
            Set(detail, "_onlyToDiscoverLabel", Text("Label", toggle.transform));
            Set(detail, "_cardArea", (RectTransform)Node("Cards", targeted.transform).transform);
            Set(detail, "_cardSlotPrefab", Assets.Load<LibraryCardSlotController>(Prefabs + "LibraryCardSlot.json"));
            Set(detail, "_cardZoom", zoom);
            Set(detail, "_paginationRoot", HeroSection.Pagination(targeted.transform, detail, detail.PreviousPage, detail.NextPage));
            return detail;
        }

        // A card's study screen, shown in the shelf's place: the card and its text, deck limit and cost to play, what the study
        // asks, Study and the way back to the shelf.
        static LibraryCardResearchDetailController StudyDetail(Transform research)
        {
            var pane = Node("Study", research, typeof(LibraryCardResearchDetailController));
            pane.SetActive(false);
            var detail = Get<LibraryCardResearchDetailController>(pane);
            var back = Button("Back", pane.transform, null);
            Set(detail, "_backButton", back);
            Set(detail, "_backLabel", back.transform.Find("Label").GetComponent<TMPro.TMP_Text>());
            Set(detail, "_display", Display("Card", pane.transform));
            Set(detail, "_nameText", Text("Name", pane.transform));
            Set(detail, "_subtitleText", Text("Subtitle", pane.transform));
            Set(detail, "_descriptionText", Text("Description", pane.transform));
            Set(detail, "_deckLimitText", Text("DeckLimit", pane.transform));
            Set(detail, "_apCostText", Text("ApCost", pane.transform));
            Set(detail, "_requirementsTitleText", Text("RequirementsTitle", pane.transform));
            Set(detail, "_cost", Cost(pane.transform));
            var study = Button("Study", pane.transform, null);
            Set(detail, "_studyButton", study);
            Set(detail, "_studyButtonLabel", study.transform.Find("Label").GetComponent<TMPro.TMP_Text>());
            return detail;
        }

        // The upgrade's detail: the card now and after, what changes, the cost and requirements, and the button.
        static LibraryUpgradeDetailController UpgradeDetail(Transform upgrade, LibraryCardZoom zoom)
        {
            var pane = Node("Detail", upgrade, typeof(LibraryUpgradeDetailController));
            var detail = Get<LibraryUpgradeDetailController>(pane);
            Set(detail, "_titleText", Text("Title", pane.transform));
            Set(detail, "_levelText", Text("Level", pane.transform));
            Set(detail, "_currentLabel", Text("CurrentLabel", pane.transform));
            Set(detail, "_currentCard", Display("Current", pane.transform));
            Set(detail, "_upgradedLabel", Text("NextLabel", pane.transform));
            Set(detail, "_nextCard", Display("Next", pane.transform));
            Set(detail, "_maxText", Text("Max", pane.transform));
            Set(detail, "_cardZoom", zoom);
            var next = Node("NextLevel", pane.transform);
            Set(detail, "_nextSection", next);
            Set(detail, "_differencesTitle", Text("DifferencesTitle", next.transform));
            Set(detail, "_differencesText", Text("Differences", next.transform));
            Set(detail, "_costTitle", Text("CostTitle", next.transform));
            Set(detail, "_cost", Cost(next.transform));
            var requirements = Node("Requirements", next.transform);
            Set(detail, "_requirementsBox", requirements);
            Set(detail, "_requirementsTitle", Text("Title", requirements.transform));
            Set(detail, "_requirementsArea", (RectTransform)Node("Rows", requirements.transform).transform);
            Set(detail, "_requirementRowPrefab", Assets.Load<LibraryUpgradeRequirementRow>(Prefabs + "LibraryUpgradeRequirementRow.json"));
            var button = Button("Upgrade", next.transform, null);
            Set(detail, "_upgradeButton", button);
            Set(detail, "_upgradeButtonLabel", button.transform.Find("Label").GetComponent<TMPro.TMP_Text>());
            return detail;
        }

        // The hovered card drawn larger over the page, hidden until a card is pointed at.
        static LibraryCardZoom Zoom(Transform page)
        {
            var zoom = Node("Zoom", page, typeof(LibraryCardZoom));
            var root = Node("Root", zoom.transform, typeof(CanvasGroup));
            Set(Get<LibraryCardZoom>(zoom), "_root", (RectTransform)root.transform);
            Set(Get<LibraryCardZoom>(zoom), "_display", Display("Card", root.transform));
            return Get<LibraryCardZoom>(zoom);
        }

        static LibraryCardDisplay Display(string name, Transform parent)
        {
            var display = Get<LibraryCardDisplay>(Node(name, parent, typeof(LibraryCardDisplay)));
            Set(display, "_cardPrefab", CardPrefab);
            Set(display, "_cardArea", (RectTransform)display.transform);
            return display;
        }

        static LibraryCostView Cost(Transform parent)
        {
            var cost = Get<LibraryCostView>(Node("Cost", parent, typeof(LibraryCostView)));
            Set(cost, "_costArea", (RectTransform)cost.transform);
            Set(cost, "_costWidgetPrefab", CostWidget);
            return cost;
        }
    }
}
