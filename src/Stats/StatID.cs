/*
 * Stat identifiers are grouped by name rather than by value, so the numbers run out of order, with
 * HP_MAX at 7 and ACTION_POINT_MAX at 6.
 */
namespace Stats
{
    public enum StatID
    {
        HP_BASE = 0,
        HP_PER_LEVEL = 1,
        HP_CURRENT = 2,
        HP_MAX = 7,

        ARMOR_BASE = 3,
        ARMOR_PER_LEVEL = 4,
        ARMOR_CURRENT = 5,
        ARMOR_MAX = 8,

        WEAPONS_MAX = 10,
        KEYS_MAX = 11,

        CURRENT_ACTION_POINT = 12,
        ACTION_POINT_MAX = 6,

        XP = 9,
    }
}
