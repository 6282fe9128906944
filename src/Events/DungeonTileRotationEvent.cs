/*
 * Read-only event payload holding the rotated dungeon tile's GameObject, assigned only in the
 * constructor.
 */
using UnityEngine;

namespace Events
{

    public struct DungeonTileRotationEvent
    {
        private GameObject _dungeonTileObject;
        public GameObject DungeonTileObject => _dungeonTileObject;

        public DungeonTileRotationEvent(GameObject dungeonTileObject)
        {
            _dungeonTileObject = dungeonTileObject;
        }
    }

}
