using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;
using static Tests.Run;

namespace Tests
{
    // The end of a run (see RunTests for the Crypt and its corridor, whose hall opens north and east, and BoardTests for
    // the Abyss). The Crypt has two floors; four corridors laid from the entrance reach its vault at (3, 3): at (1, 1)
    // turned once, (2, 1) turned thrice, (2, 2) turned once and (3, 2) turned thrice (twice on the second floor, whose
    // vault lies at (3, 1)); a fifth at (1, 2) makes the seven tiles a floor asks for, and the vault's treasure, sealed
    // until then, opened clears the floor. The Abyss asks to fill its first
    // row and to keep a starting room; every second shift takes it a level deeper. A run earns 20 experience a tile
    // explored, and half as much again when won.
    public class RunEndTests
    {
        const string Summary = "Canvas/InGameMenu/Summary/";
        const string Hub = "Canvas/MainMenu/Hub/";

        internal const string Treasure = "Board/Dungeon/Table/Tiles/Goal(Clone)/Vault/Treasure/EncounterPickable(Clone)";

        internal static readonly string[] ToTheVault = ToTheVaultTurningTheLast(3);

        internal static string[] ToTheVaultTurningTheLast(int turns) => new[] { ("Cell(Clone)", 1), ("Cell(Clone)[4]", 3), ("Cell(Clone)[5]", 1), ("Cell(Clone)[8]", turns), ("Cell(Clone)[2]", 0) }
            .SelectMany(p => Run.PlayCorridor(p.Item2, p.Item1)).Concat(new[] { "point " + Treasure, "press", "release", "wait 3" }).ToArray();

        static readonly string[] Leave = { "click Canvas/InGameMenu/Run/Pause", "wait 0.5", "click Canvas/InGameMenu/Pause/Leave", "wait 1" };

        static readonly string[] BackToTheGuild = { "screen", "click " + Summary + "ToGuild", "wait 1", "screen" };

        internal static JsonElement Account(Player player)
        {
            var file = Directory.GetFiles(Path.Combine(player.DataPath, "campaigns"), "accountData.json", SearchOption.AllDirectories);
            return JsonDocument.Parse(File.ReadAllText(Assert.Single(file))).RootElement;
        }

        static int Property(JsonElement account, string key) =>
            account.GetProperty("Properties").EnumerateArray().Single(p => p.GetProperty("Key").GetString() == key).GetProperty("Value").GetInt32();

        static string SummaryScreen(string output) => output.Substring(output.LastIndexOf("Screen texts:", output.LastIndexOf(Summary + "ToGuild/Label")));

        [Fact]
        public void CryptPlayedToTheVaultOnBothFloorsEndsInVictoryAndBanksIntoTheGuild()
        {
            using var player = new Player();
            var output = Run.Start(player, "Crypt", ToTheVault.Concat(new[] { "screen" }).Concat(ToTheVaultTurningTheLast(2)).Concat(BackToTheGuild).ToArray());

            // The first floor's victory leads down: the board is built anew at level 2 with its objective renewed.
            var floor2 = output.Substring(output.IndexOf("Screen texts:", output.IndexOf("GAME CONTEXT : Incrementing dungeon level to 2")));
            Assert.Contains("Canvas/InGameMenu/Run/DungeonLevel/Value: 2/2", floor2);
            Assert.Contains("Board/Dungeon/HUD/Objectives/ObjectiveWidget(Clone)/Text: Reach the vault", floor2);
            Assert.Contains("Board/Dungeon/DungeonDeck/Cards/DungeonTileCard(Clone)/Name: Corridor", floor2);
            Assert.Equal(2, output.Split("DungeonBoardController : Found 1 starting rooms").Length - 1);

            var summary = SummaryScreen(output);
            Assert.Contains(Summary + "Outcome/Text: Victory", summary);
            // 11 tiles explored over both floors: 220 experience, and 110 for the victory.
            Assert.Contains(Summary + "Experience/Transferred: Experience to the guild: 330", summary);
            Assert.Contains(Summary + "TotalTilePlaced/Value: 10", summary);
            Assert.Contains(Summary + "ExploredFloors/Value: 2", summary);

            // The guild had 30 of the 250 experience its level 2 needs: it reaches level 3 with 110 over.
            var hub = Run.LastScreen(output);
            Assert.Contains(Hub + "GuildXp/Current: 110", hub);
            Assert.Contains(Hub + "Crypt/Floors/Value: 2/2", hub);
            Assert.Contains(Hub + "Crypt/New/Explore", hub);
            var account = Account(player);
            Assert.Equal(3, account.GetProperty("GuildLevel").GetInt32());
            Assert.Equal(110, account.GetProperty("Xp").GetInt32());
            Assert.Equal(460, account.GetProperty("SpendableXp").GetInt32());
            Assert.Equal(1, Property(account, "exploration_crypt_victory"));
            Assert.Equal(2, Property(account, "exploration_crypt_maxLevel"));
        }

        // The guild receives less of a run's experience the further its level is above the dungeon's tier (the Crypt's I,
        // the Abyss's II): all of it up to 1 level above, half from 2.
        [Fact]
        public void AGuildWellAboveTheCryptsTierReceivesHalfOfTheRunsExperience()
        {
            using var player = new Player();
            var output = Run.OpenHub("Decline", player, "{\"VersionMajor\": 1, \"GuildLevel\": 3, \"Xp\": 0}", new[]
            {
                "wait 1", "screen", "click " + Hub + "Crypt/New/Explore", "wait 1",
            }.Concat(Run.PlayCorridor(turns: 1)).Concat(Leave).Concat(BackToTheGuild).Concat(new[] { "click Canvas/MainMenu/Tabs/Quests", "wait 0.5", "screen" }).ToArray());

            var hub = Run.Screens(output)[0];
            Assert.Contains(Hub + "Crypt/Tier/Value: I", hub);
            Assert.Contains(Hub + "Crypt/Transfer/Text: The guild's level is 2 above this tier: it receives 50% of a run's experience", hub);
            Assert.Contains(Hub + "Abyss/Transfer/Text: The guild's level is 1 above this tier: it receives 100% of a run's experience", hub);
            // The one tile explored earns 20 experience, 10 of which reach the guild.
            Assert.Contains(Summary + "Experience/Transferred: Experience to the guild: 10", SummaryScreen(output));
            Assert.Contains(Hub + "GuildXp/Current: 10", Run.Screens(output)[^2]);
            // The run cleared no floor: the witch's quest still asks for both.
            Assert.Contains("Canvas/MainMenu/Quests/Board/CryptDelve/QuestObjectiveWidget(Clone)/Description: Clear both floors of the Crypt", Run.LastScreen(output));
            Assert.Contains("Canvas/MainMenu/Quests/Board/CryptDelve/QuestObjectiveWidget(Clone)/Progress: 1/2", Run.LastScreen(output));
            Assert.DoesNotContain("CryptDelve/QuestObjectiveWidget(Clone)/Done", Run.LastScreen(output));
        }

        [Fact]
        public void AbyssRowFilledShiftsTheDungeonAndLeavingRetreatsWithTheDepthRecorded()
        {
            using var player = new Player();
            var output = Run.Start(player, "Abyss", Run.PlayCorridor(turns: 1).Concat(new[] { "wait 3", "screen" })
                .Concat(Leave).Concat(BackToTheGuild).ToArray());

            var run = output.Substring(output.IndexOf("Screen texts:", output.IndexOf("INFINITE DUNGEON LEVEL CONTROLLER")));
            Assert.Contains("Canvas/InGameMenu/Run/DepthMode/Depth/Value: 2", run);
            Assert.Contains("Canvas/InGameMenu/Run/DungeonLevel/Value: 2", run);
            Assert.Contains("Board/Dungeon/HUD/Objectives/ObjectiveWidget(Clone)[2]/Text: Keep a way in", run);

            Assert.Contains(Summary + "Outcome/Text: Retreat", SummaryScreen(output));
            Assert.Contains(Hub + "Abyss/Depth/Value: 2", Run.LastScreen(output));
            var account = Account(player);
            Assert.Equal(1, account.GetProperty("TotalGamesRetreated").GetInt32());
            // One tile explored, no bonus: 20 experience banked.
            Assert.Equal(50, account.GetProperty("Xp").GetInt32());
            Assert.Equal(2, Property(account, "exploration_abyss_maxDeep"));
        }

        [Fact]
        public void AbyssShiftThatLeavesNoStartingRoomEndsInDefeat()
        {
            using var player = new Player();
            // Unturned, the corridor fills the first row but opens neither north nor south of it: after the shift no
            // room leads in.
            var output = Run.Start(player, "Abyss", Run.PlayCorridor(turns: 0).Concat(new[] { "wait 2.5", "screen", "wait 2" })
                .Concat(BackToTheGuild).ToArray());

            Assert.Contains("Board/Dungeon/HUD/DefeatPanel/Text: Defeat", output);
            Assert.Contains(Summary + "Outcome/Text: Defeat", SummaryScreen(output));
            var account = Account(player);
            Assert.Equal(1, account.GetProperty("TotalGamesLost").GetInt32());
            Assert.Equal(0, account.GetProperty("TotalGamesRetreated").GetInt32());
            Assert.False(account.GetProperty("Properties").EnumerateArray().Any(p => p.GetProperty("Key").GetString() == "exploration_abyss_victory"));
        }

        [Fact]
        public void PlayerKilledInCombatEndsInDefeatAndStillBanksTheRunsExperienceAndLoot()
        {
            using var player = new Player();
            // Wall hammer (1008) knocks down the cell wall of the corridor turned once: its spikes (2) and guard (3, and its poison 1
            // at the next turn), then the chest, leave 4 HP; a second corridor laid east of it holds a goblin (3), and the first's
            // hall goblin deals the last blow.
            const string Corridor = "Board/Dungeon/Table/Tiles/Corridor(Clone)";
            var output = CardPlayTests.Start(player, 1008, Run.PlayCorridor(turns: 1).Concat(Drag("DungeonSpellCard(Clone)", "Board/Dungeon/Table/InteractionGrid/Cell(Clone)"))
                .Concat(Click(Corridor + "/CellWall")).Concat(Fight(Corridor + "/Cell/Guard/EncounterGuard(Clone)")).Concat(Click(Corridor + "/Alcove/Spawner/EncounterPickable(Clone)"))
                .Concat(Run.PlayCorridor(turns: 3, cell: "Cell(Clone)[4]")).Concat(Fight(Corridor + "[3]/Hall/Spawner/EncounterCombat(Clone)"))
                .Concat(Fight(Corridor + "/Hall/Spawner/EncounterCombat(Clone)")).Concat(new[] { "screen", "wait 3" }).Concat(BackToTheGuild).ToArray());

            Assert.Contains("COMBAT LOGIC : Player (Player.PlayerInstance) has been defeated!", output);
            var defeat = output.Substring(output.IndexOf("Screen texts:", output.IndexOf("has been defeated!")));
            Assert.Contains("Board/Dungeon/HUD/Hp/Value: 0/10", defeat);
            Assert.Contains("Board/Dungeon/HUD/DefeatPanel/Text: Defeat", defeat);

            var summary = SummaryScreen(output);
            Assert.Contains(Summary + "Outcome/Text: Defeat", summary);
            // The two tiles explored earn their 40 experience, with no bonus; the chest's crystals and the gold coins of the second
            // corridor's hall go to the vault.
            Assert.Contains(Summary + "Experience/Transferred: Experience to the guild: 40", summary);
            var account = Account(player);
            Assert.Equal(1, account.GetProperty("TotalGamesLost").GetInt32());
            Assert.Equal(70, account.GetProperty("Xp").GetInt32());
            Assert.Equal(new[] { (2000, 2), (1100, 5) }, Vault(account)); // ITEM_RED_CRYSTALS, gold coins
            Assert.Contains(Hub + "GuildXp/Current: 70", Run.LastScreen(output));
        }

        [Fact]
        public void LootBroughtBackShowsOnTheSummaryAndLandsInTheGuildVault()
        {
            using var player = new Player();
            const string Slot = Summary + "Loot/Slots/InventorySlot(Clone)";
            var output = Run.Start(player, "Crypt", Run.PlayCorridor(turns: 1).Concat(Click("Board/Dungeon/Table/Tiles/Corridor(Clone)/Alcove/Spawner/EncounterPickable(Clone)"))
                .Concat(Leave).Concat(new[] { "point " + Slot, "wait 1" }).Concat(BackToTheGuild)
                .Concat(new[] { "click Canvas/MainMenu/Tabs/Vault", "wait 0.5", "screen", "click Canvas/MainMenu/Tabs/Dungeons", "wait 0.5",
                    "click " + Hub + "Crypt/New/Explore", "wait 1" }).Concat(Leave).Concat(new[] { "screen" }).ToArray());

            var screens = output.Split("Screen texts:");
            Assert.Contains(Slot + "/Quantity: 2", screens[1]);
            Assert.Contains("Canvas/Tooltips/ItemTooltip/Name: <color=#FFFFFFFF>Red crystals</color>", screens[1]);
            Assert.Contains(Summary + "Experience/Percent: Experience kept: 100%", screens[1]);
            Assert.Contains("Canvas/MainMenu/Vault/Vault/Slots/InventorySlot(Clone)/Quantity: 2", screens[3]);
            Assert.Equal(new[] { (2000, 2) }, Vault(Account(player)));
            // The next run brings nothing back: its summary hides the loot area.
            Assert.Contains(Summary + "Outcome/Text: Retreat", screens[4]);
            Assert.DoesNotContain(Summary + "Loot", screens[4]);
            // The summary's texts take their numbers by a plain replace, not as smart strings.
            Assert.DoesNotContain("SmartFormatter", output);
        }

        // The chest opened on the first corridor makes the third's nook gold coins (see EncounterDirectorTests): picked up, they
        // are the run's gold, carried in the backpack, banked in the vault and counted as the account's gold looted.
        [Fact]
        public void GoldCoinsPickedUpAreTheRunsGoldAndAreBankedInTheGuildVault()
        {
            using var player = new Player();
            var output = Run.Start(player, "Crypt", EncounterDirectorTests.ThreeCorridors(Click("Board/Dungeon/Table/Tiles/Corridor(Clone)/Alcove/Spawner/EncounterPickable(Clone)"))
                .Concat(Click("Board/Dungeon/Table/Tiles/Corridor(Clone)[3]/Alcove/Nook/EncounterPickable(Clone)"))
                .Concat(new[] { "screen" }).Concat(Leave).ToArray());

            Assert.Contains("Board/Dungeon/HUD/Gold/Value: 5", Run.LastScreen(output));
            var account = Account(player);
            Assert.Equal(new[] { (2000, 2), (1100, 5) }, Vault(account)); // ITEM_RED_CRYSTALS, ITEM_GOLD_COIN
            Assert.Equal(5, account.GetProperty("TotalGoldLooted").GetInt32());
        }

        [Fact]
        public void SavedRunIsContinuedFromTheHubAtTheSameTurnBoardAndHand()
        {
            using var player = new Player();
            var output = Run.Start(player, "Crypt", Run.PlayCorridor(turns: 1).Concat(new[]
            {
                "screen", "click Canvas/InGameMenu/Run/Pause", "wait 0.5", "click Canvas/InGameMenu/Pause/SaveAndExit", "wait 1",
                "click " + Hub + "Crypt/Saved/Continue", "wait 1", "screen",
            }).ToArray());

            Assert.Contains("RUN_SNAPSHOT_RESTORE : Restored run at dungeon level 1, turn 1, 3 tiles", output);
            var before = output.Substring(output.IndexOf("Screen texts:"), output.LastIndexOf("Screen texts:") - output.IndexOf("Screen texts:"));
            var after = Run.LastScreen(output);
            Assert.Contains("Canvas/InGameMenu/Run/Turn/Value: 2", after);
            Assert.Contains("Board/Dungeon/Hand/Cards/CombatSpellCard(Clone)[3]/Name: Firebolt", after);
            Assert.DoesNotContain("CombatSpellCard(Clone)[4]", after);
            // A restore builds the tiles in the snapshot's order, so their encounters stand in another order among the tiles;
            // their floors are drawn from the tileset anew.
            Assert.Equal(Lines(before, "Board/Dungeon/").Where(l => !l.Contains("/Render/Floor")).OrderBy(l => l),
                Lines(after, "Board/Dungeon/").Where(l => !l.Contains("/Render/Floor")).OrderBy(l => l));
            using var snapshot = Run.Snapshot(player, "crypt");
            Assert.Equal(new[] { "crypt_start 1,0", "corridor 1,1", "goal 3,3" }, Run.Tiles(snapshot.RootElement));
        }

        [Fact]
        public void ARunSavedOnTheSecondFloorIsContinuedInANewSessionAtThatFloor()
        {
            using var player = new Player();
            var before = Run.LastScreen(Run.Start(player, "Crypt", ToTheVault.Concat(new[] { "screen", "click Canvas/InGameMenu/Run/Pause", "wait 0.5", "click Canvas/InGameMenu/Pause/SaveAndExit", "wait 1" }).ToArray()));
            var output = player.Play("wait 3", "click Canvas/RootMenu/Entries/Buttons/Continue", "wait 1", "click " + Hub + "Crypt/Saved/Continue", "wait 1", "screen");

            Assert.Contains("RUN_SNAPSHOT_RESTORE : Restored run at dungeon level 2", output);
            Assert.Contains("Canvas/InGameMenu/Run/DungeonLevel/Value: 2/2", Run.LastScreen(output));
            // The HUD counts the run's turns, not the floor's: the same after Continue as before the save.
            Assert.Contains("Canvas/InGameMenu/Run/Turn/Value: 7", before);
            Assert.Contains("Canvas/InGameMenu/Run/Turn/Value: 7", Run.LastScreen(output));
        }

        [Fact]
        public void SavingWhileTheFloorPanelShowsIsRefusedAndTheRunGoesOn()
        {
            using var player = new Player();
            var output = Run.Start(player, "Crypt", ToTheVault.Take(ToTheVault.Length - 1).Concat(new[]
            {
                "click Canvas/InGameMenu/Run/Pause", "wait 0.2", "screen", "click Canvas/InGameMenu/Pause/SaveAndExit", "wait 3", "screen",
            }).ToArray());

            // Between floors the run cannot be saved: the entry is greyed and a click on it does nothing.
            var paused = output.Substring(output.IndexOf("Screen texts:", output.IndexOf("Floor cleared")));
            Assert.Contains("Canvas/InGameMenu/Pause/SaveAndExit/Label: Save and exit", paused);
            Assert.DoesNotContain("  Canvas/InGameMenu/Pause/SaveAndExit\n", paused.Substring(paused.IndexOf("Buttons:")));
            Assert.Contains("  Canvas/InGameMenu/Pause/Leave\n", paused);
            var screen = Run.LastScreen(output);
            Assert.Contains("Canvas/InGameMenu/Run/DungeonLevel/Value: 2/2", screen);
            Assert.DoesNotContain("Canvas/MainMenu", screen);
        }

        [Fact]
        public void EndedRunIsReportedToTelemetryWhenConsentIsGiven()
        {
            using var player = new Player();
            Run.StartAnswering("Agree", player, "Crypt", Leave.Concat(new[] { "wait 1" }).ToArray());

            var run = Directory.GetFiles(player.ReceivedPath, "*.json").Select(f => JsonDocument.Parse(File.ReadAllText(f)).RootElement)
                .Single(p => p.GetProperty("payload_type").GetString() == "run").GetProperty("run");
            Assert.Equal("retreat", run.GetProperty("outcome").GetString());
            Assert.Equal("FLOORS", run.GetProperty("mode").GetString());
            Assert.Equal("crypt", run.GetProperty("dungeon_id").GetString());
            Assert.Equal(1, run.GetProperty("dungeon_level").GetInt32());
            Assert.Equal(new[] { "FIREBOLT" }, run.GetProperty("deck").EnumerateArray().Select(c => c.GetString()));
        }

        static string[] Fight(string creature) => Click(creature).Concat(new[] { "click Board/Dungeon/HUD/CombatPanel/Buttons/Engage", "wait 1" }).ToArray();

        static (int, int)[] Vault(JsonElement account) => account.GetProperty("Inventories").EnumerateArray().Single(i => i.GetProperty("Key").GetString() == "GuildVault")
            .GetProperty("Slots").EnumerateArray().Select(s => (s.GetProperty("ItemId").GetInt32(), s.GetProperty("Quantity").GetInt32())).ToArray();

        static string[] Lines(string screen, string prefix) => screen.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith(prefix)).ToArray();
    }
}
