/*
 * Gives each card a fixed integer identity, with NONE at zero. Cards are grouped by value: EXAMPLE
 * at 1, the single tile at 10, and every spell in one unbroken run from 1000 to 1032. That run
 * includes the staff group and the sprout cards.
 */
namespace Enums
{
    public enum CardId
    {
        NONE = 0,
        EXAMPLE = 1,

        // Tiles
        DUNGEON_TILE = 10,

        // Spells - Ids 1000-1999 reserved
        LIFE_DRAIN = 1000,
        SHADOW_BOLT = 1001,
        FEAR = 1002,
        SOUL_TAP = 1003,
        LIGHTNING = 1004,
        MIRROR_AFFLICTION = 1005,
        FIREBOLT = 1006,
        SUMMON_DOOR = 1007,
        WALL_HAMMER = 1008,

        // Staffs spells
        MINOR_HEALING = 1009,
        MINOR_HEALING_POTION = 1010,
        BAMBOO_SNACK = 1011,
        STAFF_SWIPE = 1012,
        ENTANGLE = 1013,
        WILD_FORM = 1014,
        STAFF_COMBO = 1015,
        NATURE_SHIELD = 1016,

        DEATH_PROMISE = 1017,
        SEALED_PACT = 1018,
        LAST_WORD = 1019,
        SHADOW_RADIANCE = 1020,
        SHADOW_SLASH = 1021,
        BLOOD_PACT = 1022,
        SOUL_BURST = 1023,

        SPIRITS_FLOW = 1024,
        THORN_LASH = 1025,
        CLINGY_VINES = 1026,
        ENDLESS_WHACKS = 1027,

        EARLY_STRIKE = 1028,
        MEDDLING_TANGLE = 1029,
        MEDITATION = 1030,

        // Sprouts
        WAYFARERS_BERRY = 1031,
        /// <summary>
        /// Spell values run without gaps from 1000 to 1032, so the next free value inside the
        /// reserved 1000–1999 block is 1033.
        /// </summary>
        TOUCHY_CACTUS = 1032,
    }
}
