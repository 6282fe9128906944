/*
 * Interaction events numbered 0 to 6; DOWN and RELEASE each have an ALT twin at 5 and 6.
 */
namespace Enums
{
    public enum InteractionEventEnum
    {
        NONE = 0,
        ENTER = 1,
        EXIT = 2,
        DOWN = 3,
        RELEASE = 4,
        DOWN_ALT = 5,
        RELEASE_ALT = 6,
    }
}
