using Enums;

namespace Dungeon
{
    /// <summary>
    /// Describes a grid wall to spawn, as a wall grid cell and a rotation, each set separately.
    /// </summary>
    public class DungeonGridWallSource
    {
        private int _posX;
        private int _posY;
        private TileRotationEnum _rotation;
        public int X { get { return _posX; } }
        public int Y { get { return _posY; } }
        public TileRotationEnum Rotation { get { return _rotation; } }

        public void SetPosition(GridPosition gridPosition)
        {
            _posX = gridPosition.x; _posY = gridPosition.y;
        }

        public void SetRotation(TileRotationEnum rotation)
        {
            _rotation = rotation;
        }
    }
}
