using DungeonTiles;
using Enums;

namespace Dungeon.Connectivity
{
    // Read-only view of the board state the connectivity validator needs.
    public interface IDungeonBoardView
    {
        // The tile currently holding this room, or null when it is on no tile.
        DungeonTileController GetTileOf(DungeonTileRoom room);

        // The placed tile at a cell, or null when the cell is empty.
        DungeonTileController GetTile(GridPosition cell);

        // Open connection sides the room's tile exposes, in the room's orientation.
        TileConnectionsEnum GetOpenConnections(DungeonTileRoom room, DungeonTileController tile);

        // Whether a tile may be placed at this cell.
        bool CellAcceptsTile(GridPosition cell);
    }
}
