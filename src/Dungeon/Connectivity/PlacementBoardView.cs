/*
 * Answers board questions as if the placing tile already sat in its cell. The constructor records
 * the placing tile's rooms and reads the connection filter mask at the tile's position once, so
 * that mask is not updated if the tile later moves, while IsPlacingCell reads the current position
 * on every call. GetTile and GetTileOf route that cell and those rooms to the placing tile.
 * GetOpenConnections gives those rooms their rotated base openings clipped by the mask, and
 * GetFreeCellConnections exposes the filter of any cell.
 */
using System.Collections.Generic;
using DungeonTiles;

namespace Dungeon.Connectivity
{
    /// <summary>
    /// The dungeon with a hypothetical tile on the board: the placing cell shows the rotated tile, with the openings of its
    /// rooms clipped by the connection filter of that cell; the other rooms also open through their closed doors.
    /// </summary>
    public class PlacementBoardView : IDungeonBoardView
    {
        private readonly DungeonGrid _dungeonGrid;
        private readonly DungeonTileController _placingTile;
        /// <summary>
        /// Indexed [x, y] with grid coordinates, one filter per cell.
        /// </summary>
        private readonly TileConnectionFilter[,] _connectionFilterGrid;
        private readonly Enums.TileConnectionsEnum _placingCellConnectionMask;
        /// <summary>
        /// Rooms of the placing tile, used to tell them apart from rooms already on the board; null
        /// slots are left out.
        /// </summary>
        private readonly HashSet<DungeonTileRoom> _placingRooms = new HashSet<DungeonTileRoom>();

        public PlacementBoardView(DungeonGrid dungeonGrid, DungeonTileController placingTile, TileConnectionFilter[,] connectionFilterGrid)
        {
            _dungeonGrid = dungeonGrid;
            _placingTile = placingTile;
            _connectionFilterGrid = connectionFilterGrid;

            TilePosition position = placingTile.Position;
            _placingCellConnectionMask = connectionFilterGrid[position.x, position.y].AllowedConnectionMask;

            DungeonTileRoom[] rooms = placingTile.GetRoomArray();
            for (int i = 0; i < rooms.Length; i++)
            {
                DungeonTileRoom room = rooms[i];
                if (room != null)
                    _placingRooms.Add(room);
            }
        }

        public DungeonTileController GetTileOf(DungeonTileRoom room)
        {
            if (_placingRooms.Contains(room))
                return _placingTile;

            return room.DungeonTileController;
        }

        public DungeonTileController GetTile(GridPosition cell)
        {
            // Checked before the grid, so the placing tile hides whatever the grid holds in that
            // cell.
            if (IsPlacingCell(cell))
                return _placingTile;

            if (!_dungeonGrid.PositionIsValid(cell))
                return null;

            return _dungeonGrid[cell];
        }

        public Enums.TileConnectionsEnum GetOpenConnections(DungeonTileRoom room, DungeonTileController tile)
        {
            if (_placingRooms.Contains(room))
            {
                // The tile parameter is ignored here: the room's base openings are turned to the
                // tile's current rotation, then limited to what the cell's filter allows.
                return Helpers.ConnectionHelper.FromRelativeToAbsolute(room.BaseOpenConnections, _placingTile.Position.Rotation) & _placingCellConnectionMask;
            }

            // & binds tighter than |, so this is the openings open on both room and tile plus
            // those closed only by a door, which lets walks pass closed doors.
            return room.OpenConnections & tile.OpenConnections | room.ClosedConnections & tile.DoorClosedConnections;
        }

        public bool CellAcceptsTile(GridPosition cell)
        {
            // The placing cell counts as taken, so it is never reported as a free cell.
            return !IsPlacingCell(cell) && _dungeonGrid.CellAcceptsTile(cell);
        }

        public Enums.TileConnectionsEnum GetFreeCellConnections(GridPosition cell)
        {
            return _connectionFilterGrid[cell.x, cell.y].AllowedConnectionMask;
        }
        private bool IsPlacingCell(GridPosition cell)
        {
            TilePosition position = _placingTile.Position;
            // Only x and y are compared; rotation plays no part.
            return cell.x == position.x && cell.y == position.y;
        }
    }
}
