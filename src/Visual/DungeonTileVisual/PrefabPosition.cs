/*
 * Pairs a scene object with a 2D offset, serializable for the inspector.
 */
using UnityEngine;

namespace Visual.DungeonTileVisual
{
    [System.Serializable]
    public struct PrefabPosition
    {
        public GameObject target;
        public Vector2 offset;
    }
}
