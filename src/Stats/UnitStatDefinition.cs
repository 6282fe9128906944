using Enums;

namespace Stats
{
    /// <summary>
    /// Mapping triplet between a unit stat and its base / per-level / max sources.
    /// Shared by UnitSO (design-time stat creation) and UnitStats (runtime max resync).
    /// </summary>
    public struct UnitStatDefinition
    {
        /// <summary>
        /// One entry maps a live stat to the stats holding its base, per-level gain and cap.
        /// </summary>
        public StatID StatID;
        public StatID BaseStatID;
        public StatID PerLevelStatID;
        public StatID MaxStatID;
    }
}
