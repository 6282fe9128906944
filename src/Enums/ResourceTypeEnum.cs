/*
 * Resource kinds grouped by hundreds: action points and XP below 100, coins in the 100s, keys in
 * the 200s, weapons in the 300s, and materials in the 400s.
 */
namespace Enums
{
    public enum ResourceTypeEnum
    {
        NONE = 0,
        ACTION_POINTS = 1,

        XP = 10,

        GOLD = 100,
        UNREGISTERED_COINS = 101,

        // 2XX keys
        IRON_KEYS = 200,
        SILVER_KEYS = 201,
        GOLDEN_KEYS = 202,
        DUNGEON_KEYS = 203,

        // 3XX weapons
        WEAPONS = 300,

        // 4XX materials
        RED_CRYSTALS = 400,
        RED_CRYSTAL_DUST = 401,
        GEMS = 402,
        AZURE_CRYSTALS = 403,
        TOME_PAGES = 404,
    }
}
