using System.Collections.Generic;
using DungeonTiles;
using Enums;
using Helpers;
using UnityEngine;

namespace Dungeon
{
    /// <summary>
    /// Spawns the grid walls, the walls standing between two cells of the board. A wall of cell
    /// (x, y) is pivoted on the north-west corner of that cell and runs one cell long: rotation N
    /// along the north side of the cell, E along its west side (S and W, a half and three quarter
    /// turns further, along the north side of (x - 1, y) and the west side of (x, y + 1)). The
    /// wall closes the side on both cells it separates, through their connection filters.
    /// </summary>
    public class DungeonGridWallController : MonoBehaviour
    {
        [SerializeField] private GameObject _gridWallPrefab;

        private DungeonGrid _dungeonGrid;
        private TileConnectionFilter[,] _connectionFilterGrid;
        private List<GameObject> _spawnedPrefabs;
        private Transform _container;
        private GameObjectGrid _wallGrid;

        /// <summary>
        /// One wall per cell, indexed like the dungeon grid.
        /// </summary>
        public GameObjectGrid WallGrid => _wallGrid;

        /// <summary>
        /// Walls are spawned under the container and added to the spawned list, so they are
        /// despawned with the board. A new, empty wall grid is made for every board.
        /// </summary>
        public void Initialize(DungeonGrid dungeonGrid, TileConnectionFilter[,] connectionFilterGrid,
            List<GameObject> spawnedPrefabs, Transform container, int gridSizeX, int gridSizeY)
        {
            _dungeonGrid = dungeonGrid;
            _connectionFilterGrid = connectionFilterGrid;
            _spawnedPrefabs = spawnedPrefabs;
            _container = container;
            _wallGrid = new GameObjectGrid(new GameObject[gridSizeX, gridSizeY]);
        }

        public void BuildGridWalls(DungeonDefinition dungeonDefinition)
        {
            foreach (DungeonGridWallSource gridWallSource in dungeonDefinition.GridWallSourceList)
            {
                SpawnGridWall(gridWallSource);
            }
        }

        public GameObject SpawnGridWall(DungeonGridWallSource gridWallSource)
        {
            // Placed in the container's local space, like the interaction grid tiles beside it.
            GameObject gridWall = Instantiate(_gridWallPrefab, _container, false);
            TilePosition position = new TilePosition(gridWallSource.X, gridWallSource.Y, gridWallSource.Rotation);
            gridWall.transform.SetLocalPositionAndRotation(ConversionHelper.GridWallPositionToLocalPosition(position),
                ConversionHelper.RotationEnumToRotation(gridWallSource.Rotation));

            _spawnedPrefabs.Add(gridWall);
            _wallGrid[gridWallSource.X, gridWallSource.Y] = gridWall;
            BlockSides(gridWallSource.X, gridWallSource.Y, gridWallSource.Rotation);
            return gridWall;
        }

        private void BlockSides(int x, int y, TileRotationEnum rotation)
        {
            const TileConnectionsEnum north = TileConnectionsEnum.N1 | TileConnectionsEnum.N2;
            const TileConnectionsEnum east = TileConnectionsEnum.E1 | TileConnectionsEnum.E2;
            const TileConnectionsEnum south = TileConnectionsEnum.S1 | TileConnectionsEnum.S2;
            const TileConnectionsEnum west = TileConnectionsEnum.O1 | TileConnectionsEnum.O2;

            switch (rotation)
            {
                case TileRotationEnum.N:
                    BlockSide(x, y, north);
                    BlockSide(x, y + 1, south);
                    break;
                case TileRotationEnum.E:
                    BlockSide(x, y, west);
                    BlockSide(x - 1, y, east);
                    break;
                case TileRotationEnum.S:
                    BlockSide(x - 1, y, north);
                    BlockSide(x - 1, y + 1, south);
                    break;
                case TileRotationEnum.W:
                    BlockSide(x, y + 1, west);
                    BlockSide(x - 1, y + 1, east);
                    break;
            }
        }

        /// <summary>
        /// A tile already on the cell, as after a refill, takes the narrowed filter at once; a
        /// tile placed later takes it when it is placed.
        /// </summary>
        private void BlockSide(int x, int y, TileConnectionsEnum side)
        {
            if (!_dungeonGrid.PositionIsValid(new GridPosition(x, y))) return;

            TileConnectionFilter filter = _connectionFilterGrid[x, y];
            filter.AddBlockedConnectionMask(side);
            if (_dungeonGrid[x, y] != null)
            {
                filter.ApplyRoomConnectionMask(_dungeonGrid[x, y]);
            }
        }
    }
}
