/*
 * Two data structs: an internal one pairing a room, its tile controller and a side connection, and
 * a serializable local position and rotation pair.
 */
using UnityEngine;

namespace DungeonTiles
{
    internal struct AvailableOpenConnection
    {
        public DungeonTileRoom DungeonTileRoom;
        public DungeonTileController DungeonTileController;
        public DungeonTileSideConnection DungeonTileSideConnection;
    }

    [System.Serializable]
    public struct LocalPositionData
    {
        public Vector3 LocalPosition;
        public Quaternion LocalRotation;
    }
}
