using System.Collections.Generic;
using Dungeon.Connectivity;
using DungeonTiles;
using Enums;
using UnityEngine;

namespace Dungeon
{
    /// <summary>
    /// Finds the rooms the hero can reach: a walk from the starting rooms through cleared internal
    /// connections and across sides where both rooms open toward each other. It is the only
    /// writer of the reachable and explored flags of rooms and tiles.
    /// </summary>
    public class DungeonExploration : MonoBehaviour
    {
        /// <summary>
        /// The four sides in a fixed order, so side checks always run N, E, S, W.
        /// </summary>
        private static readonly TileRotationEnum[] Sides =
        {
            TileRotationEnum.N,
            TileRotationEnum.E,
            TileRotationEnum.S,
            TileRotationEnum.W,
        };

        /// <summary>
        /// Every room loses its reachable flag and the rooms the walk reaches get it back, filling
        /// the observer's lists (see Reach). A room's encounters may stop the walk going on through
        /// its internal connections or through its sides; external walls are never entered.
        /// </summary>
        public void Explore(DungeonGrid dungeonGrid, List<DungeonTileRoom> startingRooms, ExplorationObserver explorationObserver)
        {
            foreach (DungeonTileRoom room in dungeonGrid.GetAllTileRooms())
            {
                room.SetReachable(false);
            }

            PlacedBoardView view = new PlacedBoardView(dungeonGrid);
            HashSet<DungeonTileRoom> reachedRooms = new HashSet<DungeonTileRoom>();
            Queue<DungeonTileRoom> pendingRooms = new Queue<DungeonTileRoom>();
            List<DungeonTileRoom> linkedRooms = new List<DungeonTileRoom>();

            foreach (DungeonTileRoom startingRoom in startingRooms)
            {
                Reach(startingRoom, reachedRooms, pendingRooms, explorationObserver);
            }

            while (pendingRooms.Count > 0)
            {
                DungeonTileRoom room = pendingRooms.Dequeue();

                linkedRooms.Clear();
                if (room.InternalConnectionExplorationIsAllowed())
                {
                    DungeonRoomLinks.CollectInternal(room, linkedRooms);
                }

                if (room.ExternalExplorationIsAllowed())
                {
                    foreach (TileRotationEnum side in Sides)
                    {
                        DungeonRoomLinks.CollectAcrossSide(view, room, side, linkedRooms, out _);
                    }
                }

                foreach (DungeonTileRoom linkedRoom in linkedRooms)
                {
                    Reach(linkedRoom, reachedRooms, pendingRooms, explorationObserver);
                }
            }
        }

        /// <summary>
        /// The cell beyond one side of a cell: N is y + 1, E is x + 1, S is y - 1 and W is x - 1.
        /// </summary>
        public static GridPosition GetPositionOnThisSide(GridPosition cell, TileRotationEnum side)
        {
            switch (side)
            {
                case TileRotationEnum.N:
                    return new GridPosition(cell.x, cell.y + 1);
                case TileRotationEnum.E:
                    return new GridPosition(cell.x + 1, cell.y);
                case TileRotationEnum.S:
                    return new GridPosition(cell.x, cell.y - 1);
                case TileRotationEnum.W:
                    return new GridPosition(cell.x - 1, cell.y);
                default:
                    return cell;
            }
        }

        private static void Reach(DungeonTileRoom room, HashSet<DungeonTileRoom> reachedRooms,
            Queue<DungeonTileRoom> pendingRooms, ExplorationObserver explorationObserver)
        {
            // Rooms without a tile, on an external wall or already reached are left alone. A
            // reached room goes into ExploredRoomList; the first time, it and its tile are also
            // marked explored and listed as new.
            if (room == null || room.DungeonTileController == null || room.DungeonTileController.IsExternalWall)
                return;
            if (!reachedRooms.Add(room))
                return;

            room.SetReachable(true);
            explorationObserver.ExploredRoomList.Add(room);
            if (!room.Explored)
            {
                room.SetExplored(true);
                explorationObserver.NewExploredRoomList.Add(room);
            }

            DungeonTileController tile = room.DungeonTileController;
            if (!tile.Explored)
            {
                tile.SetExplored(true);
                explorationObserver.NewExploredTileControllerList.Add(tile);
            }

            pendingRooms.Enqueue(room);
        }
    }
}
