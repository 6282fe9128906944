/*
 * Bit flags for the kinds of thing a player interaction can touch.
 */
namespace Enums
{
    [System.Flags]
    public enum InteractionCategoryEnum
    {
        NONE = 0,
        PLAYER_HAND_CARD = 1 << 0,
        DUNGEON_CARD = 1 << 1,
        BACKPACK = 1 << 2,
        INVENTORY = 1 << 3,
        COMBAT_PANEL = 1 << 4,
        ENCOUNTER = 1 << 5,

        /// <summary>
        /// ALL ORs the six category bits: 1+2+4+8+16+32 gives 63.
        /// </summary>
        ALL = PLAYER_HAND_CARD | DUNGEON_CARD | BACKPACK | INVENTORY | COMBAT_PANEL | ENCOUNTER
    }
}
