using System.Collections.Generic;
using DungeonTiles;

namespace Dungeon.Connectivity
{
    /// <summary>
    /// The room-to-room primitives the walks share: the rooms joined by the internal connections of one room, and the
    /// rooms facing a side through a matching opening.
    /// </summary>
    public static class DungeonRoomLinks
    {
        /// <summary>
        /// Adds the rooms joined to a room by its cleared internal connections.
        /// </summary>
        public static void CollectInternal(DungeonTileRoom room, List<DungeonTileRoom> into)
        {
            foreach (DungeonTileRoomConnection roomConnection in room.RoomConnectionList)
            {
                // Only cleared connections count, so a blocked internal link splits the rooms.
                if (roomConnection.IsClear())
                {
                    into.AddRange(roomConnection.ConnectedRoomList);
                }
            }
        }

        /// <summary>
        /// Adds the rooms facing one side of a room, taking the tile and the openings of the room from the view.
        /// </summary>
        public static Enums.RoomSideFacingEnum CollectAcrossSide(IDungeonBoardView view, DungeonTileRoom room, Enums.TileRotationEnum side, List<DungeonTileRoom> into, out GridPosition beyondCell)
        {
            DungeonTileController tileController = view.GetTileOf(room);
            return CollectBeyondSide(view, new GridPosition(tileController.Position.x, tileController.Position.y), view.GetOpenConnections(room, tileController), side, into, out beyondCell);
        }

        /// <summary>
        /// The openings of a room are given, so the walk over the board and the walk across the free cells share this evaluation.
        /// </summary>
        public static Enums.RoomSideFacingEnum CollectBeyondSide(IDungeonBoardView view, GridPosition cell, Enums.TileConnectionsEnum openConnections, Enums.TileRotationEnum side, List<DungeonTileRoom> into, out GridPosition beyondCell)
        {
            // The neighbouring cell is always reported through the out value, even when the answer
            // is NOTHING.
            beyondCell = DungeonExploration.GetPositionOnThisSide(cell, side);

            // The opening pointing this way.
            Enums.TileConnectionsEnum opening = Helpers.ConnectionHelper.GetConnectionOnThisSide(openConnections, side);
            if (opening == Enums.TileConnectionsEnum.NONE)
                return Enums.RoomSideFacingEnum.NOTHING;

            DungeonTileController neighbour = view.GetTile(beyondCell);
            if (neighbour == null)
            {
                // An empty cell that cannot take a tile counts as a wall and not as a free cell.
                if (!view.CellAcceptsTile(beyondCell))
                    return Enums.RoomSideFacingEnum.NOTHING;

                return Enums.RoomSideFacingEnum.FREE_CELL;
            }

            Enums.RoomSideFacingEnum facing = Enums.RoomSideFacingEnum.NOTHING;
            DungeonTileRoom[] neighbourRooms = neighbour.GetRoomArray();
            for (int i = 0; i < neighbourRooms.Length; i++)
            {
                DungeonTileRoom neighbourRoom = neighbourRooms[i];
                if (neighbourRoom == null)
                    continue;

                Enums.TileConnectionsEnum neighbourOpenConnections = view.GetOpenConnections(neighbourRoom, neighbour);

                // A neighbour room links only if its openings, mirrored to face back, include this
                // opening, so both sides must open toward each other.
                if ((Helpers.ConnectionHelper.BuildMatchingConnection(neighbourOpenConnections) & opening) == 0)
                    continue;

                // More than one room of the neighbour may be added when several of them open onto
                // this side.
                into.Add(neighbourRoom);
                facing = Enums.RoomSideFacingEnum.LINKED;
            }

            return facing;
        }
    }
}
