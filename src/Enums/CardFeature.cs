/*
 * Card features named by SupportsCardFeature and checked by HasFeature; NONE is zero.
 */
namespace Enums
{
    public enum CardFeature
    {
        NONE = 0,
        WEAKEN_ATTACK = 1,
    }
}
