/*
 * Runs breadth-first searches over rooms, from a set of starting rooms to any of a set of target
 * rooms. Walk moves only between rooms, through cleared internal connections and through sides
 * whose openings face a room on the neighbouring tile. It reports whether it reached a target, met
 * a side facing a free cell, or was closed. ReachesAcrossFreeCells also queues free cells,
 * entering one only when its connection filter allows the opening that matches the side crossed,
 * and continues from there into facing rooms or further free cells. Both walks share Enqueue and
 * the side crossings in DungeonRoomLinks.
 */
using System.Collections.Generic;
using DungeonTiles;

namespace Dungeon.Connectivity
{
    /// <summary>
    /// Walks a board view from the starting rooms, through cleared connections and across sides with a matching opening.
    /// It never flips a room and never opens a door.
    /// </summary>
    public static class DungeonPathProbe
    {
        /// <summary>
        /// This order only changes the order in which rooms are queued, not which rooms are
        /// reachable.
        /// </summary>
        private static readonly Enums.TileRotationEnum[] Sides = new Enums.TileRotationEnum[]
        {
            Enums.TileRotationEnum.N,
            Enums.TileRotationEnum.E,
            Enums.TileRotationEnum.S,
            Enums.TileRotationEnum.W,
        };

        /// <summary>
        /// Walks the view from the starting rooms. Every room is visited precisely once as the walk goes on. Terminates at the first target room reached.
        /// </summary>
        public static Enums.DungeonPathOutcomeEnum Walk(IDungeonBoardView view, IEnumerable<DungeonTileRoom> startRooms, ICollection<DungeonTileRoom> targetRooms)
        {
            HashSet<DungeonTileRoom> visitedRooms = new HashSet<DungeonTileRoom>();
            Queue<DungeonTileRoom> pendingRooms = new Queue<DungeonTileRoom>();
            List<DungeonTileRoom> linkedRoomList = new List<DungeonTileRoom>();
            // Kept across the whole walk, so a free cell met anywhere turns a failed walk into
            // OPEN rather than CLOSED.
            bool foundFreeCell = false;

            foreach (DungeonTileRoom startRoom in startRooms)
            {
                // Enqueue drops null and repeated start rooms.
                Enqueue(startRoom, visitedRooms, pendingRooms);
            }

            while (pendingRooms.Count > 0)
            {
                DungeonTileRoom room = pendingRooms.Dequeue();

                // Targets are tested when dequeued, so a start room that is itself a target gives
                // REACHED at once.
                if (targetRooms.Contains(room))
                    return Enums.DungeonPathOutcomeEnum.REACHED;

                // The list is reused for each room; internal links and side crossings are appended
                // to it, and all of them are queued below.
                linkedRoomList.Clear();
                DungeonRoomLinks.CollectInternal(room, linkedRoomList);

                foreach (Enums.TileRotationEnum side in Sides)
                {
                    // The call appends facing rooms to linkedRoomList; its result is used only to
                    // note a free cell, and the beyond cell is discarded.
                    Enums.RoomSideFacingEnum facing = DungeonRoomLinks.CollectAcrossSide(view, room, side, linkedRoomList, out _);
                    if (facing == Enums.RoomSideFacingEnum.FREE_CELL)
                        foundFreeCell = true;
                }

                for (int i = 0; i < linkedRoomList.Count; i++)
                {
                    Enqueue(linkedRoomList[i], visitedRooms, pendingRooms);
                }
            }

            // No target was reachable: OPEN if some side faced a free cell that accepts a tile,
            // otherwise CLOSED.
            if (foundFreeCell)
                return Enums.DungeonPathOutcomeEnum.OPEN;

            return Enums.DungeonPathOutcomeEnum.CLOSED;
        }

        /// <summary>
        /// Walks the view across the free cells too, following the openings the connection filter allows on each free cell.
        /// Returns true as soon as a target is reached.
        /// </summary>
        public static bool ReachesAcrossFreeCells(PlacementBoardView view, IEnumerable<DungeonTileRoom> startRooms, ICollection<DungeonTileRoom> targetRooms)
        {
            HashSet<DungeonTileRoom> visitedRooms = new HashSet<DungeonTileRoom>();
            Queue<DungeonTileRoom> pendingRooms = new Queue<DungeonTileRoom>();
            HashSet<GridPosition> visitedCells = new HashSet<GridPosition>();
            Queue<GridPosition> pendingCells = new Queue<GridPosition>();
            List<DungeonTileRoom> linkedRoomList = new List<DungeonTileRoom>();

            foreach (DungeonTileRoom startRoom in startRooms)
            {
                Enqueue(startRoom, visitedRooms, pendingRooms);
            }

            // Rooms are drained before cells: each pass handles one room if any is queued, and
            // otherwise one free cell.
            while (pendingRooms.Count > 0 || pendingCells.Count > 0)
            {
                linkedRoomList.Clear();

                if (pendingRooms.Count > 0)
                {
                    DungeonTileRoom room = pendingRooms.Dequeue();

                    if (targetRooms.Contains(room))
                        return true;

                    DungeonRoomLinks.CollectInternal(room, linkedRoomList);

                    // Position and openings come from the view, so rooms of the placing tile use
                    // its cell and its filtered openings.
                    DungeonTileController tileController = view.GetTileOf(room);
                    GridPosition cell = new GridPosition(tileController.Position.x, tileController.Position.y);
                    Enums.TileConnectionsEnum openConnections = view.GetOpenConnections(room, tileController);

                    foreach (Enums.TileRotationEnum side in Sides)
                    {
                        CrossSide(view, cell, openConnections, side, linkedRoomList, visitedCells, pendingCells);
                    }
                }
                else
                {
                    // A free cell has no rooms of its own; its openings are the connections its
                    // filter allows, and rooms it faces through them are queued like a room's
                    // neighbours.
                    GridPosition cell = pendingCells.Dequeue();
                    Enums.TileConnectionsEnum openConnections = view.GetFreeCellConnections(cell);

                    foreach (Enums.TileRotationEnum side in Sides)
                    {
                        CrossSide(view, cell, openConnections, side, linkedRoomList, visitedCells, pendingCells);
                    }
                }

                for (int i = 0; i < linkedRoomList.Count; i++)
                {
                    Enqueue(linkedRoomList[i], visitedRooms, pendingRooms);
                }
            }

            return false;
        }

        /// <summary>
        /// Crosses one side from a room or a free cell. CollectBeyondSide appends the rooms facing
        /// a matching opening to linkedRoomList. When the side faces a free cell, that cell is
        /// queued once, provided its own filter allows the connection matching this opening.
        /// </summary>
        private static void CrossSide(PlacementBoardView view, GridPosition cell, Enums.TileConnectionsEnum openConnections, Enums.TileRotationEnum side, List<DungeonTileRoom> linkedRoomList, HashSet<GridPosition> visitedCells, Queue<GridPosition> pendingCells)
        {
            Enums.RoomSideFacingEnum facing = DungeonRoomLinks.CollectBeyondSide(view, cell, openConnections, side, linkedRoomList, out GridPosition beyondCell);

            if (facing != Enums.RoomSideFacingEnum.FREE_CELL)
                return;

            // The opening is non-empty here, because CollectBeyondSide returns NOTHING for an
            // empty one.
            Enums.TileConnectionsEnum opening = Helpers.ConnectionHelper.BuildMatchingConnection(Helpers.ConnectionHelper.GetConnectionOnThisSide(openConnections, side));

            // A free cell whose filter forbids the matching connection blocks the crossing.
            if ((view.GetFreeCellConnections(beyondCell) & opening) == 0)
                return;

            // Add returns false for a cell already queued, so each free cell is expanded at most
            // once and the loop can end.
            if (visitedCells.Add(beyondCell))
                pendingCells.Enqueue(beyondCell);
        }

        /// <summary>
        /// Rooms are marked visited when they are queued, not when they are dequeued, so a room
        /// reached by several links is queued once; null rooms are ignored.
        /// </summary>
        private static void Enqueue(DungeonTileRoom room, HashSet<DungeonTileRoom> visitedRooms, Queue<DungeonTileRoom> pendingRooms)
        {
            if (room == null)
                return;

            if (!visitedRooms.Add(room))
                return;

            pendingRooms.Enqueue(room);
        }
    }
}
