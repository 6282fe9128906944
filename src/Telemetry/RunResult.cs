using System.Collections.Generic;
using Enums;

namespace Telemetry
{
    /// <summary>
    /// Figures of one finished run: the mode it was played in and its meaning (the dungeon and the level
    /// FLOORS shifted to, the floor it ended on, the shifts carried out), how it went (the outcome, the
    /// turns played, whether the hero died) and what it produced (gold, Px, the loot banked).
    ///
    /// The dungeon is the mode's reference identity: the design `SimpleName` a frozen-dungeon mode spins,
    /// the slot key an authored-dungeon mode keeps (INFINITE has none). The level is the shift step, zero
    /// in SINGLE and INFINITE.
    ///
    /// The Px granted is recorded as the outcome rewarded it; the baseline share is only moved into the
    /// balance at end of run, when the Px actually lands.
    /// </summary>
    internal struct RunResult
    {
        /// <summary>
        /// End time in seconds since the Unix epoch.
        /// </summary>
        public long EndedAtUnixSeconds;
        public GameModeEnum Mode;
        /// <summary>
        /// Empty or null in INFINITE, which has no reference dungeon.
        /// </summary>
        public string DungeonId;
        /// <summary>
        /// Zero in SINGLE and INFINITE; only FLOORS counts shift steps.
        /// </summary>
        public int DungeonLevel;
        public bool LastFloorReached;
        public int ShiftCount;
        public int Turns;
        public GameEndOutcome Outcome;
        public bool PlayerDead;
        public int GoldLooted;
        public int GoldEarned;
        /// <summary>
        /// The Px granted as the outcome rewarded it, before any transfer.
        /// </summary>
        public int PxEarned;
        public int DungeonTier;
        /// <summary>
        /// The share of XP moved into the balance at end of run; with 40 and 500 Px earned, 200 are
        /// transferred.
        /// </summary>
        public int XpTransferPercent;
        public int PxTransferred;
        /// <summary>
        /// One entry per banked item id.
        /// </summary>
        public List<RunLootEntry> Loot;
    }
}
