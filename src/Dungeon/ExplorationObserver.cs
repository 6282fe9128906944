/*
 * Holds three lists, created empty and replaceable: newly explored tiles, explored rooms and newly
 * explored rooms.
 */
using System.Collections.Generic;
using DungeonTiles;

namespace Dungeon
{
    public class ExplorationObserver
    {
        public List<DungeonTileController> NewExploredTileControllerList { get; set; } = new List<DungeonTileController>();
        public List<DungeonTileRoom> ExploredRoomList { get; set; } = new List<DungeonTileRoom>();
        public List<DungeonTileRoom> NewExploredRoomList { get; set; } = new List<DungeonTileRoom>();
    }
}
