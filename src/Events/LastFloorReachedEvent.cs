/*
 * Payload carrying the dungeon level at which the last floor was reached.
 */
using UnityEngine;

namespace Events
{
    public struct LastFloorReachedEvent
    {
        public int DungeonLevel { get; }

        public LastFloorReachedEvent(int dungeonLevel)
        {
            DungeonLevel = dungeonLevel;
        }
    }
}
