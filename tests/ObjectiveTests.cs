using System.Linq;
using Xunit;

namespace Tests
{
    // The dungeons' success conditions (see RunEndTests for the floors and shifts): run-long objectives on the HUD's top
    // rows which, once all achieved, make the run a victory however it ends. The Crypt asks for its first floor cleared,
    // a goblin slain and a chest opened; the Abyss for depth 3 and its four cells filled.
    public class ObjectiveTests
    {
        const string Rows = "Board/Dungeon/HUD/Objectives/SuccessConditionWidget(Clone)";
        const string Corridor = "Board/Dungeon/Table/Tiles/Corridor(Clone)";
        const string Pause = "click Canvas/InGameMenu/Run/Pause";

        static string[] Click(string path) => new[] { "point " + path, "press", "release", "wait 1" };

        [Fact]
        public void TheCryptsConditionsCountOnTheHudAndOnceAllMetLeavingTheRunIsAVictory()
        {
            using var player = new Player();
            var output = Run.Start(player, "Crypt", new[] { "screen", Pause, "wait 0.5", "screen", "click Canvas/InGameMenu/Pause/Back", "wait 0.5" }
                .Concat(Run.PlayCorridor(turns: 1)).Concat(Click(Corridor + "/Alcove/Spawner/EncounterPickable(Clone)"))
                .Concat(Click(Corridor + "/Hall/Spawner/EncounterCombat(Clone)")).Concat(new[] { "click Board/Dungeon/HUD/CombatPanel/Buttons/Engage", "wait 1", "screen" })
                .Concat(RunEndTests.ToTheVault.Skip(Run.PlayCorridor(1).Length)).Concat(new[] { Pause, "wait 0.5", "screen", "click Canvas/InGameMenu/Pause/Leave", "wait 1", "screen" })
                .ToArray());
            var screens = Run.Screens(output);

            Assert.Contains(Rows + "/Text: Floors cleared: 0/1", screens[0]);
            Assert.Contains(Rows + "[2]/Text: Slay Goblin: 0/1", screens[0]);
            Assert.Contains(Rows + "[3]/Text: Open Chest: 0/1", screens[0]);
            Assert.Contains("Board/Dungeon/HUD/Objectives/ObjectiveWidget(Clone)/Text: Reach the vault", screens[0]);
            Assert.Contains("Canvas/InGameMenu/Pause/Leave/Label: Leave the dungeon", screens[1]);
            Assert.Contains(Rows + "[2]/Text: Slay Goblin: 1/1", screens[2]);
            Assert.Contains(Rows + "[3]/Text: Open Chest: 1/1", screens[2]);
            Assert.Contains(Rows + "/Text: Floors cleared: 0/1", screens[2]);
            // On the second floor every condition is met: the HUD announced it, and leaving now wins the run.
            Assert.Contains(Rows + "/Text: Floors cleared: 1/1", screens[3]);
            Assert.Contains("Board/Dungeon/HUD/Announcements/Announcement(Clone)[2]/Text: Success secured: the run is won", screens[3]);
            Assert.Contains("Canvas/InGameMenu/Pause/Leave/Label: Leave in victory", screens[3]);
            Assert.Contains("Canvas/InGameMenu/Summary/Outcome/Text: Victory", screens[4]);
            Assert.Equal(0, RunEndTests.Account(player).GetProperty("TotalGamesRetreated").GetInt32());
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
