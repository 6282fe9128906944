/*
 * Action kinds with explicit values, NONE being zero.
 */
namespace Enums
{
    public enum ActionEnum
    {
        NONE = 0,
        ABORT_DRAGGING = 1,
        PICKUP = 2,
        PLAY_CARD = 4,
    }
}
