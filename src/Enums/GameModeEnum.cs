/*
 * Play modes as single bits but without [Flags], so a combined value such as 3 prints as a number.
 */
namespace Enums
{
    public enum GameModeEnum
    {
        SINGLE = 1 << 0,
        FLOORS = 1 << 1,
        INFINITE = 1 << 2,
    }
}
