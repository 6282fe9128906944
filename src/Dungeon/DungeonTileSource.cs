/*
 * Plain holder describing a tile to create: its prefab, its grid column and row, and its rotation,
 * each set through its own setter. The two SetPosition overloads set both coordinates at once, one
 * from separate integers and one from a GridPosition.
 */
using Enums;
using UnityEngine;

namespace Dungeon
{
    public class DungeonTileSource
    {
        private GameObject _dungeonTilePrefab;
        private int _posX; 
        private int _posY;
        private TileRotationEnum _rotation;
        public GameObject DungeonTilePrefab { get { return _dungeonTilePrefab; } }
        public int X { get { return _posX;  } }
        public int Y { get { return _posY;  } }
        public TileRotationEnum Rotation { get { return _rotation;  } }

        public void SetDungeonTilePrefab(GameObject dungeonTilePrefab)
        {
            _dungeonTilePrefab = dungeonTilePrefab;
        }

        public void SetPositionX(int x)
        {
            _posX = x;
        }

        public void SetPositionY(int y)
        {
            _posY = y;
        }

        public void SetRotation(TileRotationEnum rotation)
        {
            _rotation = rotation;
        }

        public void SetPosition(int x, int y)
        {
            _posX = x;
            _posY = y;
        }

        /// <summary>
        /// Only x and y are copied; the rotation is left unchanged.
        /// </summary>
        public void SetPosition(GridPosition gridPosition)
        {
            _posX = gridPosition.x; _posY = gridPosition.y;
        }
    }
}
