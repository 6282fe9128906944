/*
 * Bit flags for damage kinds, so one hit can carry several, such as PHYSICAL | MELEE; no member is
 * zero, so an empty mask has no name.
 */
namespace Enums
{
    [System.Flags]
    public enum DamageTypeEnum
    {
        PHYSICAL = 1 << 0,
        MAGIC = 1 << 1,
        RANGED = 1 << 2,
        MELEE = 1 << 3,
        FIRE = 1 << 4,
        ICE = 1 << 5,
        LIGHTNING = 1 << 6,
        SOUL = 1 << 7,
    }
}
