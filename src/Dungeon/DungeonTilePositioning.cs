/*
 * Plain data bundling a tile prefab with a position and rotation.
 */
using UnityEngine;

namespace Dungeon
{
    public struct DungeonTilePositioning
    {
        public GameObject TilePrefab;
        public Vector3 Position;
        public Quaternion Rotation;
    }
}
