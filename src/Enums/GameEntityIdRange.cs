namespace Enums
{
    /// <summary>
    /// Each pair is inclusive at both ends: an id belongs to a family when FIRST_ID &lt;= id &lt;=
    /// LAST_ID.
    /// </summary>
    public enum GameEntityIdRange
    {
        NONE = 0,

        // Keys — 1000-1099 (up to 100 entries)
        KEY_FIRST_ID = 1000,
        /// <summary>
        /// 1000 to 1099 inclusive gives exactly 100 key ids.
        /// </summary>
        KEY_LAST_ID = 1099,

        // Coins — 1100-1199 (up to 100 entries)
        COIN_FIRST_ID = 1100,
        COIN_LAST_ID = 1199,

        // Doors — 2000-2999 (up to 1000 entries)
        DOOR_FIRST_ID = 2000,
        DOOR_LAST_ID = 2999,

        // Weapons — 3000-3999 (up to 1000 entries)
        WEAPON_FIRST_ID = 3000,
        WEAPON_LAST_ID = 3999,

        // Chests — 4000-4999 (up to 1000 entries)
        CHEST_FIRST_ID = 4000,
        CHEST_LAST_ID = 4999,

        // Materials — 10000-19999 (up to 10,000 entries)
        MATERIAL_FIRST_ID = 10000,
        /// <summary>
        /// Materials get 10,000 ids; 19999 - 10000 + 1 = 10000.
        /// </summary>
        MATERIAL_LAST_ID = 19999,

        // Quest Items — 20000-29999 (up to 10,000 entries)
        QUEST_ITEM_FIRST_ID = 20000,
        QUEST_ITEM_LAST_ID = 29999,

        // Creatures — 100000-199999 (up to 100,000 entries)
        CREATURE_FIRST_ID = 100000,
        /// <summary>
        /// Creatures end at 199999 so traps can start at 200000 with no overlap.
        /// </summary>
        CREATURE_LAST_ID = 199999,

        // Traps — 200000-299999 (up to 100,000 entries)
        TRAP_FIRST_ID = 200000,
        TRAP_LAST_ID = 299999,

        // Artifacts — 300000-399999 (up to 100,000 entries)
        ARTIFACTS_FIRST_ID = 300000,
        ARTIFACTS_LAST_ID = 399999,

        // Sprouts — 400000-409999 (up to 10,000 entries)
        SPROUT_FIRST_ID = 400000,
        /// <summary>
        /// Sprouts stop at 409999, leaving 410000-499999 outside every listed range.
        /// </summary>
        SPROUT_LAST_ID = 409999,
    }
}
