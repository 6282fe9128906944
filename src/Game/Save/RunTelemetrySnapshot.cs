using Enums;
using System;
using System.Collections.Generic;

namespace Game.Save
{
    // v5. Everything the end-of-run report needs that is not derivable from
    // the level snapshot. Counters are cumulative for the whole run and survive
    // resumption and death-and-restart. Timing splits play time from menu time
    // via whole-second wall-clock stamps, so process hops are harmless.
    [Serializable]
    public class RunTelemetrySnapshot
    {
        // RunIdResolver seed. Part of identity, never incremented. Preserved
        // from Epoch 2A so telemetry, event log, and snapshot all agree.
        public string RunId = string.Empty;

        // Wall-clock when this run started. Survives death-and-restart.
        public long StartedAtUnixSeconds;

        // Accumulated Canvas-visible seconds BEFORE the current process.
        public float PlaySeconds;

        // Number of times this run was resumed.
        public int ResumeCount;

        // Decks captured into the snapshot at run start. The epoch-3 UI diff
        // compares against Decks.PlayerDeckOrder explicitly; on legacy load
        // the diff uses that same subtraction, because StartingCardCount is
        // PlayerDeckOrder.Count on a current build.
        public List<string> DeckAtStart = new List<string>();

        // Artifacts the hero began the run with.
        public List<string> ArtifactsAtStart = new List<string>();

        // Resolved per-card upgrade levels at run start. Sparse: one entry per
        // card above level 0. Captured by the orchestrator rather than restored
        // by this type, because restoring collapses card instances back to a
        // CardId and would strand a resumed run's deck view.
        public List<CardLevelEntry> DeckLevels = new List<CardLevelEntry>();

        // Cumulative cards played, one entry per distinct card.
        public List<CardCountEntry> CardsPlayed = new List<CardCountEntry>();

        // Cumulative cards leaving the dungeon deck, by card name.
        public List<CardCountEntry> CardsDiscarded = new List<CardCountEntry>();

        // Traps that stopped a card for two or more turns. The log still holds
        // the per-event detail; this is the aggregate the report opens with.
        public List<TrapJamEntry> TrapJams = new List<TrapJamEntry>();

        // Run totals. Kills is enemy-team deaths, the same measure
        // MeanEnemyKillCount uses, so report and simulator agree.
        public int Kills;
        /// <summary>
        /// DamageTaken is a cumulative run total like Kills, so it survives resumption rather than
        /// resetting per level.
        /// </summary>
        public int DamageTaken;

        // High-water mark of hero AP, for the report's "ran out of actions on
        // turn N" aggregate without replaying the log.
        public int MaxActionPointsReached;

        // What the last hero damage was, for the death line. Stores the
        // behaviour's Typeline key and its CardId-or-ItemId name. A name
        // rather than the id, because ItemId.Count reshapes across epochs
        // and a serialized int can silently change what it decodes to.
        // Empty for deaths that are not hero-damage behaviours.
        public string LastDamageKind = string.Empty;
        /// <summary>
        /// Stored as a name alongside LastDamageKind; both stay empty when the last death was not
        /// hero damage.
        /// </summary>
        public string LastDamageId = string.Empty;

        // Deck state for rebuilding a mid-run player's view after death and a
        // fresh setup. Both empty by accident on pre-v5 snapshots.
        public uint ChestSeed;
        /// <summary>
        /// Counted calls into the seeded stream, kept beside ChestSeed so a resume can replay the
        /// stream to the same point.
        /// </summary>
        public int RngCalls;

        // Which Randomness.SeedEpoch the snapshot was captured under. Picks
        // which stream a resume reconstructs; restoring into the other one
        // diverges on the next Random call.
        public uint SeedEpoch;

        // The hero on the screen. 0 means predates v5.1.
        public HeroId HeroId;

        // False on a fresh-install resumed run: no level snapshot yet, so the
        // orchestrator keeps the setup's deck levels rather than overwriting
        // them with a partial capture. Defaults false so a pre-v5.1 file that
        // somehow reached the flag still fails safe.
        public bool HasDeckLevels;

        /// <summary>
        /// Flags a telemetry capture that did not hold every counter; readers should not treat its
        /// totals as complete.
        /// </summary>
        public bool Partial;

        // Run-wide debug latch. Once fired, stays true for the rest of the run.
        public bool Debug;
    }

    /// <summary>
    /// One tally per distinct key, used for both cards played and cards discarded.
    /// </summary>
    [Serializable]
    public class CardCountEntry
    {
        /// <summary>
        /// Card name rather than id, so an enum reshuffle cannot change which card a saved count
        /// belongs to.
        /// </summary>
        public string Key;
        public int Count;
    }

    /// <summary>
    /// One entry per card and trap pair that jammed for two or more turns.
    /// </summary>
    [Serializable]
    public class TrapJamEntry
    {
        public string Card;
        public string Trap;

        // Damage over the whole jam. The log has per-turn detail.
        public int TrapDamage;
        /// <summary>
        /// Length of the jam in turns; by the recording rule it is always at least two.
        /// </summary>
        public int Turns;
    }
}
