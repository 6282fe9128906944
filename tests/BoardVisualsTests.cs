using System.Linq;
using Xunit;

namespace Tests
{
    // The board's feedback visuals, read from the renderers the screen lists as lit or coloured and from the texts of the
    // played card: the cell a dragged tile card would land on, the placing tile's connection markers, the explored rooms'
    // light and the played card going away.
    public class BoardVisualsTests
    {
        const string Grid = "Board/Dungeon/Table/InteractionGrid/";
        const string Tiles = "Board/Dungeon/Table/Tiles/";
        const string Card = "Board/Dungeon/DungeonDeck/Cards/DungeonTileCard(Clone)/";
        const string Green = "colour 0.05 1.20 0.15 1.00";
        const string Red = "colour 1.40 0.05 0.05 1.00";

        [Fact]
        public void TheCellUnderADraggedTileCardIsHighlightedAndThePlayedCardFadesThenGoes()
        {
            using var player = new Player();
            var screens = Run.Screens(Run.Start(player, "Crypt", "point " + Card.TrimEnd('/'), "press", "point " + Grid + "Cell(Clone)[4]",
                "wait 0.1", "screen", "point " + Grid + "Cell(Clone)", "release", "screen", "wait 0.6", "screen"));

            Assert.Contains(Grid + "Cell(Clone)[4]/Highlight: layers 129", screens[0]);
            Assert.Contains(Card + "Description: A corridor", screens[0]);
            // Dropped on the first cell: the highlight leaves, the card shows its name alone for a while, then is gone.
            Assert.DoesNotContain("Highlight: layers", screens[1]);
            Assert.Contains(Card + "Name: Corridor", screens[1]);
            Assert.DoesNotContain(Card + "Description", screens[1]);
            Assert.DoesNotContain(Card + "Name", screens[2]);
        }

        // A second corridor placed east of the first walls up the first's north-west opening and meets its north-east one.
        [Fact]
        public void APlacingTileShowsItsConnectionsAndThoseOfItsNeighboursUntilItIsConfirmed()
        {
            using var player = new Player();
            var screens = Run.Screens(Run.Start(player, "Crypt", Run.PlayCorridor(turns: 1).Concat(new[]
            {
                "screen", "point " + Card.TrimEnd('/'), "press", "point " + Grid + "Cell(Clone)[4]", "release", "wait 0.5", "screen",
                "key Enter", "wait 1", "screen",
            }).ToArray()));

            // The first corridor's hall and alcove are explored and lit; its cell, behind a door, is not.
            Assert.Contains(Tiles + "Corridor(Clone)/Hall/Render: layers 3", screens[0]);
            Assert.Contains(Tiles + "Corridor(Clone)/Alcove/Render: layers 3", screens[0]);
            Assert.DoesNotContain("Cell/Render", screens[0]);
            Assert.DoesNotContain("Markers", screens[0]);
            Assert.Contains(Tiles + "Corridor(Clone)[2]/Markers/O1: layers 1, " + Green, screens[1]);
            Assert.Contains(Tiles + "Corridor(Clone)[2]/Markers/N1: layers 1, " + Green, screens[1]);
            Assert.Contains(Tiles + "Corridor(Clone)/Markers/N1: layers 1, " + Red, screens[1]);
            Assert.Contains(Tiles + "Corridor(Clone)/Markers/N2: layers 1, " + Green, screens[1]);
            Assert.DoesNotContain(Tiles + "Corridor(Clone)/Markers/E1", screens[1]);
            Assert.DoesNotContain("Markers", screens[2]);
            Assert.Contains(Tiles + "Corridor(Clone)/Hall/Render: layers 3", screens[2]);
        }

        // The models the board builds and moves, read with `inspect`: the dragged tile card tilts and, played, drops its cost,
        // and the action points it brings pulse on the HUD;
        // the placed corridor's floors come from the tileset (one of two) and its hall's lamp lights with the room; the
        // external wall swaps its placeholder for the tileset's model; the vault's loot bag spins and bobs, the spikes lie
        // askew, the goblin's label stays upright on the turned tile; a dungeon spell held over the tile lifts and shakes it;
        // the opened chest turns its cover and its glow goes with the encounter; the slain goblin plays its death.
        [Fact]
        public void TheBoardsModelsAreBuiltFromTheTilesetAndMoveAsTheGameGoes()
        {
            using var player = new Player();
            const string Goblin = Tiles + "Corridor(Clone)/Hall/Spawner/EncounterCombat(Clone)";
            const string Chest = Tiles + "Corridor(Clone)/Alcove/Spawner/EncounterPickable(Clone)";
            const string Bag = Tiles + "Goal(Clone)/Vault/Loot/EncounterPickable(Clone)/LootBag(Clone)/LootBagModel(Clone)/Bag";
            var output = CardPlayTests.Start(player, 1008, new[]
            {
                "point " + Card.TrimEnd('/'), "press", "point " + Grid + "Cell(Clone)", "inspect " + Card.TrimEnd('/'), "release", "inspect " + Card + "Cost",
                "wait 0.5", "press", "release", "wait 0.5", "key Enter", "wait 0.25", "inspect Board/Dungeon/HUD/ActionPoints", "wait 0.75", "screen",
                "inspect " + Tiles + "ExternalWall(Clone)/ExternalWallModel(Clone)", "inspect " + Tiles + "ExternalWall(Clone)/Placeholder",
                "inspect " + Bag, "wait 0.5", "inspect " + Bag,
                "inspect " + Tiles + "Corridor(Clone)/Cell/Spawner/EncounterTrap(Clone)/Spikes(Clone)/SpikesModel(Clone)/Spikes",
                "inspect " + Goblin + "/Goblin(Clone)/GoblinModel(Clone)/Label",
                "point " + Run.Key("DungeonSpellCard(Clone)"), "press", "point " + Grid + "Cell(Clone)", "wait 0.5", "inspect " + Tiles + "Corridor(Clone)",
                "point Board/Dungeon/PlayArea", "wait 0.5", "inspect " + Tiles + "Corridor(Clone)", "release", "wait 1",
                "point " + Chest, "press", "release", "wait 0.2", "inspect " + Chest + "/Chest(Clone)/ChestModel(Clone)/Cover",
                "inspect " + Chest + "/Chest(Clone)/ChestModel(Clone)/Glow", "wait 1",
                "point " + Goblin, "press", "release", "wait 1", "click Board/Dungeon/HUD/CombatPanel/Buttons/Engage", "wait 2",
            });
            string Where(string path) => output.Split('\n').First(l => l.StartsWith(path + ": position") || l.StartsWith("No active object at " + path));

            Assert.DoesNotContain("rotation 0.0 0.0 0.0", Where(Card.TrimEnd('/')));
            Assert.StartsWith("No active object", Where(Card + "Cost"));
            Assert.DoesNotContain("scale 1.00 1.00 1.00", Where("Board/Dungeon/HUD/ActionPoints"));
            var screen = Run.Screens(output)[0];
            Assert.Contains(Tiles + "Corridor(Clone)/Hall/Lamp: light", screen);
            Assert.Matches(@"Corridor\(Clone\)/Hall/Render/Floor/Floor(Flagstones|Cobbles)\(Clone\): layers 3", screen);
            Assert.DoesNotContain("Cell/Lamp", screen);
            Assert.Contains(": position", Where(Tiles + "ExternalWall(Clone)/ExternalWallModel(Clone)"));
            Assert.StartsWith("No active object", Where(Tiles + "ExternalWall(Clone)/Placeholder"));
            var bag = output.Split('\n').Where(l => l.StartsWith(Bag)).ToArray();
            Assert.Equal(2, bag.Length);
            Assert.NotEqual(bag[0], bag[1]);
            Assert.DoesNotContain("position 0.00 0.00 0.00, rotation 0.0 0.0 0.0", Where(Tiles + "Corridor(Clone)/Cell/Spawner/EncounterTrap(Clone)/Spikes(Clone)/SpikesModel(Clone)/Spikes"));
            Assert.Contains("rotation 0.0 270.0 0.0", Where(Goblin + "/Goblin(Clone)/GoblinModel(Clone)/Label"));
            var tile = output.Split('\n').Where(l => l.StartsWith(Tiles + "Corridor(Clone): position")).ToArray();
            Assert.Matches(@"position [\d.]+ 0\.3\d ", tile[0]);
            Assert.Contains("position 5.00 0.0", tile[1]);
            Assert.DoesNotContain("rotation 0.0 0.0 0.0", Where(Chest + "/Chest(Clone)/ChestModel(Clone)/Cover"));
            Assert.StartsWith("No active object", Where(Chest + "/Chest(Clone)/ChestModel(Clone)/Glow"));
            Assert.Contains("Spawned Game Event 'Vanish'", output);
            Assert.DoesNotContain("Animator component not found", output);
            Assert.DoesNotContain("component not found on GameObject", output);
        }
    }
}
