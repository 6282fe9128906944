// The hub's tab group: the scene's TabManager, and on the main menu the tab bar "Tabs", one tab a section of the
// hub (the group is the asset Assets/UI/Tabs/HubTabs.json). Each tab's content is a page of the main menu: the
// dungeons tab shows the hub's first page ("Hub", with the guild card and the dungeon entries); any other tab opens
// its section's page over it, as the second page of the menu's stack, so Back and the menu's collapse keep to it.
// A section adds its tab with Add and builds its content on the page Add returns.
using UI.Tabs;
using UnityEngine;
using UnityEngine.UI;
using static Example.SceneBuilder;
using Assets = UnityStandIn.Assets;

namespace Example
{
    static class HubTabs
    {
        const string GroupPath = "Assets/UI/Tabs/HubTabs.json";

        // The manager beside the menus, the bar on the main menu, and the dungeons tab, selected at the start.
        public static void Build(Transform canvas, MenuController main, Page hub)
        {
            Node("TabManager", canvas, typeof(TabManager));
            Node("Tabs", main.transform);
            // The hub steps aside while a section's page is in front.
            Set(hub, "_exitOnNewPagePush", true);
            var dungeons = Tab(main.transform.Find("Tabs"), "Dungeons", "ui_hub_tab_dungeons", hub.gameObject);
            Set(dungeons, "_selectOnStart", true);
            // Back to the hub's first page, unless it is already the one in front.
            Get<Button>(dungeons.gameObject).onClick.AddListener(() =>
            {
                if (!main.IsPageOnTopOfStack(hub)) main.ResetToInitialPage();
            });
        }

        // A section's tab on the bar, and its page on the main menu, hidden until the tab is selected.
        public static GameObject Add(Transform canvas, string name, string labelKey)
        {
            var main = canvas.Find("MainMenu").GetComponent<MenuController>();
            var hub = canvas.Find("MainMenu/Hub").GetComponent<Page>();
            var page = Node(name, main.transform, typeof(Page));
            page.SetActive(false);
            var tab = Tab(main.transform.Find("Tabs"), name, labelKey, page);
            Get<Button>(tab.gameObject).onClick.AddListener(() => main.PopToPageAndPush(hub, Get<Page>(page), true));
            return page;
        }

        // A tab's button on a bar, of the hub's group or another: a click selects it (the inspector's first listener),
        // showing its content.
        public static TabElement Tab(Transform bar, string name, string labelKey, GameObject content, string groupPath = GroupPath)
        {
            var button = Button(name, bar, labelKey);
            var tab = button.gameObject.AddComponent<TabElement>();
            Set(tab, "_tabGroup", Assets.Load<TabGroupDefinition>(groupPath));
            Set(tab, "_button", button);
            Set(tab, "_image", Get<Image>(button.gameObject));
            Set(tab, "_tabContent", content);
            Set(tab, "_persistentId", name);
            button.onClick.AddListener(tab.Select);
            return tab;
        }
    }
}
