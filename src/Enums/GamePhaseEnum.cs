/*
 * Game phases as bit flags, so one check can accept several phases in a single mask; NONE is zero
 * and matches nothing.
 */
using System;

namespace Enums
{
    [Flags]
    public enum GamePhaseEnum
    {
        NONE = 0,

        // Flags
        SYSTEM = 1 << 0,
        DUNGEON_CARD_TURN = 1 << 1,
        DUNGEON_TILE_PLACEMENT = 1 << 2,
        COMBAT_TURN = 1 << 3,
        BLOCKED_EXPLORATION = 1 << 4,
        DUNGEON_TILE_INTERACTION = 1 << 5,
    }
}
