using Enums;
using System;

namespace Game.Save
{
    /// <summary>
    /// Turn counters and per-turn exploration tallies needed to resume inside the same turn.
    /// </summary>
    [Serializable]
    public class RunContextSnapshot
    {
        public GameModeEnum GameMode;
        public HeroId SelectedHeroId;
        public int DungeonLevel;
        public int DungeonShiftCount;
        public int GameTurnNumber;
        public int LevelTurnNumber;
        /// <summary>
        /// Per-turn counters are saved because they reset only at turn start, and a resumed turn
        /// must not grant exploration action points twice.
        /// </summary>
        public int NewRoomsExploredInThisTurn;
        public int NewTileExploredInThisTurn;
        public bool ExplorationActionPointsGainedThisTurn;
        public int NewRoomsUsedByActionPointGain;
        public int NewTilesUsedByActionPointGain;
        public int SessionExperienceGained;
        public int PrestigeLevelAtStart;

        // True when the snapshot was captured while the dungeon card was
        // still flipped: its encounters exist in the scene but no turn has
        // been committed. Restore keeps LevelTurnNumber equal to
        // GameTurnNumber so the card is re-triggered rather than skipped.
        public bool ResumeMidTurn;

        // The phase the save was made in. Load resumes whatever this says: all
        // three phases are committed states and no effect depends on the
        // flip-card preview trigger this field used to select.
        public GamePhaseEnum GamePhase;
    }
}
