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
    }
}
