/*
 * Four card categories numbered from 1, so the default value zero names none of them.
 */
namespace Enums
{
    public enum CardTypeEnum
    {
        DUNGEON_TILE = 1,
        DUNGEON_SPELL = 2,
        COMBAT_SPELL = 3,
        PLAYER_SPELL = 4,
    }
}
