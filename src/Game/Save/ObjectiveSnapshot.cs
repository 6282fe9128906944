using System;
using System.Collections.Generic;
using Enums;

namespace Game.Save
{
    [Serializable]
    public class ObjectiveSnapshot
    {
        // Index into the setup data's ObjectiveDefinitions, restored onto
        // the matching instance created fresh from the same setup data.
        public int ObjectiveIndex;
        /// <summary>
        /// Progress is applied to an objective rebuilt from setup data, so it is never recomputed
        /// from the board.
        /// </summary>
        public bool Achieved;
        public int Progress;
    }

    [Serializable]
    public class MetricsSnapshot
    {
        // GameEntityId.None while the run is still alive.
        public GameEntityId KilledBy;
        /// <summary>
        /// Tile totals are run-wide counters, not recounted from the restored grid.
        /// </summary>
        public int TotalTilePlaced;
        public int TotalExploredTiles;
        public List<InteractedEntityEntry> InteractedEntities = new List<InteractedEntityEntry>();
    }

    [Serializable]
    public class InteractedEntityEntry
    {
        public GameEntityId EntityId;
        public int Count;

        // null for per-id entries, the dungeon tag for per-tag run-total
        // entries. Per-tag PER-LEVEL counts never appear here: they only
        // exist on tiles already explored, and explored tiles are never
        // rebuilt on resume.
        public string DungeonTag;
    }
}
