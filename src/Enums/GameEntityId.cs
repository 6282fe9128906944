/*
 * Integer identity of each game entity, grouped into per-family blocks that match the ones
 * GameEntityIdRange names. A family can therefore be read off an id by range: keys from 1000,
 * coins 1100, doors 2000, weapons 3000, chests 4000, materials 10000, quest items 20000, creatures
 * 100000, traps 200000, artifacts 300000 and sprouts 400000.
 */
namespace Enums
{
    public enum GameEntityId
    {
        NONE = 0,
        /// <summary>
        /// EXIT_DOOR, EXIT_STAIRS_UP and EXAMPLE_ITEM sit below 1000, outside every block, so a
        /// range check puts them in no family.
        /// </summary>
        EXIT_DOOR = 1,
        EXIT_STAIRS_UP = 2,
        EXAMPLE_ITEM = 100,

        // Keys
        IRON_KEY = 1000,
        SILVER_KEY = 1001,
        GOLDEN_KEY = 1002,
        DUNGEON_KEY = 1003,

        // Coins
        GOLD_COIN = 1100,
        UNREGISTERED_COIN = 1101,

        // Doors
        DOOR_ONE_TILE = 2000,
        DOOR_GOLD_TILE = 2001,

        // Weapons
        SWORD_RUSTY = 3000,

        // Chests
        CHEST_SMALL = 4000,
        CHEST_MEDIUM = 4001,
        CHEST_LARGE = 4002,
        CHEST_TREASURE = 4003,
        /// <summary>
        /// Chest ids leave gaps inside the 4000–4999 block, and each value stays unique.
        /// </summary>
        LOOT_BAG_SMALL = 4010,
        BOOKCASE_BASIC = 4030,

        // Materials
        RED_CRYSTALS = 10000,
        RED_CRYSTAL_DUST = 10001,
        GEMS = 10002,
        ANIMAGIC_CORE = 10003,
        GEM_POWDER = 10004,
        AZURE_CRYSTALS = 10005,
        AZURE_CRYSTAL_DUST = 10006,
        COLOSSUS_CORE = 10007,
        TOME_PAGES = 10008,

        // Quest items
        WAYGATE_STONE = 20000,
        IRON_PASSE_PARTOUT = 20001,
        SILVER_PASSE_PARTOUT = 20002,
        GOLDEN_PASSE_PARTOUT = 20003,
        /// <summary>
        /// PRESTIGE_XP at 20100 still falls inside the quest-item block of 20000 to 29999.
        /// </summary>
        PRESTIGE_XP = 20100,

        // Creatures
        CREATURE_MONSTER_TEST = 100000,
        CREATURE_MONSTER_GOBLIN_1 = 100001,
        CREATURE_MONSTER_STONE_GOLEM_3 = 100002,
        CREATURE_MONSTER_ASSASSIN_2 = 100003,
        CREATURE_MONSTER_LIZARDMAN_4 = 100004,
        CREATURE_MONSTER_TOWER_GOLEM_5 = 100005,

        // Traps
        TRAP_SMALL_SPIKES = 200000,

        // Artifacts
        LIFESTONE = 300000,
        ACTION_PENDANT = 300001,

        // Sprouts
        SPROUT_WAYFARERS_BERRY = 400000,
        SPROUT_TOUCHY_CACTUS = 400001,
    }
}
