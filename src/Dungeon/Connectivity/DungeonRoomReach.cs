using System.Collections.Generic;
using DungeonTiles;

namespace Dungeon.Connectivity
{
    /// <summary>
    /// The rooms within a number of moves from one room, measured on the board and not across the free cells.
    /// </summary>
    public static class DungeonRoomReach
    {
        private static readonly Enums.TileRotationEnum[] Sides = new Enums.TileRotationEnum[]
        {
            Enums.TileRotationEnum.N,
            Enums.TileRotationEnum.E,
            Enums.TileRotationEnum.S,
            Enums.TileRotationEnum.W,
        };

        /// <summary>
        /// An internal connection costs nothing, a side crossing one move; links that cost nothing go to the front of the
        /// queue. A room is expanded again when it is reached at a lower cost. Rooms on external walls are skipped.
        /// </summary>
        public static void CollectWithinTileSteps(IDungeonBoardView view, DungeonTileRoom start, int maxSteps, List<DungeonTileRoom> into)
        {
            // Null inputs return without adding anything, and with valid inputs the start is
            // always added even if maxSteps is zero or less.
            if (view == null || start == null || start.DungeonTileController == null || into == null)
                return;

            Dictionary<DungeonTileRoom, int> cost = new Dictionary<DungeonTileRoom, int>
            {
                [start] = 0,
            };
            LinkedList<DungeonTileRoom> queue = new LinkedList<DungeonTileRoom>();

            // Keeps the lowest cost per room. A room found at a lower cost is queued again, and
            // free links go to the front like a 0-1 BFS.
            void Relax(DungeonTileRoom next, int nextCost, bool front)
            {
                // External-wall rooms are never entered, but the start room is never tested
                // against this rule.
                if (next == null || next.DungeonTileController == null || next.DungeonTileController.IsExternalWall)
                    return;

                if (cost.TryGetValue(next, out int recorded) && recorded <= nextCost)
                    return;

                cost[next] = nextCost;

                if (front)
                    queue.AddFirst(next);
                else
                    queue.AddLast(next);
            }

            queue.AddFirst(start);
            List<DungeonTileRoom> linked = new List<DungeonTileRoom>();

            while (queue.Count > 0)
            {
                DungeonTileRoom room = queue.First.Value;
                queue.RemoveFirst();

                int stepsTaken = cost[room];

                linked.Clear();
                DungeonRoomLinks.CollectInternal(room, linked);
                foreach (DungeonTileRoom next in linked)
                {
                    Relax(next, stepsTaken, true);
                }

                // Internal links are still followed at the limit, so rooms reached for free at
                // maxSteps are kept.
                if (stepsTaken >= maxSteps)
                    continue;

                foreach (Enums.TileRotationEnum side in Sides)
                {
                    linked.Clear();
                    DungeonRoomLinks.CollectAcrossSide(view, room, side, linked, out _);

                    foreach (DungeonTileRoom next in linked)
                    {
                        Relax(next, stepsTaken + 1, false);
                    }
                }
            }

            // Every room that got a cost is returned, and all of those costs are within maxSteps.
            foreach (DungeonTileRoom room in cost.Keys)
            {
                into.Add(room);
            }
        }
    }
}
