/*
 * How a game ended; NONE is -1, so the default value zero is VICTORY, not NONE.
 */
namespace Enums
{
    public enum GameEndOutcome
    {
        NONE = -1,
        VICTORY = 0,
        DEFEAT = 1,
        RETREAT = 2,
    }
}
