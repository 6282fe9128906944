using System.Linq;
using Xunit;
using static Tests.Run;

namespace Tests
{
    // Side walls (DungeonStructureProcessor): a placed tile's open side that faces a closed side, a door or a grid wall
    // is walled up with the tileset's wall, under its room's Render. Facing walls are linked when the board is built or
    // restored, so Wall hammer knocks both down; a wall facing the grid wall is definitive and refuses it. The first
    // corridor, at (1, 1) turned a quarter, has its hall's north side (HallNorthSide) open east.
    public class SideWallTests
    {
        const string Tiles = "Board/Dungeon/Table/Tiles/";
        const string Wall = "/Hall/Render/SideWall(Clone)";
        const string Cells = "Board/Dungeon/Table/InteractionGrid/";

        // A door summoned on the first corridor's east side; a second corridor east of it, turned thrice, has its hall's
        // north-west side walled up against that door. The door opened, the run saved and continued, the first corridor's
        // side is walled up too, against the second's wall, and the two are linked: the hammer on one knocks down both.
        [Fact]
        public void TheHammerKnocksDownAWallAndTheFacingWallLinkedToIt()
        {
            using var player = new Player();
            var output = Run.OpenHub("Decline", player, Run.Account.TrimEnd('}') + ", \"UnlockedCardIds\": [1007, 1008], " +
                "\"PlayerDecks\": [{\"Name\": \"ADVENTURER_default\", \"HeroId\": 1, \"CardIdSet\": [1007, 1008]}]}",
                new[] { "wait 1", "click Canvas/MainMenu/Hub/Crypt/New/Explore", "wait 1" }
                .Concat(Run.PlayCorridor(turns: 1))
                .Concat(Drag("DungeonSpellCard(Clone)[2]", Cells + "Cell(Clone)")).Concat(Click(Tiles + "Corridor(Clone)/HallNorthSide"))
                .Concat(Run.PlayCorridor(turns: 3, cell: "Cell(Clone)[4]"))
                .Concat(new[] { "inspect " + Tiles + "Corridor(Clone)" + Wall, "inspect " + Tiles + "Corridor(Clone)[2]" + Wall })
                .Concat(Click(Tiles + "Corridor(Clone)/Hall/EncounterDoor(Clone)"))
                .Concat(new[] { "click Canvas/InGameMenu/Run/Pause", "wait 0.5", "click Canvas/InGameMenu/Pause/SaveAndExit", "wait 1",
                    "click Canvas/MainMenu/Hub/Crypt/Saved/Continue", "wait 2",
                    "inspect " + Tiles + "Corridor(Clone)" + Wall, "inspect " + Tiles + "Corridor(Clone)[2]" + Wall })
                .Concat(Drag("DungeonSpellCard(Clone)", Cells + "Cell(Clone)")).Concat(Click(Tiles + "Corridor(Clone)" + Wall))
                .Concat(new[] { "screen", "inspect " + Tiles + "Corridor(Clone)" + Wall, "inspect " + Tiles + "Corridor(Clone)[2]" + Wall }).ToArray());

            var inspected = output.Split('\n').Where(l => l.Contains(Wall) && (l.StartsWith(Tiles) || l.StartsWith("No active object"))).ToArray();
            Assert.Equal(new[] { false, true, true, true, false, false }, inspected.Select(l => l.Contains(": position")));
            Assert.Contains("GAME EVENT MANAGER : Spawned Game Event 'OpenDoor'", output);
            Assert.Contains("Opening side wall for connection E:N1 => E1", output);
            Assert.Contains("Opening side wall for connection W:N2 => O2", output);
            Assert.Contains("Board/Dungeon/HUD/ActionPoints/Value: 0/1", Run.LastScreen(output));
        }

        // A corridor at (2, 3) opens north onto the grid wall: both its north sides are walled up for good. While the hammer
        // chooses they are not highlighted (the cell walls are), and a click on one leaves it standing and the card unplayed.
        [Fact]
        public void AWallFacingTheGridWallRefusesTheHammer()
        {
            using var player = new Player();
            var output = CardPlayTests.Start(player, 1008, Run.PlayCorridor(turns: 0, cell: "Cell(Clone)[6]").Concat(Run.PlayCorridor(turns: 1))
                .Concat(Drag("DungeonSpellCard(Clone)", Cells + "Cell(Clone)")).Concat(Click(Tiles + "Corridor(Clone)" + Wall))
                .Concat(new[] { "screen", "inspect " + Tiles + "Corridor(Clone)" + Wall, "inspect " + Tiles + "Corridor(Clone)" + Wall + "[2]" }).ToArray());

            var screen = Run.LastScreen(output);
            Assert.Contains(Tiles + "Corridor(Clone)/CellWall/Render: layers 65", screen);
            Assert.DoesNotContain("SideWall(Clone)/Render: layers 65", screen);
            Assert.Contains("Board/Dungeon/HUD/TileInteractionPanel/Text: Choose the target", screen);
            Assert.Contains("Board/Dungeon/HUD/ActionPoints/Value: 1/1", screen);
            Assert.Contains(Tiles + "Corridor(Clone)" + Wall + "[2]: position 2.50 0.00 5.00", output);
            Assert.Contains(Tiles + "Corridor(Clone)" + Wall + ": position -2.50 0.00 5.00", output);
        }
    }
}
