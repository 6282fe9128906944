/*
 * Two dragging states as separate bits, so a mask can accept either or both.
 */
namespace Enums
{
    [System.Flags]
    public enum DraggingStateEnum
    {
        NO = 1 << 0,
        YES = 1 << 1,
    }
}
