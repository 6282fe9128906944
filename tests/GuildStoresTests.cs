using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    // The guild's alchemy, vault, gear and mission backpack from the program's start: a campaign migrated from an old
    // save whose vault holds what the test puts in it, the campaign continued and the hub's Alchemy or Vault tab opened.
    // The recipes (Assets/Resources/Alchemy): red crystal dust, known from the start, 5 red crystals for 1 dust; gem
    // powder, known once unlocked, 3 gems and 1 tome page for 2 powders. The artifacts: the action pendant (+1 action
    // point) and the lifestone (+5 hit points); the gear holds one of each. The mission items: waygate stones, two at most
    // in the backpack, which come back after a run; the iron passe-partout, one at most, which a run turns into 3 iron
    // keys, used up with it. A right click on a vault slot equips or loads; on a gear or backpack slot, it takes back.
    public class GuildStoresTests
    {
        const string Alchemy = "Canvas/MainMenu/Alchemy/";
        const string Recipes = Alchemy + "Recipes/Slots/RecipeListSlot(Clone)";
        const string Detail = Alchemy + "Detail/";
        const string Tabs = "Canvas/MainMenu/Tabs/";
        const string Vault = "Canvas/MainMenu/Vault/Vault/Slots/InventorySlot(Clone)";
        const string Gear = "Canvas/MainMenu/Vault/Gear/Slots/Artifact1";
        const string Backpack = "Canvas/MainMenu/Vault/Backpack/Slots/InventorySlot(Clone)";
        const string Tooltip = "Canvas/Tooltips/ItemTooltip/";
        const int RedCrystals = 2000, Gems = 2002, TomePages = 2008, Waygate = 3000, PassePartout = 3001, Lifestone = 5000, Pendant = 5001;
        const int GemPowderRecipe = 1001, LifestoneRecipe = 3000;

        static readonly string[] Explore = { "click " + Tabs + "Dungeons", "click Canvas/MainMenu/Hub/Crypt/New/Explore", "wait 1", "screen" };
        static readonly string[] Leave =
        {
            "click Canvas/InGameMenu/Run/Pause", "wait 0.5", "click Canvas/InGameMenu/Pause/Leave", "wait 1",
            "click Canvas/InGameMenu/Summary/ToGuild", "wait 1",
        };

        // The first session: the old save with that vault (slot by slot) and recipes, telemetry answered, the tab opened.
        static string Open(Player player, string tab, int[] recipes, (int item, int quantity)[] vault, params string[] lines) =>
            OpenAnswering("Decline", player, tab, recipes, vault, lines);

        static string OpenAnswering(string consent, Player player, string tab, int[] recipes, (int item, int quantity)[] vault, string[] lines)
        {
            Directory.CreateDirectory(player.DataPath);
            var slots = string.Join(", ", vault.Select((s, i) => $"{{\"SlotIndex\": {i}, \"ItemId\": {s.item}, \"Quantity\": {s.quantity}}}"));
            File.WriteAllText(Path.Combine(player.DataPath, "accountData.json"), $"{{\"VersionMajor\": 1, \"GuildLevel\": 2, \"Xp\": 30, " +
                $"\"UnlockedRecipeIds\": [{string.Join(", ", recipes)}], \"Inventories\": [{{\"Key\": \"GuildVault\", \"Slots\": [{slots}]}}]}}");
            return player.Play(new[] { "wait 3", "click Canvas/TelemetryConsentDialog/" + consent }.Concat(Player.Welcome).Concat(Reopen(tab, lines)).ToArray());
        }

        static string[] Reopen(string tab, params string[] lines) =>
            new[] { "click Canvas/RootMenu/Entries/Buttons/Continue", "wait 1", "click " + Tabs + tab, "wait 0.5" }.Concat(lines).ToArray();

        // The lines that point at a slot and print the screen with its tooltip.
        static string[] Look(string slot) => new[] { "point " + slot, "wait 1", "screen" };

        // The texts of each screen the output printed, as MarketTests.Screen reads them.
        static Dictionary<string, string>[] Screens(string output) => Run.Screens(output)
            .Select(s => MarketTests.Screen("Screen texts:" + s.Substring(0, s.IndexOf("Buttons:")))).ToArray();

        [Fact]
        public void CraftingARecipeWithItsIngredientsInTheVaultReplacesThemByTheOutcome()
        {
            using var player = new Player();
            var output = OpenAnswering("Agree", player, "Alchemy", new[] { GemPowderRecipe }, new[] { (RedCrystals, 7) }, new[]
            {
                "screen", "click " + Recipes + "[2]", "wait 0.2", "screen", "click " + Detail + "Craft", "wait 0.2", "screen", "wait 1",
            });

            var screens = Screens(output);
            // The unlocked recipe first, as saved, then the one known from the start.
            Assert.Equal("<color=#FFFFFFFF>Gem powder</color>", screens[0][Recipes + "/Name"]);
            Assert.Equal("<color=#FFFFFFFF>Red crystal dust</color>", screens[0][Recipes + "[2]/Name"]);
            Assert.False(screens[0].ContainsKey(Detail + "Name"));
            Assert.Equal("<color=#FFFFFFFF>Red crystals</color>", screens[1][Detail + "Costs/CostWidget(Clone)/Name"]);
            Assert.Equal("7/5", screens[1][Detail + "Costs/CostWidget(Clone)/Quantity"]);
            Assert.Equal("Material", screens[1][Detail + "Family"]);
            Assert.Equal("2/5", screens[2][Detail + "Costs/CostWidget(Clone)/Quantity"]);
            var crafted = output.Substring(output.LastIndexOf("Screen texts:"));
            Assert.DoesNotContain("  " + Detail + "Craft\n", crafted);
            Assert.Contains("SoundPlayer: Craft (Ui", crafted);
            var craft = MarketTests.Events(player, "craft");
            Assert.Equal("RECIPE_RED_CRYSTAL_DUST", craft.GetProperty("recipe_id").GetString());

            // After a restart the vault holds 2 red crystals and the dust, and the recipes are still known.
            output = player.Play(new[] { "wait 3" }.Concat(Reopen("Vault", Look(Vault + "[2]"))).Concat(Reopen("Alchemy", "screen")).ToArray());
            screens = Screens(output);
            Assert.Equal("2", screens[0][Vault + "/Quantity"]);
            Assert.Equal("<color=#FFFFFFFF>Red crystal dust</color>", screens[0][Tooltip + "Name"]);
            Assert.Equal(2, screens[1].Keys.Count(k => k.StartsWith(Recipes)));
        }

        [Fact]
        public void ARecipeShortOfAnIngredientIsRefusedAndASavedUnknownRecipeIsDropped()
        {
            using var player = new Player();
            var output = Open(player, "Alchemy", new[] { GemPowderRecipe, LifestoneRecipe, GemPowderRecipe }, new[] { (Gems, 5) },
                "click " + Recipes, "wait 0.2", "click " + Detail + "Craft", "wait 0.2", "screen");

            Assert.Contains("ALCHEMY : Saved recipe 'RECIPE_LIFESTONE' has no asset in Resources/Alchemy and was dropped.", output);
            var screen = Screens(output).Last();
            Assert.Equal(2, screen.Keys.Count(k => k.StartsWith(Recipes)));
            // 5 gems of 3, but no tome page: Craft cannot be clicked, and the click leaves the vault as it was.
            Assert.Equal("5/3", screen[Detail + "Costs/CostWidget(Clone)/Quantity"]);
            Assert.Equal("<color=#FFFFFFFF>Tome pages</color>", screen[Detail + "Costs/CostWidget(Clone)[2]/Name"]);
            Assert.Equal("0/1", screen[Detail + "Costs/CostWidget(Clone)[2]/Quantity"]);
            Assert.DoesNotContain("  " + Detail + "Craft\n", output.Substring(output.LastIndexOf("Buttons:")));
            Assert.DoesNotContain("SoundPlayer: Craft", output);
        }
        [Fact]
        public void TheRecipeDetailFollowsTheVaultWhileTheMarketIsOpen()
        {
            using var player = new Player();
            const string Stock = "Canvas/MainMenu/Market/Stock/Slots/InventorySlot(Clone)[3]", Dialog = "Canvas/QuantityDialog/Panel/";
            // Three red crystals bought (10 gold each) while the detail shows the dust's recipe with two.
            var output = Open(player, "Alchemy", new int[0], new[] { (1100, 100), (RedCrystals, 2) }, "click " + Recipes, "wait 0.2",
                "click " + Tabs + "Market", "wait 0.5", "click " + Stock, "click " + Dialog + "Plus", "click " + Dialog + "Plus",
                "click " + Dialog + "Confirm", "wait 0.5", "click " + Tabs + "Alchemy", "wait 0.5", "screen");

            Assert.Equal("5/5", Screens(output).Last()[Detail + "Costs/CostWidget(Clone)/Quantity"]);
            Assert.Contains("  " + Detail + "Craft\n", output.Substring(output.LastIndexOf("Buttons:")));
            // The item names are coloured from the palette asset.
            Assert.DoesNotContain("No palette asset", output);
        }

        [Fact]
        public void AnArtifactEquippedFromTheVaultShowsInTheGearAndRaisesTheHerosActionPointsInTheNextRun()
        {
            using var player = new Player();
            var output = Open(player, "Vault", new int[0], new[] { (Lifestone, 1), (Pendant, 1) },
                new[] { "rightclick " + Vault + "[2]" }.Concat(Look(Gear)).Concat(Explore).Concat(Leave)
                    .Concat(new[] { "click " + Tabs + "Vault", "wait 0.5" }).Concat(Look(Gear)).ToArray());

            var screens = Screens(output);
            Assert.Equal("<color=#FFFFFFFF>Action pendant</color>", screens[0][Tooltip + "Name"]);
            Assert.EndsWith("Right click to unequip</color>", screens[0][Tooltip + "Text"]);
            // Its bonus line styled by Resources/ItemBonusTextStyle: the bonus colour at 115%.
            Assert.Contains("<size=115%><color=#F0C770FF>+1 Max action points</color></size>", screens[0][Tooltip + "Text"]);
            Assert.DoesNotContain("No style asset", output);
            // The emptied vault slot shows no icon any more.
            var images = Run.Screens(output)[0];
            Assert.Contains(Gear + "/Icon: ActionPendant", images);
            Assert.DoesNotContain(Vault + "[2]/Icon", images);
            // The hero's one action point, and the pendant's.
            Assert.Equal("0/2", screens[1]["Board/Dungeon/HUD/ActionPoints/Value"]);
            // Banked at the run's end, the pendant is back in the gear, free to move.
            Assert.Equal("<color=#FFFFFFFF>Action pendant</color>", screens[2][Tooltip + "Name"]);
            Assert.EndsWith("Right click to unequip</color>", screens[2][Tooltip + "Text"]);

            output = player.Play(new[] { "wait 3" }.Concat(Reopen("Vault", Look(Gear))).Concat(Look(Vault)).Concat(Look(Vault + "[2]")).ToArray());
            screens = Screens(output);
            Assert.Equal("<color=#FFFFFFFF>Action pendant</color>", screens[0][Tooltip + "Name"]);
            Assert.Equal("<color=#FFFFFFFF>Lifestone</color>", screens[1][Tooltip + "Name"]);
            Assert.False(screens[2].ContainsKey(Tooltip + "Name"));
        }

        [Fact]
        public void GearCheckedOutByASavedRunStaysLockedUntilTheRunEnds()
        {
            using var player = new Player();
            var output = Open(player, "Vault", new int[0], new[] { (Pendant, 1) }, new[] { "rightclick " + Vault }.Concat(Explore).Concat(new[]
            {
                "click Canvas/InGameMenu/Run/Pause", "wait 0.5", "click Canvas/InGameMenu/Pause/SaveAndExit", "wait 1",
                "click " + Tabs + "Vault", "wait 0.5", "rightclick " + Gear,
            }).Concat(Look(Gear)).Concat(new[] { "click " + Tabs + "Dungeons", "click Canvas/MainMenu/Hub/Abyss/New/Explore", "wait 1", "screen" }).Concat(Leave)
                .Concat(new[] { "click " + Tabs + "Dungeons", "click Canvas/MainMenu/Hub/Crypt/Saved/Continue", "wait 1", "screen" })
                .Concat(Leave).Concat(new[] { "click " + Tabs + "Vault", "wait 0.5", "rightclick " + Gear }).Concat(Look(Vault)).ToArray());

            var screens = Screens(output);
            Assert.Contains("PLAYER_GEAR : ActionPendant is in use by the run in 'crypt' and cannot be moved until it ends.", output);
            Assert.Equal("<color=#FFFFFFFF>Action pendant</color>", screens[1][Tooltip + "Name"]);
            Assert.EndsWith("Carried by a run until it ends</color>", screens[1][Tooltip + "Text"]);
            // A run started in the Abyss meanwhile goes without it; the saved run still has it.
            Assert.Equal("0/1", screens[2]["Board/Dungeon/HUD/ActionPoints/Value"]);
            Assert.Equal("0/2", screens[3]["Board/Dungeon/HUD/ActionPoints/Value"]);
            // The run over, the pendant goes back to the vault.
            Assert.Equal("<color=#FFFFFFFF>Action pendant</color>", screens[4][Tooltip + "Name"]);
            Assert.EndsWith("Right click to equip</color>", screens[4][Tooltip + "Text"]);
        }
        [Fact]
        public void MissionItemsLoadedIntoTheBackpackGoIntoTheRunAndWhatIsLeftComesBack()
        {
            using var player = new Player();
            const string Hud = "Board/Dungeon/HUD/Backpack/Slots/InventorySlot(Clone)";
            // Three waygate stones: two load, the third stays (two at most); then the passe-partout.
            var output = Open(player, "Vault", new int[0], new[] { (Waygate, 3), (PassePartout, 1) },
                Enumerable.Repeat("rightclick " + Vault, 3).Concat(new[] { "rightclick " + Vault + "[2]", "screen" }).Concat(Look(Backpack + "[2]"))
                    .Concat(Explore).Concat(Look(Hud + "[2]")).Concat(Leave).Concat(new[] { "click " + Tabs + "Vault", "wait 0.5", "screen" }).ToArray());

            var screens = Screens(output);
            Assert.Contains("MISSION_BACKPACK : WaygateStone is already at its mission limit of 2.", output);
            Assert.Equal("2", screens[0][Backpack + "/Quantity"]);
            Assert.Equal("<color=#FFFFFFFF>Iron passe-partout</color>", screens[1][Tooltip + "Name"]);
            Assert.Contains("Used up on the mission", screens[1][Tooltip + "Text"]);
            // In the run's backpack: the two stones, and the three keys the passe-partout turned into.
            Assert.Equal("2", screens[2][Hud + "/Quantity"]);
            Assert.Equal("3", screens[3][Hud + "[2]/Quantity"]);
            Assert.Equal("<color=#FFFFFFFF>Iron key</color>", screens[3][Tooltip + "Name"]);
            // After the run the stones are back in the backpack; the keys are used up.
            Assert.Contains("GAME_END : 3 x IronKey sent from the Guild are used up with the run.", output);
            Assert.Equal("2", screens[4][Backpack + "/Quantity"]);
            Assert.False(screens[4].ContainsKey(Backpack + "[2]/Quantity"));

            // Kept after a restart; a right click on a backpack slot takes one stone back to the vault.
            output = player.Play(new[] { "wait 3" }.Concat(Reopen("Vault", "screen", "rightclick " + Backpack, "screen")).ToArray());
            screens = Screens(output);
            Assert.Equal("2", screens[0][Backpack + "/Quantity"]);
            Assert.False(screens[1].ContainsKey(Backpack + "/Quantity"));
            Assert.Equal("2", screens[1][Vault + "/Quantity"]);
        }
    }
}
