/*
 * Tile building pieces grouped by value: open connection at 100, external walls at 500, walls at
 * 1000, the column at 2000, floors at 3000 and the grid wall at 100000. No member is zero, so the
 * default value names none of them.
 */
namespace Enums
{
    public enum TileElementEnum
    {
        OPEN_CONNECTION = 100,

        EXTERNAL_WALL = 500,
        EXTERNAL_WALL_CORNER = 501,

        WALL_ONE_SQUARE = 1000,
        WALL_TWO_SQUARES = 1001,
        WALL_CORNER_TWO_SIDES = 1002,
        WALL_CORNER_THREE_SIDES = 1003,

        COLUMN = 2000,

        FLOOR = 3000,
        FLOOR_CORNER_THREE_SIDES = 3001,
        FLOOR_CORNER_TWO_SIDES = 3002,
        FLOOR_ONE_SIDE = 3003,
        FLOOR_OPPOSITE_SIDES = 3004,

        DUNGEON_GRID_WALL = 100000,
    }
}
