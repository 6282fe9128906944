/*
 * Converts tile connection flags between a tile's own frame and the world frame, and finds
 * neighbouring grid positions from them. A connection value is treated as one byte, and each
 * quarter turn of rotation moves the bit pattern by two positions. FromRelativeToAbsolute and
 * FromAbsoluteToRelative are therefore circular shifts in opposite directions that undo each other
 * for the same rotation. BuildMatchingConnection gives the flags a neighbour needs, and the
 * position helpers step one cell in the direction of a single absolute connection flag.
 */
using DungeonTiles;
using Enums;
using UnityEngine;

namespace Helpers
{
    public static class ConnectionHelper
    {
        /// <summary>
        /// Masks indexed by the rotation's integer value in GetConnectionOnThisSide; a rotation
        /// whose integer value lies outside 0 to 3 throws IndexOutOfRangeException there.
        /// </summary>
        private static readonly byte[] Values = { 3, 12, 48, 192 };


        public static TileConnectionsEnum GetConnectionOnThisSide(
            TileConnectionsEnum connections, TileRotationEnum rotation)
        {
            // Keeps only the connection bits inside the mask chosen for this rotation, and returns
            // zero when none of them are set.
            return connections & (TileConnectionsEnum)Values[(int)rotation];
        }

        public static TileConnectionsEnum FromRelativeToAbsolute(this TileConnectionsEnum connections,
            TileRotationEnum rotation)
        {
            var numberShift = ShiftStepsFromRotationEnum(rotation);
            // A zero shift returns the input unchanged, and so does the unsupported-rotation
            // fallback.
            if (numberShift == 0) return connections;
            // Circular left shift within 8 bits: bits pushed past bit 7 re-enter at bit 0 through
            // the right shift, and the byte cast drops the overflow. With shift 2, 193 (11000001)
            // becomes 772 | 3 = 775, which truncates to 7 (00000111).
            return (TileConnectionsEnum)(byte)(((byte)connections << numberShift) |
                                               ((byte)connections >> (8 - numberShift)));
        }

        public static TileConnectionsEnum FromAbsoluteToRelative(this TileConnectionsEnum connections,
            TileRotationEnum rotation)
        {
            var numberShift = ShiftStepsFromRotationEnum(rotation);
            if (numberShift == 0) return connections;
            byte connectionProcessed = (byte)connections;
            // Circular right shift, the inverse of FromRelativeToAbsolute. With shift 2, 7 becomes
            // 1 | 448 = 449, which truncates back to 193.
            return (TileConnectionsEnum)(byte)((connectionProcessed >> numberShift) |
                                               (connectionProcessed << (8 - numberShift)));
        }

        /// <summary>
        /// Each quarter turn after N adds two bit positions of shift. Unknown rotations log an
        /// error and yield 0, so the conversions leave the value unchanged.
        /// </summary>
        private static int ShiftStepsFromRotationEnum(TileRotationEnum rotation)
        {
            switch (rotation)
            {
                case TileRotationEnum.N:
                    return 0;
                case TileRotationEnum.E:
                    return 2;
                case TileRotationEnum.S:
                    return 4;
                case TileRotationEnum.W:
                    return 6;
                default:
                    Debug.LogError("UTILS_CONNECTIONS : Non supported Rotation " + rotation);
                    return 0;
            }
        }

        public static TileConnectionsEnum BuildMatchingConnection(this TileConnectionsEnum connections)
        {
            // Each set flag maps to the opposite side with its index swapped (N1 to S2, E2 to O1).
            // Flags are handled independently, and an empty input gives 0.
            TileConnectionsEnum result = 0;
            if (connections.HasFlag(TileConnectionsEnum.N1)) result |= TileConnectionsEnum.S2;
            if (connections.HasFlag(TileConnectionsEnum.N2)) result |= TileConnectionsEnum.S1;
            if (connections.HasFlag(TileConnectionsEnum.E1)) result |= TileConnectionsEnum.O2;
            if (connections.HasFlag(TileConnectionsEnum.E2)) result |= TileConnectionsEnum.O1;
            if (connections.HasFlag(TileConnectionsEnum.S1)) result |= TileConnectionsEnum.N2;
            if (connections.HasFlag(TileConnectionsEnum.S2)) result |= TileConnectionsEnum.N1;
            if (connections.HasFlag(TileConnectionsEnum.O1)) result |= TileConnectionsEnum.E2;
            if (connections.HasFlag(TileConnectionsEnum.O2)) result |= TileConnectionsEnum.E1;
            return result;
        }

        public static bool FacingIsWall(this TileConnectionFacingEnum facing)
        {
            // True only for these four facings; every other facing counts as not a wall.
            return facing is TileConnectionFacingEnum.WALL or TileConnectionFacingEnum.DOOR or TileConnectionFacingEnum.ARCH or TileConnectionFacingEnum.GATE;
        }

        public static TilePosition GetPositionOfMatchingTileByConnectionSide(this DungeonTileController dungeonTileController,
            TileConnectionsEnum absoluteConnectionEnum)
        {
            return GetPositionOfMatchingTileByConnectionSide(dungeonTileController.Position, absoluteConnectionEnum);
        }

        public static TilePosition GetPositionOfMatchingTileByConnectionSide(this TilePosition position,
            TileConnectionsEnum absoluteConnectionEnum)
        {
            // Only single flags are matched; a combined value or zero falls to the default branch,
            // which logs a warning and returns the position unchanged. The rotation is carried
            // over as is. Example: (3, 4) with E2 gives (4, 4), and with S1 gives (3, 3).
            TilePosition returnValue = position;
            switch (absoluteConnectionEnum)
            {
                case TileConnectionsEnum.N1:
                case TileConnectionsEnum.N2:
                    returnValue = new(returnValue.x, returnValue.y + 1, returnValue.Rotation);
                    break;
                case TileConnectionsEnum.E1:
                case TileConnectionsEnum.E2:
                    returnValue = new(returnValue.x + 1, returnValue.y, returnValue.Rotation);
                    break;
                case TileConnectionsEnum.S1:
                case TileConnectionsEnum.S2:
                    returnValue = new(returnValue.x, returnValue.y - 1, returnValue.Rotation);
                    break;
                case TileConnectionsEnum.O1:
                case TileConnectionsEnum.O2:
                    returnValue = new(returnValue.x - 1, returnValue.y, returnValue.Rotation);
                    break;
                default:
                    Debug.LogWarning("EncounterDoorManager: GetPositionOfMatchingTileByConnectionSide - Invalid connection enum: " + absoluteConnectionEnum);
                    break;
            }
            return returnValue;
        }
    }
}
