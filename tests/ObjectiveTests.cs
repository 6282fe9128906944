using System.Linq;
using Xunit;
using static Tests.Run;

namespace Tests
{
    // The dungeons' success conditions (see RunEndTests for the floors and shifts): run-long objectives on the HUD's top
    // rows which, once all achieved, make the run a victory however it ends. The Crypt asks for its first floor cleared,
    // a goblin slain and a chest opened; the Abyss for depth 3 and its four cells filled. On the Quests tab the witch's
    // quest asks for both the Crypt's floors cleared, a victory there and a goblin defeated; its report, and her next
    // quest once that is claimed, are hers.
    public class ObjectiveTests
    {
        const string Rows = "Board/Dungeon/HUD/Objectives/SuccessConditionWidget(Clone)";
        const string Corridor = "Board/Dungeon/Table/Tiles/Corridor(Clone)";
        const string Pause = "click Canvas/InGameMenu/Run/Pause";
        const string ToQuests = "click Canvas/MainMenu/Tabs/Quests";
        const string Overlay = "Canvas/MainMenu/QuestOverlay/";
        const string Quest = "click " + Overlay + "Box/Complete";
        const string Objective = "Canvas/MainMenu/Quests/Board/CryptDelve/QuestObjectiveWidget(Clone)";

        [Fact]
        public void TheCryptsConditionsCountOnTheHudAndOnceAllAreMetLeavingWouldWinAndClearingBothFloorsDoesTheWitchsQuest()
        {
            using var player = new Player();
            var output = Run.OpenHub("Decline", player, "{\"VersionMajor\": 1, \"GuildLevel\": 1, \"Xp\": 0, " +
                "\"Inventories\": [{\"Key\": \"GuildVault\", \"Slots\": [{\"SlotIndex\": 0, \"ItemId\": 1100, \"Quantity\": 100}]}]}",
                new[] { "wait 1", "click Canvas/MainMenu/Hub/Crypt/New/Explore", "wait 1", "screen", Pause, "wait 0.5", "screen", "click Canvas/InGameMenu/Pause/Back", "wait 0.5" }
                .Concat(Run.PlayCorridor(turns: 1)).Append("screen").Concat(Click(Corridor + "/Alcove/Spawner/EncounterPickable(Clone)"))
                .Concat(Click(Corridor + "/Hall/Spawner/EncounterCombat(Clone)")).Concat(new[] { "click Board/Dungeon/HUD/CombatPanel/Buttons/Engage", "wait 1", "screen" })
                .Concat(RunEndTests.ToTheVault.Skip(Run.PlayCorridor(1).Length)).Concat(new[] { Pause, "wait 0.5", "screen", "click Canvas/InGameMenu/Pause/Back", "wait 0.5" })
                .Concat(RunEndTests.ToTheVaultTurningTheLast(2)).Concat(new[] { "screen", "click Canvas/InGameMenu/Summary/ToGuild", "wait 1", ToQuests, "wait 0.5", "screen",
                    Quest, "wait 0.5", "screen", ToQuests, "wait 0.5", "screen",
                    Quest, "wait 1", "screen" })
                .ToArray());
            var screens = Run.Screens(output);

            Assert.Contains(Rows + "/Text: Floors cleared: 0/1", screens[0]);
            Assert.Contains(Rows + "[2]/Text: Slay Goblin: 0/1", screens[0]);
            Assert.Contains(Rows + "[3]/Text: Open Chest: 0/1", screens[0]);
            Assert.Contains("Board/Dungeon/HUD/Objectives/ObjectiveWidget(Clone)/Text: Reach the vault", screens[0]);
            Assert.Contains("Canvas/InGameMenu/Pause/Leave/Label: Leave the dungeon", screens[1]);
            // The goblins and the chest the conditions count are marked on the board until each condition is met.
            foreach (var marked in new[] { "/Hall/Spawner/EncounterCombat(Clone)", "/Cell/Guard/EncounterGuard(Clone)", "/Alcove/Spawner/EncounterPickable(Clone)" })
            {
                Assert.Contains(Corridor + marked + "/ObjectiveMark(Clone): layers 5", screens[2]);
            }
            Assert.DoesNotContain("ObjectiveMark", screens[3]);
            Assert.Contains(Rows + "[2]/Text: Slay Goblin: 1/1", screens[3]);
            Assert.Contains(Rows + "[3]/Text: Open Chest: 1/1", screens[3]);
            Assert.Contains(Rows + "/Text: Floors cleared: 0/1", screens[3]);
            // On the second floor every condition is met: the HUD announced it, and leaving now would win the run; its vault wins it.
            Assert.Contains(Rows + "/Text: Floors cleared: 1/1", screens[4]);
            Assert.Contains("Board/Dungeon/HUD/Announcements/Announcement(Clone)[2]/Text: Success secured: the run is won", screens[4]);
            Assert.Contains("Canvas/InGameMenu/Pause/Leave/Label: Leave in victory", screens[4]);
            Assert.Contains("Canvas/InGameMenu/Summary/Outcome/Text: Victory", screens[5]);

            // The run did what the witch's quest asks: its report shows her portrait and pays, and its button opens the
            // library on its Upgrade tab; her next quest's button starts a run in the Abyss. The guild hall, which the report's
            // prestige opens and the guild's gold can't pay, hides neither.
            foreach (var objective in new[] { "", "[2]", "[3]" })
            {
                Assert.Contains(Objective + objective + "/Done: Done", screens[6]);
            }
            Assert.Contains(Objective + "[3]/Description: Defeat a Goblin in the Crypt", screens[6]);
            Assert.Contains(Overlay + "Box/Title: ~ The Crypt charted", screens[6]);
            Assert.Contains(Overlay + "Avatar: Streghetta (alpha 1.00)", screens[6]);
            Assert.Contains(Overlay + "Box/Complete/Label: To the library", screens[6]);
            Assert.Contains("Canvas/MainMenu/Library/Upgrade/Title: Your cards", screens[7]);
            Assert.Contains("  Canvas/MainMenu/Library/Tabs/Upgrade\n", screens[7]);
            Assert.DoesNotContain("Canvas/MainMenu/Library/Tabs/Locked", screens[7]);
            Assert.Contains(Overlay + "Box/Title: ~ The Abyss calls", screens[8]);
            Assert.Contains(Overlay + "Avatar: StreghettaPointing (alpha 1.00)", screens[8]);
            Assert.Contains(Rows + "/Text: Sink to depth 3: 1/3", screens[9]);
            Assert.DoesNotContain("Canvas/MainMenu", screens[9]);
            var account = RunEndTests.Account(player);
            Assert.Equal(0, account.GetProperty("TotalGamesRetreated").GetInt32());
            Assert.Contains(account.GetProperty("Inventories").EnumerateArray().Single(i => i.GetProperty("Key").GetString() == "GuildVault")
                .GetProperty("Slots").EnumerateArray(), s => s.GetProperty("ItemId").GetInt32() == 2008 && s.GetProperty("Quantity").GetInt32() == 3); // ITEM_TOME_PAGES
        }

        // The Crypt's floor asks for its vault reached, seven tiles laid and the vault's treasure opened: reached with four
        // corridors, the treasure refuses the click while a tile is still to lay; a fifth corridor, and it opens and clears the floor.
        [Fact]
        public void TheVaultsTreasureStaysSealedUntilTheFloorsOtherObjectivesAreMet()
        {
            using var player = new Player();
            string[] open = { "point " + RunEndTests.Treasure, "press", "release", "wait 0.5", "screen" };
            var output = Run.Start(player, "Crypt", RunEndTests.ToTheVault.SkipLast(Run.PlayCorridor(0).Length + 4).Concat(open)
                .Concat(Run.PlayCorridor(0, "Cell(Clone)[2]")).Concat(open).Concat(new[] { "wait 3", "screen" }).ToArray());
            var screens = Run.Screens(output);

            const string Floor = "Board/Dungeon/HUD/Objectives/ObjectiveWidget(Clone)";
            Assert.Contains(Floor + "[2]/Text: Tiles to lay: 1", screens[0]);
            Assert.Contains(Floor + "[3]/Text: Open Vault treasure: 0/1", screens[0]);
            Assert.Contains("DamageNumber(Clone)/Text: Sealed until the floor's other objectives are met", screens[0]);
            Assert.Contains("Objective still outstanding : LayTiles", output);
            Assert.Contains(Floor + "[3]/Text: Open Vault treasure: 1/1", screens[1]);
            Assert.Contains("DamageNumber(Clone)/Text: +20 Gold", screens[1]);
            Assert.Contains("Canvas/InGameMenu/Run/DungeonLevel/Value: 2/2", screens[2]);
        }

        [Fact]
        public void TheAbyssFilledToDepthThreeWinsARunItsLastShiftWouldHaveLost()
        {
            using var player = new Player();
            // Two corridors fill the four cells: the first row sinks, the full board sinks again, and no room leads in.
            var output = Run.Start(player, "Abyss", new[] { "screen" }.Concat(Run.PlayCorridor(turns: 1, cell: "Cell(Clone)[2]")).Append("screen")
                .Concat(Run.PlayCorridor(turns: 1)).Concat(new[] { "wait 6", "screen" }).ToArray());
            var screens = Run.Screens(output);

            Assert.Contains(Rows + "/Text: Sink to depth 3: 1/3", screens[0]);
            Assert.Contains(Rows + "[2]/Text: Tiles to lay: 2", screens[0]);
            Assert.Contains(Rows + "[2]/Text: Tiles to lay: 1", screens[1]);
            Assert.Contains("GAME MANAGER : Run ended as DEFEAT with its success conditions secured - outcome is VICTORY", output);
            Assert.Contains("Canvas/InGameMenu/Summary/Outcome/Text: Victory", screens[2]);
            Assert.Equal(0, RunEndTests.Account(player).GetProperty("TotalGamesLost").GetInt32());
        }
    }
}
