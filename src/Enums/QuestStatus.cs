/*
 * Quest status flags starting at bit 1, so zero and bit 0 name no status.
 */
using System;

namespace Enums
{
    [Flags]
    public enum QuestStatus
    {
        Incomplete = 1 << 1,
        Completed = 1 << 2,
    }
}
