/*
 * Bit flags naming why a card play was refused, so several reasons can be reported at once; NONE
 * means no reason.
 */
namespace Enums
{
    [System.Flags]
    public enum CardPlayRejectionReasonEnum
    {
        NONE = 0,
        WRONG_DRAGGING_STATE = 1 << 0,
        WRONG_GAME_PHASE = 1 << 1,
        RECENT_BOARD_DRAG = 1 << 2,
        NOT_APPLICABLE_ENTITY = 1 << 3,
        CARD_COMPONENT_MISSING = 1 << 4,
        COMBAT_NOT_ONGOING = 1 << 5,
        TILE_IS_FREE = 1 << 6,
        INSUFFICIENT_RESOURCE = 1 << 7,
        INVALID_CAST_TARGET = 1 << 8,
        CUSTOM_LOGIC_DENIED = 1 << 9,

        /// <summary>
        /// Joins two bits, so a test such as (reason &amp; NOT_FEEDBACK_WORTHY) != 0 picks out
        /// either of them.
        /// </summary>
        NOT_FEEDBACK_WORTHY = NOT_APPLICABLE_ENTITY | CUSTOM_LOGIC_DENIED
    }
}
