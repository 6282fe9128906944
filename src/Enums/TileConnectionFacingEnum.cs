/*
 * What a tile connection faces, numbered 0 to 8; FILTERED is zero and therefore the default value.
 */
namespace Enums
{
    public enum TileConnectionFacingEnum
    {
        FILTERED = 0,
        BOARD_EDGE = 1,
        EXTERNAL_WALL = 2,
        WALL = 3,
        EMPTY = 4,
        DOOR = 5,
        OPENING = 6,
        ARCH = 7,
        GATE = 8,
    }
}
