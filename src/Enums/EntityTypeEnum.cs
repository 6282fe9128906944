/*
 * Kinds of entity, from tables and cards to tiles, encounters, items and walls, numbered 0 to 12
 * with NONE at zero.
 */
namespace Enums
{
    // Do not change for backwards compatibility 
    public enum EntityTypeEnum
    {
        NONE = 0,
        DUNGEON_TABLE = 1,
        CARD_TABLE = 2,
        DUNGEON_TILE_CARD = 3,
        DUNGEON_SPELL_CARD = 4,
        COMBAT_SPELL_CARD = 5,
        ITEM_CARD = 6,
        DUNGEON_TILE = 7,
        ENCOUNTER = 8,
        ITEM = 9,
        GRID_WALL = 10,
        DUNGEON_TILE_DEFINITION = 11,
        /// <summary>
        /// PLAYER_SPELL_CARD follows the non-card kinds at 12 instead of joining the card kinds at
        /// 3–6, so every earlier number is unchanged.
        /// </summary>
        PLAYER_SPELL_CARD = 12,
    }
}
