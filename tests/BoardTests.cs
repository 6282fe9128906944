using System.Linq;
using Xunit;

namespace Tests
{
    // The dungeon board as a run builds, explores and shifts it (see RunTests for the Crypt and the corridor). The
    // Abyss is an infinite dungeon 3 cells wide and 5 deep: its start tile stands at (1, 0), a corridor at (1, 3), and
    // filling its first row sinks the dungeon one row.
    public class BoardTests
    {
        [Fact]
        public void BuiltBoardHoldsTheSetupBoardsTilesAndWallsTheOuterRing()
        {
            using var player = new Player();
            var output = Run.Start(player, "Abyss", "click Canvas/InGameMenu/Run/Pause", "wait 0.5",
                "click Canvas/InGameMenu/Pause/SaveAndExit", "wait 1");

            Assert.Contains("DUNGEON BUILDER : DungeonBoard size 3,5", output);
            using var snapshot = Run.Snapshot(player, "abyss");
            Assert.Equal(new[] { "abyss_start 1,0", "corridor 1,3" }, Run.Tiles(snapshot.RootElement));
            // Leaving takes the whole board down: the 3 interaction cells of the inner 1 x 3, the 10 external walls of
            // the west and east columns (an infinite dungeon has no north wall, and the start tile holds the south
            // ring), the 2 tiles, and the tile the dealt corridor card holds.
            Assert.Contains("DungeonBoardController : Despawning 16 objects", output);
        }

        [Fact]
        public void ExplorationReachesTheRoomsJoinedByOpeningsAndStopsAtWalls()
        {
            using var player = new Player();
            Run.Start(player, "Crypt", Run.PlayCorridor(turns: 1));

            using var snapshot = Run.Snapshot(player, "crypt");
            var root = snapshot.RootElement;
            // The entrance opens north onto the hall, which now opens south; the alcove and the niche hang on the hall; the cell
            // is walled off from both and opens north onto an empty cell; the vault is far off.
            Assert.Equal(new[] { true }, Explored(root, "crypt_start"));
            Assert.Equal(new[] { true, true, false, true }, Explored(root, "corridor"));
            Assert.Equal(new[] { false }, Explored(root, "goal"));
        }

        [Fact]
        public void SouthShiftMovesEveryTileDownOneRow()
        {
            using var player = new Player();
            var output = Run.Start(player, "Abyss", Run.PlayCorridor(turns: 1).Concat(new[] { "wait 3" }).ToArray());

            Assert.Contains("PLACEMENT CONTROLLER : New position (1, 1, N) first time True", output);
            Assert.Contains("STATE OBJECTIVES CHECK : All objectives achieved, transitioning to Victory state", output);
            using var snapshot = Run.Snapshot(player, "abyss");
            var root = snapshot.RootElement;
            Assert.Equal(2, root.GetProperty("Context").GetProperty("DungeonShiftCount").GetInt32());
            // The start tile left the board from row 0; the placed corridor went from row 1 to 0, the one from row 3
            // to 2, and a new one came in on row 3.
            Assert.Equal(new[] { "corridor 1,0", "corridor 1,2", "corridor 1,3" }, Run.Tiles(root));
            Assert.True(Run.Tile(root, "corridor").GetProperty("Explored").GetBoolean());
        }

        static bool[] Explored(System.Text.Json.JsonElement root, string key) =>
            Run.Tile(root, key).GetProperty("Rooms").EnumerateArray().Select(r => r.GetProperty("Explored").GetBoolean()).ToArray();
    }
}
