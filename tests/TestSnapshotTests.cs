using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace Tests
{
    // The test snapshots of a debug build (see RunTests for the Crypt): the pause page's panel saves the run under a
    // name and lists the dungeon's saved snapshots, from which one is loaded into the run or deleted.
    public class TestSnapshotTests
    {
        const string Panel = "Canvas/InGameMenu/Pause/TestSnapshots/";
        const string Rows = "Canvas/TestSnapshotListDialog/Panel/Rows/";

        static readonly string[] Pause = { "click Canvas/InGameMenu/Run/Pause", "wait 0.5" };

        static readonly string[] Back = { "click Canvas/InGameMenu/Pause/Back", "wait 0.5" };

        static string[] Save(string name) => Pause.Concat(new[] { "click " + Panel + "Save", "type " + name, "click Canvas/TextInputDialog/Panel/Confirm" }).ToArray();

        static Player DebugBuild()
        {
            var player = new Player();
            player.Settings["UNITY_DEBUG_BUILD"] = "1";
            return player;
        }

        static JsonDocument TestSnapshot(Player player, string name)
        {
            var file = Directory.GetFiles(Path.Combine(player.DataPath, "campaigns"), $"runSnapshotTest_crypt_*_{name}_*.json", SearchOption.AllDirectories);
            return JsonDocument.Parse(File.ReadAllText(Assert.Single(file)));
        }

        static int Turn(JsonDocument snapshot) => snapshot.RootElement.GetProperty("Context").GetProperty("GameTurnNumber").GetInt32();

        [Fact]
        public void ASnapshotSavedInARunIsLoadedFromTheListAndAnotherDeleted()
        {
            using var player = DebugBuild();
            var output = Run.Start(player, "Crypt", Save("start").Concat(Back).Concat(Run.PlayCorridor(turns: 1)).Concat(Save("corridor"))
                .Concat(new[] { "click " + Panel + "Load", "screen", "click " + Rows + "Row(Clone)[2]", "wait 1", "screen" })
                .Concat(Pause).Concat(new[] { "click " + Panel + "Load", "click " + Rows + "Row(Clone)/Delete", "click Canvas/ConfirmationDialog/Panel/Confirm", "screen" })
                .ToArray());

            // The list holds the dungeon's two snapshots, by name; the first is the one saved at the start.
            var screens = output.Split("Screen texts:");
            Assert.Contains(Rows + "Row(Clone)/Name: corridor", screens[1]);
            Assert.Contains(Rows + "Row(Clone)[2]/Name: start", screens[1]);
            Assert.Contains("Board/Dungeon/Hand/Cards/CombatSpellCard(Clone)[3]/Name: Firebolt", screens[1]);

            // Loading the one saved at the start takes the run back to its board and deck then: the corridor laid since is
            // gone, only the dealt card's stands by, and the hand holds its two first spells.
            Assert.Contains("RUN_SNAPSHOT_RESTORE : Restored run at dungeon level 1, turn 0, 2 tiles", output);
            Assert.Contains("Board/Dungeon/Table/Tiles/Corridor(Clone)/", screens[2]);
            Assert.DoesNotContain("Board/Dungeon/Table/Tiles/Corridor(Clone)[2]", screens[2]);
            Assert.Contains("Board/Dungeon/DungeonDeck/Cards/DungeonTileCard(Clone)/Name: Corridor", screens[2]);
            Assert.Contains("Board/Dungeon/Hand/Cards/CombatSpellCard(Clone)[2]/Name: Firebolt", screens[2]);
            Assert.DoesNotContain("CombatSpellCard(Clone)[3]", screens[2]);
            Assert.DoesNotContain("Canvas/MainMenu", screens[2]);
            Assert.Contains("Canvas/InGameMenu/Run/Turn/Value: 1", screens[2]);
            using (var start = TestSnapshot(player, "start"))
            using (var live = Run.Snapshot(player, "crypt"))
            {
                // The run saved on quitting is the loaded one, at the same turn and board.
                Assert.Equal(Turn(start), Turn(live));
                Assert.Equal(new[] { "crypt_start 1,0", "goal 3,3" }, Run.Tiles(live.RootElement));
                Assert.Equal("start", start.RootElement.GetProperty("TestSnapshotName").GetString());
            }

            // Deleted once confirmed: the list and the campaign folder keep only the other snapshot.
            var list = Run.LastScreen(output);
            Assert.Contains(Rows + "Row(Clone)/Name: start", list);
            Assert.DoesNotContain("Name: corridor", list);
            Assert.Empty(Directory.GetFiles(player.DataPath, "runSnapshotTest_crypt_*_corridor_*.json", SearchOption.AllDirectories));
        }

        [Fact]
        public void SavingUnderATakenNameAsksFirstAndADeclineKeepsTheSnapshotSavedBefore()
        {
            using var player = DebugBuild();
            var output = Run.Start(player, "Crypt", Save("mine").Concat(Back).Concat(Run.PlayCorridor(turns: 1)).Concat(Save("mine"))
                .Concat(new[] { "screen", "click Canvas/ConfirmationDialog/Panel/Cancel" }).ToArray());

            Assert.Contains("Canvas/ConfirmationDialog/Panel/Text: A test snapshot of that name exists. Overwrite it?", Run.LastScreen(output));
            Assert.Single(output.Split("TEST SNAPSHOT PANEL : Saved 'mine'").Skip(1));
            using var mine = TestSnapshot(player, "mine");
            Assert.Equal(new[] { "crypt_start 1,0", "goal 3,3" }, Run.Tiles(mine.RootElement));
        }

        [Fact]
        public void WithoutADebugBuildThePausePageHasNoTestSnapshots()
        {
            using var player = new Player();
            var output = Run.Start(player, "Crypt", Pause.Concat(new[] { "screen" }).ToArray());

            var screen = Run.LastScreen(output);
            Assert.Contains("Canvas/InGameMenu/Pause/SaveAndExit", screen);
            Assert.DoesNotContain(Panel, screen);
        }
    }
}
