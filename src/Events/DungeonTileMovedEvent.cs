/*
 * Read-only event payload naming the dungeon tile GameObject that moved, stored once by the
 * constructor.
 */
using UnityEngine;

namespace Events
{
    public struct DungeonTileMovedEvent
    {
        private GameObject _dungeonTileObject;
        public GameObject DungeonTileObject => _dungeonTileObject;

        public DungeonTileMovedEvent(GameObject dungeonTileObject)
        {
            _dungeonTileObject = dungeonTileObject;
        }
    }

}
