/*
 * The same three bits as GameModeEnum under [Flags], so a mask like SINGLE | FLOORS names several
 * modes.
 */
namespace Enums
{
    [System.Flags]
    public enum GameModeMask
    {
        SINGLE = 1 << 0,
        FLOORS = 1 << 1,
        INFINITE = 1 << 2,
    }
}
