/*
 * What a room side faces; NOTHING is zero and therefore the default.
 */
namespace Enums
{
    public enum RoomSideFacingEnum
    {
        NOTHING = 0,
        FREE_CELL = 1,
        LINKED = 2,
    }
}
