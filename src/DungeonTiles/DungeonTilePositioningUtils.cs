/*
 * Holds the bit-mask types used to decide which sides of a dungeon tile get walls: a per-tile
 * component with serialized masks in the tile's own frame, a filter that starts with all eight
 * connections allowed and clears bits, and a grid coordinate with a rotation.
 */
using UnityEngine;
using Enums;

namespace DungeonTiles
{
    public class SideConnectionProcessMask : MonoBehaviour
    {
        /// <summary>
        /// Both masks are in the tile's own frame; callers turn them into board directions with
        /// FromRelativeToAbsolute and the tile's rotation.
        /// </summary>
        [SerializeField] private TileConnectionsEnum _excludedConnections;
        [SerializeField] private TileConnectionsEnum _definitiveWalls;

        public TileConnectionsEnum RelativeExcludedConnections => _excludedConnections;
        public TileConnectionsEnum RelativeDefinitiveWalls => _definitiveWalls;

        /// <summary>
        /// Only ORs bits in, so marking the same side again leaves the mask unchanged.
        /// </summary>
        public void AddDefinitiveWall(TileConnectionsEnum realtiveConnectionEnum)
        {
            _definitiveWalls |= realtiveConnectionEnum;
        }
    }

    public class TileConnectionFilter
    {
        private TileConnectionsEnum _allowedConnectionMask = TileConnectionsEnum.N1 |
            TileConnectionsEnum.N2 |
            TileConnectionsEnum.E1 |
            TileConnectionsEnum.E2 |
            TileConnectionsEnum.S1 |
            TileConnectionsEnum.S2 |
            TileConnectionsEnum.O1 |
            TileConnectionsEnum.O2;

        public TileConnectionsEnum AllowedConnectionMask => _allowedConnectionMask;

        public void AddBlockedConnectionMask(TileConnectionsEnum connectionMaskUpdate)
        {
            _allowedConnectionMask &= ~connectionMaskUpdate;
        }

        public void ApplyRoomConnectionMask(DungeonTileController dungeonTileController)
        {
            dungeonTileController.SetConnectionMask(_allowedConnectionMask);
        } 

        /// <summary>
        /// True only when none of the given bits are still allowed. For example, after blocking N1,
        /// N1 alone is filtered but N1|N2 is not.
        /// </summary>
        public bool ConnectionIsFiltered(TileConnectionsEnum connection)
        {
            return (_allowedConnectionMask & connection) == 0;
        }
    }

    public struct TilePosition
    {
        private int _x;
        private int _y;
        private TileRotationEnum _rotation;

        public int x => _x;
        public int y => _y;
        public TileRotationEnum Rotation=> _rotation;

        public TilePosition(int x, int y, TileRotationEnum rotation)
        {
            _x = x;
            _y = y;
            _rotation = rotation;
        }

        /// <summary>
        /// TilePosition is a struct, so this changes only the variable it is called on.
        /// </summary>
        public void SetRotation(TileRotationEnum rotation)
        {
            _rotation = rotation;
        }

        /// <summary>
        /// Compares grid coordinates only, so two positions on the same cell with different
        /// rotations count as equal.
        /// </summary>
        public bool GridEquals(TilePosition other)
        {
            return other.x == _x && other.y == _y;
        }

        public override string ToString()
        {
            return $"({x}, {y}, {_rotation})";
        }
    }
}
