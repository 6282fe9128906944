using DungeonTiles;

namespace Dungeon.Connectivity
{
    /// <summary>
    /// The dungeon as it currently is: every cell answers with the tile already placed, so rooms and sides are evaluated on the
    /// arrangement of the pieces.
    /// </summary>
    public class PlacedBoardView : IDungeonBoardView
    {
        private readonly DungeonGrid _dungeonGrid;

        public PlacedBoardView(DungeonGrid dungeonGrid)
        {
            _dungeonGrid = dungeonGrid;
        }

        public DungeonTileController GetTileOf(DungeonTileRoom room)
        {
            // The controller holding a room also holds the cell the room sits on.
            return room.DungeonTileController;
        }

        public DungeonTileController GetTile(GridPosition cell)
        {
            if (!_dungeonGrid.PositionIsValid(cell))
                return null;

            return _dungeonGrid[cell];
        }

        public Enums.TileConnectionsEnum GetOpenConnections(DungeonTileRoom room, DungeonTileController tile)
        {
            // A side is open only when both the room and its tile leave it open.
            return room.OpenConnections & tile.OpenConnections;
        }

        public bool CellAcceptsTile(GridPosition cell)
        {
            // CellAcceptsTile follows the grid alone, with no placing cell to exclude.
            return _dungeonGrid.CellAcceptsTile(cell);
        }
    }
}
