// The hub's heroes: the hero card on the hub's first page gets the buttons that page to the hero who goes, and the
// Heroes tab's page shows a hero (the selected one first; Previous and Next page through all of them) on two tabs:
// Details, its name, description, hit points, action points and hand size, and its traits; Deck, the roster of its
// owned cards (three a page, with the page number and the buttons that turn the pages; a click puts a card into the
// deck, a right click takes one out) and its deck, whose slots a right click empties, with the deck's count, the
// button that completes a short deck and the one that confirms it. The roster and the deck show only for a hero that
// is not locked. The page's HeroDeckShortcut opens it on a hero's deck (from the library), closing the Details page
// that its tab put on the menu's stack (PushPageOnEnable).
using System.Collections.Generic;
using UI;
using UI.Hero;
using UI.Tabs;
using UnityEngine;
using UnityEngine.UI;
using static Example.SceneBuilder;
using Assets = UnityStandIn.Assets;

namespace Example
{
    static class HeroSection
    {
        const string TabGroupPath = "Assets/UI/Tabs/HeroTabs.json";

        public static void Build(GameObject canvas)
        {
            var card = Get<HeroDetailPageController>(canvas.transform.Find("MainMenu/Hub/Hero").gameObject);
            Paging(card, card.transform);

            var page = HubTabs.Add(canvas.transform, "Heroes", "ui_hub_tab_heroes");
            var hero = Node("Hero", page.transform, typeof(HeroDetailController), typeof(HeroDetailPageController));
            var about = Node("Details", hero.transform, typeof(Page));
            var cards = Node("Deck", hero.transform);
            cards.SetActive(false);
            var details = Get<HeroDetailController>(hero);
            Set(details, "_nameText", Text("Name", about.transform));
            Set(details, "_descriptionText", Text("Description", about.transform));
            Set(details, "_hpValueText", DungeonCanvas.Labelled("Hp", about.transform, "ui_hero_hp"));
            Set(details, "_apValueText", DungeonCanvas.Labelled("Ap", about.transform, "ui_hero_ap"));
            Set(details, "_handSizeValueText", DungeonCanvas.Labelled("HandSize", about.transform, "ui_hero_hand_size"));
            var traits = Node("Traits", about.transform, typeof(TraitPanelController));
            Set(Get<TraitPanelController>(traits), "_traitWidgetPrefab", Assets.Load<TraitWidget>("Assets/UI/Hero/TraitWidget.json"));
            Set(Get<TraitPanelController>(traits), "_firstPosition", (RectTransform)Node("First", traits.transform).transform);
            Set(details, "_traitPanelController", Get<TraitPanelController>(traits));

            var pages = Get<HeroDetailPageController>(hero);
            Set(pages, "_heroDetailController", details);
            Set(pages, "_cardRosterController", BuildRoster(cards.transform));
            Set(pages, "_cardDeckSlotsController", BuildDeck(cards.transform));
            Paging(pages, hero.transform);
            Tabs(canvas.transform, page, about, cards);
        }

        // The Details and Deck tabs over the hero (Details clicked again whenever the page opens), and the shortcut
        // that opens a hero's deck through them.
        static void Tabs(Transform canvas, GameObject page, GameObject about, GameObject cards)
        {
            var bar = Node("Tabs", about.transform.parent).transform;
            var detailsTab = HubTabs.Tab(bar, "Details", "ui_hero_details", about, TabGroupPath);
            // The Details page goes on the main menu's stack whenever its tab shows it; the shortcut closes it again.
            var push = about.AddComponent<PushPageOnEnable>();
            Set(push, "_menuController", canvas.Find("MainMenu").GetComponent<MenuController>());
            Set(push, "_pageToPush", Get<Page>(about));
            Set(detailsTab, "_selectOnStart", true);
            detailsTab.gameObject.AddComponent<ClickButtonOnEnable>();
            var deckTab = HubTabs.Tab(bar, "Deck", "ui_hero_deck", cards, TabGroupPath);
            // Clicked before the tabs have started (the page's first opening), the tab is asked of the manager.
            Get<Button>(deckTab.gameObject).onClick.AddListener(() => { if (!cards.activeSelf) TabManager.Instance.RequestTab(deckTab); });

            var shortcut = page.AddComponent<HeroDeckShortcut>();
            var main = canvas.Find("MainMenu");
            Set(shortcut, "_menu", main.GetComponent<MenuController>());
            Set(shortcut, "_mainPage", main.Find("Hub").GetComponent<Page>());
            Set(shortcut, "_heroesPage", Get<Page>(page));
            Set(shortcut, "_detailsPage", Get<Page>(about));
            Set(shortcut, "_detailsButton", Get<Button>(detailsTab.gameObject));
            Set(shortcut, "_deckButton", Get<Button>(deckTab.gameObject));
        }

        // Previous and Next, which page through the heroes.
        static void Paging(HeroDetailPageController pages, Transform parent)
        {
            Button("Previous", parent, "ui_previous").onClick.AddListener(pages.PreviousHero);
            Button("Next", parent, "ui_next").onClick.AddListener(pages.NextHero);
        }

        // The hero's cards, three a page, with the page number and the buttons that turn the pages.
        static CardRosterController BuildRoster(Transform hero)
        {
            var rosterNode = Node("Roster", hero, typeof(CardRosterController), typeof(EnabledOnlyOnAvailableHeroMarker));
            var roster = Get<CardRosterController>(rosterNode);
            Set(roster, "_cardsPerPage", 3);
            Set(roster, "_cardUIPrefab", Assets.Load<GameObject>("Assets/UI/Hero/CardUI.json"));
            Set(roster, "_cardUIArea", (RectTransform)Node("Cards", rosterNode.transform).transform);

            Pagination(rosterNode.transform, roster, roster.PreviousPage, roster.NextPage);
            return roster;
        }

        // The page number and the buttons that turn the pages of a paged view (the roster, a library shelf's cards).
        public static GameObject Pagination(Transform parent, MonoBehaviour paged, UnityEngine.Events.UnityAction previousPage,
            UnityEngine.Events.UnityAction nextPage)
        {
            var pagination = Node("Pagination", parent, typeof(PaginationWidgetController), typeof(PaginationButtonController));
            Set(Get<PaginationWidgetController>(pagination), "_paginationControllerComponent", paged.gameObject);
            Set(Get<PaginationWidgetController>(pagination), "_pageText", Text("Page", pagination.transform));
            var previous = Button("Previous", pagination.transform, "ui_previous");
            var next = Button("Next", pagination.transform, "ui_next");
            previous.onClick.AddListener(previousPage);
            next.onClick.AddListener(nextPage);
            var buttons = Get<PaginationButtonController>(pagination);
            Set(buttons, "_paginationSource", paged);
            Set(buttons, "_previousPageButtons", new List<Button> { previous });
            Set(buttons, "_nextPageButtons", new List<Button> { next });
            return pagination;
        }

        // The deck's slots, with the complete button among them (the controller keeps it below the last slot).
        static CardDeckSlotsController BuildDeck(Transform hero)
        {
            var deck = Node("Deck", hero, typeof(CardDeckSlotsController), typeof(EnabledOnlyOnAvailableHeroMarker));
            var slots = Get<CardDeckSlotsController>(deck);
            Localized(Text("Title", deck.transform), "ui_hero_deck");
            Set(slots, "_cardCountText", Text("Count", deck.transform));
            var area = Node("Slots", deck.transform);
            Set(slots, "_cardSlotArea", (RectTransform)area.transform);
            Set(slots, "_cardSlotUiPrefab", Assets.Load<GameObject>("Assets/UI/Hero/CardSlotUI.json"));
            var complete = Button("Complete", area.transform, "ui_hero_deck_complete");
            complete.onClick.AddListener(slots.AutoCompleteCurrentDeckToMinimum);
            Set(slots, "_completeDeckButton", complete.gameObject);
            var confirm = Button("Confirm", deck.transform, "ui_confirm");
            confirm.onClick.AddListener(slots.SaveCurrentPlayerDeckInAccountData);
            Set(slots, "_confirmDeckButton", confirm);
            return slots;
        }
    }
}
