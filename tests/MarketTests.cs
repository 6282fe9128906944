/*
 * Drives the game's market through scripted sessions and asserts what the screen, the log and the
 * telemetry show. Open writes a save into the player's data folder before play starts. It then
 * answers the telemetry prompt and the welcome, and Reopen continues the campaign and opens the
 * Market tab. Screen parses the last printed screen into a path-to-text map, and Slot and Slots
 * turn its quantity and price entries into "quantity @ price" strings. Events reads the telemetry
 * files the player received.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace Tests
{
    // The hub's market from the program's start: a campaign migrated from an old save whose guild vault holds gold
    // (slot 1, hidden from the market, which does not buy it) and two tome pages (slot 2), the campaign continued
    // and the Market tab opened. The stock is rolled from Assets/Market/MarketStockTable.json: 5 gems at 25 gold
    // (sold for 10), 3 tome pages at 40 (sold for 20), 10 red crystals at 10 and the artifacts, an action pendant at 200
    // and a lifestone at 150, in the slots the roll shuffles them into (gems first, tome pages second with the stand-in's
    // fixed seed). The restock interval is 300 s.
    public class MarketTests
    {
        const string Market = "Canvas/MainMenu/Market/";
        const string Stock = Market + "Stock/Slots/";
        const string Vault = Market + "Vault/Slots/";
        /// <summary>
        /// The first clone of a panel's slot prefab has no index suffix; later ones are numbered
        /// from [2].
        /// </summary>
        const string Gems = "InventorySlot(Clone)";
        const string TomePages = "InventorySlot(Clone)[2]";
        const string Dialog = "Canvas/QuantityDialog/Panel/";
        /// <summary>
        /// Item ids for the vault tuples, not amounts: (Gold, 100) is a stack of 100 gold.
        /// </summary>
        const int Gold = 1100, TomePagesId = 2008;

        /// <summary>
        /// One Plus raises the dialog's quantity from 1 to 2, so with 100 gold the purchase costs 2
        /// × 25 = 50 and leaves 50.
        /// </summary>
        static readonly string[] BuyTwoGems = { "click " + Stock + Gems, "click " + Dialog + "Plus", "click " + Dialog + "Confirm", "wait 0.5" };

        // The first session: the save written, telemetry answered, the campaign continued and the market opened.
        static string Open(Player player, string consent, (int item, int quantity)[] vault, params string[] lines)
        {
            // The save must exist before Play starts, so it is written first.
            Directory.CreateDirectory(player.DataPath);
            // Each tuple's position in the array becomes its SlotIndex, so vault[0] fills the
            // first slot.
            var slots = string.Join(", ", vault.Select((s, i) => $"{{\"SlotIndex\": {i}, \"ItemId\": {s.item}, \"Quantity\": {s.quantity}}}"));
            File.WriteAllText(Path.Combine(player.DataPath, "accountData.json"),
                $"{{\"VersionMajor\": 1, \"GuildLevel\": 2, \"Xp\": 30, \"Inventories\": [{{\"Key\": \"GuildVault\", \"Slots\": [{slots}]}}]}}");
            // The caller's lines run only after the consent click, the welcome and the
            // continue-to-market steps.
            return player.Play(new[] { "wait 3", "click Canvas/TelemetryConsentDialog/" + consent }.Concat(Player.Welcome).Concat(Reopen(lines)).ToArray());
        }

        /// <summary>
        /// Used on its own after a restart, where the saved campaign is continued again without a
        /// new save.
        /// </summary>
        static string[] Reopen(params string[] lines) =>
            new[] { "click Canvas/RootMenu/Entries/Buttons/Continue", "wait 1", "click Canvas/MainMenu/Tabs/Market", "wait 0.5" }.Concat(lines).ToArray();

        /// <summary>
        /// The common case: telemetry declined, 100 gold and 2 tome pages.
        /// </summary>
        static string Open(Player player, params string[] lines) => Open(player, "Decline", new[] { (Gold, 100), (TomePagesId, 2) }, lines);

        // The texts the screen printed last, by path.
        internal static Dictionary<string, string> Screen(string output) => Run.LastScreen(output).Split('\n')
            .Where(l => l.StartsWith("  ") && l.Contains(": ")).Select(l => l.Trim().Split(": ", 2)).ToDictionary(p => p[0], p => p[1]);

        // What a panel's slot shows: "quantity @ price" (a single item shows no quantity).
        static string Slot(Dictionary<string, string> screen, string slot) =>
            $"{screen.GetValueOrDefault(slot + "/Quantity", "1")} @ {screen.GetValueOrDefault(slot + "/Price", "-")}";

        // Every priced slot a panel shows, as Slot gives it, in the panel's order.
        static string[] Slots(Dictionary<string, string> screen, string panel) => screen.Keys
            .Where(k => k.StartsWith(panel) && k.EndsWith("/Price")).Select(k => Slot(screen, k.Substring(0, k.Length - "/Price".Length))).ToArray();

        /// <summary>
        /// Single throws unless exactly one received event has this action, so each test may make
        /// only one buy or one sell.
        /// </summary>
        internal static JsonElement Events(Player player, string action) => Directory.GetFiles(player.ReceivedPath, "*.json")
            .SelectMany(f => JsonDocument.Parse(File.ReadAllText(f)).RootElement.GetProperty("events").EnumerateArray())
            .Single(e => e.GetProperty("action").GetString() == action);

        [Fact]
        public void TheMarketTabShowsTheRolledStockWithPricesTheCountdownAndTheItemTooltip()
        {
            using var player = new Player();
            // The first "screen" captures the market as opened; the second captures it after a
            // second of hovering over the gems, when the tooltip shows.
            var output = Open(player, "screen", "point " + Stock + Gems, "wait 1", "screen");

            // Prices are rolled for every priced item of the registry: the stock's three and four the alchemy and the vault use.
            Assert.Contains("MARKET : Stock generated at guild level 2, 7 priced item(s), restock in 300s.", output);
            // Cutting the output before its last screen makes Screen read the earlier one.
            var screen = Screen(output.Substring(0, output.LastIndexOf("Screen texts:")));
            // Single items print no Quantity, so Slot fills in 1 for the two artifacts.
            Assert.Equal(new[] { "5 @ 25", "3 @ 40", "10 @ 10", "1 @ 200", "1 @ 150" }, Slots(screen, Stock));
            // A few seconds of play may already have passed, so either 05:00 or 04:5x is accepted.
            Assert.Matches(@"^Restock in 0(5:00|4:5\d)$", screen[Market + "Restock/Text"]);
            Assert.Equal("100", screen[Market + "Gold/Value"]);
            // The vault slot shows the sell price, 20, not the stock's 40.
            Assert.Equal("2 @ 20", Slot(screen, Vault + TomePages));
            // The gold in the first vault slot prints nothing under its path.
            Assert.DoesNotContain(screen.Keys, k => k.StartsWith(Vault + Gems + "/"));
            Assert.DoesNotContain(screen.Keys, k => k.StartsWith("Canvas/MainMenu/Hub"));
            Assert.Equal("<color=#FFFFFFFF>Gems</color>", Screen(output)["Canvas/Tooltips/ItemTooltip/Name"]);
            Assert.Equal("Material", Screen(output)["Canvas/Tooltips/ItemTooltip/Family"]);
            // Neither of these messages may appear anywhere in the log.
            Assert.DoesNotContain("Name is null or empty", output);
            Assert.DoesNotContain("ENTITY_FAMILY", output);
        }

        [Fact]
        public void BuyingTwoAsksTheQuantityTakesTheirPriceAndPutsThemInTheVault()
        {
            using var player = new Player();
            // Agreeing to telemetry is what lets Events find the buy afterwards.
            var output = Open(player, "Agree", new[] { (Gold, 100), (TomePagesId, 2) },
                "click " + Stock + Gems, "click " + Dialog + "Plus", "screen", "click " + Dialog + "Confirm", "wait 2", "screen");

            var dialog = Screen(output.Substring(0, output.LastIndexOf("Screen texts:")));
            Assert.Equal("<color=#FFFFFFFF>Gems</color>", dialog[Dialog + "Name"]);
            // After one Plus the dialog shows quantity 2, total 2 × 25 = 50, and a maximum of 5,
            // the stock's count.
            Assert.Equal(("2", "50", "5", "Buy"), (dialog[Dialog + "Quantity"], dialog[Dialog + "Total"], dialog[Dialog + "Max"], dialog[Dialog + "Confirm/Label"]));
            Assert.Contains("MARKET : Bought 2 Gems for 50 gold.", output);
            var screen = Screen(output);
            Assert.Equal("50", screen[Market + "Gold/Value"]);
            Assert.Equal("3 @ 25", Slot(screen, Stock + Gems));
            // The bought gems take the first free vault slot, the third, at their sell price of
            // 10.
            Assert.Equal("2 @ 10", Slot(screen, Vault + "InventorySlot(Clone)[3]"));
            Assert.DoesNotContain(screen.Keys, k => k.StartsWith("Canvas/QuantityDialog"));
            var bought = Events(player, "buy");
            // The event records the unit price and the gold left: 100 − 50 = 50.
            Assert.Equal(("ITEM_GEMS", 2, 25, 50), (bought.GetProperty("item_id").GetString(), bought.GetProperty("quantity").GetInt32(),
                bought.GetProperty("unit_price").GetInt32(), bought.GetProperty("gold_after").GetInt32()));
        }

        [Fact]
        public void SellingOneFromTheVaultGivesItsSellPriceAndPutsItInTheStock()
        {
            using var player = new Player();
            var output = Open(player, "Agree", new[] { (Gold, 100), (TomePagesId, 2) },
                "click " + Vault + TomePages, "screen", "click " + Dialog + "Confirm", "wait 2", "screen");

            var dialog = Screen(output.Substring(0, output.LastIndexOf("Screen texts:")));
            // One tome page sells for 1 × 20 = 20.
            Assert.Equal(("20", "Sell"), (dialog[Dialog + "Total"], dialog[Dialog + "Confirm/Label"]));
            Assert.Contains("MARKET : Sold 1 TomePages for 20 gold, into the stock.", output);
            var screen = Screen(output);
            // 100 + 20 = 120.
            Assert.Equal("120", screen[Market + "Gold/Value"]);
            Assert.Equal("1 @ 20", Slot(screen, Vault + TomePages));
            // The sold page joins the stock's tome pages, 3 + 1 = 4, at the buy price of 40.
            Assert.Equal("4 @ 40", Slot(screen, Stock + TomePages));
            var sold = Events(player, "sell");
            Assert.Equal(("ITEM_TOME_PAGES", 1, 20), (sold.GetProperty("item_id").GetString(), sold.GetProperty("quantity").GetInt32(), sold.GetProperty("unit_price").GetInt32()));
        }

        [Fact]
        public void AfterTheRestockIntervalOfPlayTimeTheStockIsNew()
        {
            using var player = new Player();
            // Waiting the full 300 s interval after a purchase must trigger the reroll while the
            // market is open.
            var output = Open(player, BuyTwoGems.Concat(new[] { "wait 300", "screen" }).ToArray());

            Assert.Contains("MARKET : Restock window ended with the market open - rerolling now.", output);
            var screen = Screen(output);
            // The reroll shuffles the slots, so the texts are compared sorted; the gems are back
            // to 5 despite the earlier purchase.
            Assert.Equal(new[] { "1 @ 150", "1 @ 200", "10 @ 10", "3 @ 40", "5 @ 25" }, Slots(screen, Stock).OrderBy(s => s));
            Assert.Matches(@"^Restock in 0(5:00|4:5\d)$", screen[Market + "Restock/Text"]);
        }

        [Fact]
        public void TheStockTheVaultAndTheGoldAreStillThereAfterARestart()
        {
            using var player = new Player();
            Open(player, BuyTwoGems);
            // A second session on the same data folder, without the consent and welcome steps of
            // the first.
            var output = player.Play(new[] { "wait 3" }.Concat(Reopen("screen")).ToArray());

            // The stock is loaded rather than generated again.
            Assert.DoesNotContain("MARKET : Stock generated", output);
            var screen = Screen(output);
            Assert.Equal("50", screen[Market + "Gold/Value"]);
            Assert.Equal("3 @ 25", Slot(screen, Stock + Gems));
            Assert.Equal("2 @ 10", Slot(screen, Vault + "InventorySlot(Clone)[3]"));
            // Only 04:5x is accepted, so the countdown carried over instead of restarting at
            // 05:00.
            Assert.Matches(@"^Restock in 04:5\d$", screen[Market + "Restock/Text"]);
        }

        // Too little gold: the dialog's total turns unaffordable and its Confirm cannot be clicked; closed, it buys
        // nothing. A click on an empty vault slot opens no dialog at all.
        [Fact]
        public void BuyingWithTooLittleGoldIsRefused()
        {
            using var player = new Player();
            // The vault holds only 20 gold, so its second slot is empty and clicking it must open
            // nothing.
            var output = Open(player, "Decline", new[] { (Gold, 20) }, "click " + Stock + Gems, "screen",
                "click " + Dialog + "Confirm", "click " + Dialog + "Close", "click " + Vault + TomePages, "screen");

            // The raw screen text is kept because the Buttons section, which lists the clickable
            // buttons, is not in the parsed map.
            var dialog = Run.LastScreen(output.Substring(0, output.LastIndexOf("Screen texts:")));
            Assert.Contains(Dialog + "Total: 25", dialog);
            var buttons = dialog.Substring(dialog.IndexOf("Buttons:"));
            Assert.Contains(Dialog + "Close", buttons);
            // Confirm is missing from the clickable buttons, so the click on it does nothing;
            // Close then dismisses the dialog.
            Assert.DoesNotContain(Dialog + "Confirm", buttons);
            Assert.DoesNotContain("MARKET : Bought", output);
            var screen = Screen(output);
            Assert.DoesNotContain(screen.Keys, k => k.StartsWith("Canvas/QuantityDialog"));
            // The gold and the stock are the same as before the attempt.
            Assert.Equal("20", screen[Market + "Gold/Value"]);
            Assert.Equal("5 @ 25", Slot(screen, Stock + Gems));
        }

        [Fact]
        public void BuyingIntoAFullVaultIsRefusedAndTheGoldKept()
        {
            using var player = new Player();
            // Gold plus five stacks of 20 tome pages, so the vault has no slot for the gems.
            var full = new[] { (Gold, 100) }.Concat(Enumerable.Repeat((TomePagesId, 20), 5)).ToArray();
            var output = Open(player, "Decline", full, "click " + Stock + Gems, "click " + Dialog + "Confirm", "wait 0.5", "screen");

            Assert.Contains("MARKET : Refused buy 1 Gems - NO_ROOM_IN_VAULT.", output);
            var screen = Screen(output);
            // The refusal keeps the 100 gold and leaves the stock at 5.
            Assert.Equal("100", screen[Market + "Gold/Value"]);
            Assert.Equal("5 @ 25", Slot(screen, Stock + Gems));
        }
    }
}
