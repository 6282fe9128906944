// The hub's market: its tab and page (MarketSectionController opens the section, so the stock is rolled from the
// market's loot table when it is due), the guild's gold, the restock countdown, the stock panel whose slots buy
// through the quantity dialog, and beside it the guild vault's panel whose slots sell. Both panels spawn their
// slots from the inventory slot prefab. Also the MarketManager's loot table, currency icon and trade sound.
using System.Linq;
using Inventory;
using Market;
using Player;
using Sound;
using UI;
using UI.Inventory;
using UnityEngine;
using static Example.SceneBuilder;
using Assets = UnityStandIn.Assets;

namespace Example
{
    static class MarketSection
    {
        public static void Build(GameObject game, GameObject canvas)
        {
            var market = game.GetComponentInChildren<MarketManager>(true);
            Set(market, "_stockLootTable", Assets.Load<Loot.LootTable>("Assets/Market/MarketStockTable.json"));
            Set(market, "_currencyIcon", Assets.Load<Sprite>("Assets/UI/Icons/GoldCoin.png"));
            Set(market, "_transactionCompletedCue", new SoundCue { Clip = Assets.Load<AudioClip>("Assets/Audio/Trade.wav") });

            var page = HubTabs.Add(canvas.transform, "Market", "ui_hub_tab_market");
            page.AddComponent<MarketSectionController>();

            var gold = Node("Gold", page.transform, typeof(AccountDataWidget));
            Localized(Text("Label", gold.transform), "ui_market_gold");
            Set(Get<AccountDataWidget>(gold), "_text", Text("Value", gold.transform));
            Set(Get<AccountDataWidget>(gold), "_field", AccountDataField.Gold);

            var countdown = Node("Restock", page.transform, typeof(MarketRestockCountdownView));
            Set(Get<MarketRestockCountdownView>(countdown), "_text", Text("Text", countdown.transform));

            var stock = game.transform.Find("Market/Stock").GetComponent<ItemContainer>();
            Panel("Stock", page.transform, stock, "ui_market_stock", typeof(MarketBuyInteractionController));
            var vault = game.transform.Find("Guild/Vault").GetComponent<ItemContainer>();
            Panel("Vault", page.transform, vault, "ui_market_vault", typeof(MarketSellInteractionController));
        }

        // An inventory panel over a container, with its title and the handlers beside it; a click on a slot goes to the
        // first handler (here the market side), none for a panel that only shows.
        internal static GameObject Panel(string name, Transform page, ItemContainer container, string titleKey, params System.Type[] handlers)
        {
            var panel = Node(name, page, handlers.Append(typeof(InventoryController)).ToArray());
            Localized(Text("Title", panel.transform), titleKey);
            var slots = Node("Slots", panel.transform);
            var inventory = Get<InventoryController>(panel);
            Set(inventory, "_itemContainer", container);
            Set(inventory, "_slotClickHandlerObject", handlers.Length > 0 ? panel.GetComponent(handlers[0]) : null);
            Set(inventory, "_slotPrefab", Assets.Load<GameObject>("Assets/UI/Inventory/InventorySlot.json"));
            Set(inventory, "_slotArea", (RectTransform)slots.transform);
            Set(inventory, "_slotAreaContainer", (RectTransform)panel.transform);
            return panel;
        }
    }
}
