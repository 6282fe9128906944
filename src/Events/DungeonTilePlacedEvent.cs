/*
 * Read-only event payload for a placed dungeon tile: its GameObject plus an OnBuild flag, both set
 * only by the constructor. The occupied-tile objectives subscribe to it.
 */
using UnityEngine;

namespace Events
{
    public struct DungeonTilePlacedEvent
    {
        private GameObject _dungeonTileObject;
        private bool _onBuild;
        public GameObject DungeonTileObject => _dungeonTileObject;
        public bool OnBuild => _onBuild;

        public DungeonTilePlacedEvent(GameObject dungeonTileObject, bool onBuild)
        {
            _dungeonTileObject = dungeonTileObject;
            _onBuild = onBuild;
        }
    }
}
