/*
 * Entity families numbered 0 to 10; KEYS is zero and therefore the default, so an unset field
 * reads as KEYS rather than as no family.
 */
namespace Enums
{
    public enum EntityFamilyTypeEnum
    {
        KEYS = 0,
        COINS = 1,
        DOORS = 2,
        WEAPONS = 3,
        CREATURES = 4,
        TRAPS = 5,
        MATERIALS = 6,
        ARTIFACTS = 7,
        CHESTS = 8,
        QUEST_ITEMS = 9,
        SPROUTS = 10
    }
}
