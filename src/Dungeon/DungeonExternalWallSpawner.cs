using System.Collections.Generic;
using DungeonTiles;
using Enums;
using Helpers;
using UnityEngine;

namespace Dungeon
{
    /// <summary>
    /// Fills the empty cells of the board's outer ring with external walls: tiles whose
    /// DungeonTileController is marked as an external wall, placed in the dungeon grid like any
    /// tile. The wall prefab is modelled as the north wall and the corner prefab as the north-west
    /// corner; the other sides are quarter turns of them (E 90, S 180, W 270 degrees). An infinite
    /// dungeon has no north wall: its rows come in from the north when the board shifts south.
    /// </summary>
    public class DungeonExternalWallSpawner : MonoBehaviour
    {
        [SerializeField] private GameObject _externalWallPrefab;
        [SerializeField] private GameObject _externalWallCornerPrefab;

        private DungeonGrid _dungeonGrid;
        private List<GameObject> _spawnedPrefabs;
        private Transform _container;
        private int _gridSizeX;
        private int _gridSizeY;

        /// <summary>
        /// Walls are spawned under the container, the tile container, and added to the spawned
        /// list, so they are despawned with the board.
        /// </summary>
        public void Initialize(DungeonGrid dungeonGrid, List<GameObject> spawnedPrefabs, Transform container,
            int gridSizeX, int gridSizeY)
        {
            _dungeonGrid = dungeonGrid;
            _spawnedPrefabs = spawnedPrefabs;
            _container = container;
            _gridSizeX = gridSizeX;
            _gridSizeY = gridSizeY;
        }

        public void BuildExternalWalls(DungeonDefinition dungeonDefinition)
        {
            BuildExternalWalls(dungeonDefinition.GameMode);
        }

        /// <summary>
        /// Runs once the tiles are on the board, so cells of the ring holding a tile keep it. A
        /// corner piece goes only where the ring cell beside it along the southern or northern row
        /// is empty, as DungeonBoardController.FillStartingZone does after a shift; otherwise the
        /// side wall of the column fills the corner.
        /// </summary>
        public void BuildExternalWalls(GameModeEnum gameMode)
        {
            if (_dungeonGrid[1, 0] == null) SpawnExternalWallCorner_SW();
            if (_dungeonGrid[_gridSizeX - 2, 0] == null) SpawnExternalWallCorner_SE();

            if (gameMode != GameModeEnum.INFINITE)
            {
                if (_dungeonGrid[1, _gridSizeY - 1] == null)
                    SpawnExternalWall(_externalWallCornerPrefab, 0, _gridSizeY - 1, TileRotationEnum.N);
                if (_dungeonGrid[_gridSizeX - 2, _gridSizeY - 1] == null)
                    SpawnExternalWall(_externalWallCornerPrefab, _gridSizeX - 1, _gridSizeY - 1, TileRotationEnum.E);
                SpawnExternalWallRow(_gridSizeY - 1, TileRotationEnum.N);
            }

            SpawnExternalWall_S();
            SpawnExternalWall_W();
            SpawnExternalWall_E();
        }

        /// <summary>
        /// The corner cell is expected to be empty; null when it is not.
        /// </summary>
        public GameObject SpawnExternalWallCorner_SW()
        {
            return SpawnExternalWall(_externalWallCornerPrefab, 0, 0, TileRotationEnum.W);
        }

        public GameObject SpawnExternalWallCorner_SE()
        {
            return SpawnExternalWall(_externalWallCornerPrefab, _gridSizeX - 1, 0, TileRotationEnum.S);
        }

        /// <summary>
        /// Fills the empty cells of the southern row between the corners.
        /// </summary>
        public List<GameObject> SpawnExternalWall_S()
        {
            return SpawnExternalWallRow(0, TileRotationEnum.S);
        }

        /// <summary>
        /// Fills the empty cells of the western column, corners included.
        /// </summary>
        public List<GameObject> SpawnExternalWall_W()
        {
            return SpawnExternalWallColumn(0, TileRotationEnum.W);
        }

        /// <summary>
        /// Fills the empty cells of the eastern column, corners included.
        /// </summary>
        public List<GameObject> SpawnExternalWall_E()
        {
            return SpawnExternalWallColumn(_gridSizeX - 1, TileRotationEnum.E);
        }

        private List<GameObject> SpawnExternalWallRow(int y, TileRotationEnum side)
        {
            List<GameObject> walls = new List<GameObject>();
            for (int x = 1; x < _gridSizeX - 1; x++)
            {
                GameObject wall = SpawnExternalWall(_externalWallPrefab, x, y, side);
                if (wall != null) walls.Add(wall);
            }

            return walls;
        }

        private List<GameObject> SpawnExternalWallColumn(int x, TileRotationEnum side)
        {
            List<GameObject> walls = new List<GameObject>();
            for (int y = 0; y < _gridSizeY; y++)
            {
                GameObject wall = SpawnExternalWall(_externalWallPrefab, x, y, side);
                if (wall != null) walls.Add(wall);
            }

            return walls;
        }

        /// <summary>
        /// Places a wall on an empty cell, the way the board places tiles; returns null and spawns
        /// nothing on an occupied cell.
        /// </summary>
        private GameObject SpawnExternalWall(GameObject prefab, int x, int y, TileRotationEnum rotation)
        {
            if (_dungeonGrid[x, y] != null) return null;

            GameObject wall = Instantiate(prefab, _container, false);
            TilePosition position = new TilePosition(x, y, rotation);
            wall.transform.SetLocalPositionAndRotation(ConversionHelper.TilePositionToLocalPosition(position),
                ConversionHelper.RotationEnumToRotation(rotation));

            DungeonTileController wallController = wall.GetComponent<DungeonTileController>();
            wallController.SetGridPosition(position);
            _dungeonGrid[x, y] = wallController;
            _spawnedPrefabs.Add(wall);
            return wall;
        }
    }
}
