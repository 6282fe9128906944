using System.Collections.Generic;
using DungeonTiles;
using UnityEngine;

namespace Dungeon
{
    /// <summary>
    /// The tiles placed on the board, external walls included. Width is the first dimension and
    /// Height the second, and indexing does no bounds check. A free cell is an empty cell of the
    /// interior (1 to Width - 2, 1 to Height - 2), the only cells that have an interaction tile;
    /// the outer ring holds the external walls and the starting row.
    /// </summary>
    public class DungeonGrid : IShiftableGrid<DungeonTileController>
    {
        private readonly DungeonTileController[,] _grid;

        public int Width { get; }
        public int Height { get; }

        public DungeonGrid(int width, int height)
        {
            _grid = new DungeonTileController[width, height];
            Width = width;
            Height = height;
        }

        public DungeonTileController this[int x, int y]
        {
            get => _grid[x, y];
            set => _grid[x, y] = value;
        }

        public DungeonTileController this[TilePosition position] => _grid[position.x, position.y];

        public DungeonTileController this[GridPosition position] => _grid[position.x, position.y];

        public GameObject GetGameObject(int x, int y)
        {
            return _grid[x, y] == null ? null : _grid[x, y].gameObject;
        }

        /// <summary>
        /// Tells the tile still at the previous cell that it now stands on the new cell, keeping
        /// its rotation; moving the grid entry is left to the caller.
        /// </summary>
        public void ChangePositionPosition(int previousX, int previousY, int newX, int NewY)
        {
            DungeonTileController tile = _grid[previousX, previousY];
            tile.SetGridPosition(new TilePosition(newX, NewY, tile.Position.Rotation));
        }

        public bool PositionIsValid(TilePosition position)
        {
            return PositionIsValid(position.x, position.y);
        }

        public bool PositionIsValid(GridPosition position)
        {
            return PositionIsValid(position.x, position.y);
        }

        public bool CellAcceptsTile(GridPosition position)
        {
            return IsInterior(position.x, position.y) && _grid[position.x, position.y] == null;
        }

        public bool HasFreeTiles()
        {
            for (int y = 1; y < Height - 1; y++)
            {
                if (RowHasFreeTile(y)) return true;
            }

            return false;
        }

        public bool RowHasFreeTile(int row)
        {
            for (int x = 1; x < Width - 1; x++)
            {
                if (_grid[x, row] == null) return true;
            }

            return false;
        }

        /// <summary>
        /// The free cell closest to the given cell, which may lie off the board; on a tie the
        /// lowest x, then the lowest y, wins. The rotation of the given position is kept.
        /// </summary>
        public bool TryFindNearestFreeTilePosition(TilePosition from, out TilePosition nearest)
        {
            nearest = from;
            int bestDistance = int.MaxValue;
            for (int x = 1; x < Width - 1; x++)
            {
                for (int y = 1; y < Height - 1; y++)
                {
                    if (_grid[x, y] != null) continue;

                    int dx = x - from.x;
                    int dy = y - from.y;
                    int distance = dx * dx + dy * dy;
                    if (distance >= bestDistance) continue;

                    bestDistance = distance;
                    nearest = new TilePosition(x, y, from.Rotation);
                }
            }

            return bestDistance != int.MaxValue;
        }

        /// <summary>
        /// Callers test the position first; this does no bounds check.
        /// </summary>
        public bool PositionContainsExternalWall(TilePosition position)
        {
            DungeonTileController tile = _grid[position.x, position.y];
            return tile != null && tile.IsExternalWall;
        }

        /// <summary>
        /// Every tile on the board, external walls included, column by column.
        /// </summary>
        public IEnumerable<DungeonTileController> GetAllTiles()
        {
            for (int x = 0; x < Width; x++)
            {
                for (int y = 0; y < Height; y++)
                {
                    if (_grid[x, y] != null) yield return _grid[x, y];
                }
            }
        }

        public IEnumerable<DungeonTileRoom> GetAllTileRooms()
        {
            foreach (DungeonTileController tile in GetAllTiles())
            {
                foreach (DungeonTileRoom room in tile.GetRoomArray())
                {
                    if (room != null) yield return room;
                }
            }
        }

        /// <summary>
        /// The placed tiles, external walls left out.
        /// </summary>
        public int GetOccupiedTileCount()
        {
            int count = 0;
            foreach (DungeonTileController tile in GetAllTiles())
            {
                if (!tile.IsExternalWall) count++;
            }

            return count;
        }

        public List<DungeonTileController> GetTilesWithComponent<T>()
        {
            List<DungeonTileController> tiles = new List<DungeonTileController>();
            foreach (DungeonTileController tile in GetAllTiles())
            {
                if (tile.TryGetComponent(out T _)) tiles.Add(tile);
            }

            return tiles;
        }

        private bool PositionIsValid(int x, int y)
        {
            return x >= 0 && x < Width && y >= 0 && y < Height;
        }

        private bool IsInterior(int x, int y)
        {
            return x >= 1 && x < Width - 1 && y >= 1 && y < Height - 1;
        }
    }
}
