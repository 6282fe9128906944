/*
 * Three outcomes for a dungeon path; REACHED is zero, so it is the default value.
 */
namespace Enums
{
    public enum DungeonPathOutcomeEnum
    {
        REACHED = 0,
        OPEN = 1,
        CLOSED = 2,
    }
}
