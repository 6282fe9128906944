/*
 * Recomputes a unit's level-dependent stats from its definition. HP and armor get their current
 * and max values from base and per-level stats, and current action points are clamped to the
 * maximum. A separate call raises current HP and armor by whatever modifiers add to their max.
 */
using UnityEngine;

namespace Stats
{
    public class UnitStatsBuillder
    {
        public static UnitStatDefinition[] _unitStatDefinitionTable =
        {
            new UnitStatDefinition()
            {
                StatID = StatID.HP_CURRENT,
                BaseStatID = StatID.HP_BASE,
                PerLevelStatID = StatID.HP_PER_LEVEL,
                MaxStatID = StatID.HP_MAX
            },
            new UnitStatDefinition()
            {
                StatID = StatID.ARMOR_CURRENT,
                BaseStatID = StatID.ARMOR_BASE,
                PerLevelStatID = StatID.ARMOR_PER_LEVEL,
                MaxStatID = StatID.ARMOR_MAX
            },
        };
        
        public static void BuildByLevel(UnitStats unitStats, int level)
        {
            // The reset uses the unit's serialized definition. Any BASE, PER_LEVEL or MAX stat
            // that it does not define, and that was not set earlier, makes GetBaseValue throw
            // below.
            unitStats.ResetFromDefinition();

            foreach (var definition in _unitStatDefinitionTable)
            {
                var baseStat = unitStats.GetBaseValue(definition.BaseStatID);
                var perLevelStat = unitStats.GetBaseValue(definition.PerLevelStatID);
                // Level 1 gives the base value. With base 10 and 2 per level, level 3 gives 10 + 2
                // * 2 = 14. A max of zero counts as unset and takes this value.
                var currentStat = baseStat + perLevelStat * (level - 1);
                var maxStat = unitStats.GetBaseValue(definition.MaxStatID);
                maxStat = maxStat == 0 ? currentStat : maxStat;
                unitStats.SetStat(definition.StatID, currentStat);
                unitStats.SetStat(definition.MaxStatID, maxStat);
            }

            // ACTION_POINT_MAX and CURRENT_ACTION_POINT have no BASE/PER_LEVEL pairs.
            // An unset CURRENT starts at MAX; a carried-over CURRENT never exceeds MAX.
            var actionPointMax = unitStats.GetBaseValue(StatID.ACTION_POINT_MAX);
            var currentActionPoint = unitStats.GetBaseValue(StatID.CURRENT_ACTION_POINT);
            currentActionPoint = currentActionPoint == 0 ? actionPointMax : Mathf.Min(currentActionPoint, actionPointMax);
            unitStats.SetStat(StatID.CURRENT_ACTION_POINT, currentActionPoint);
        }

        public static void GrantModifiedMaxHeadroom(UnitStats unitStats)
        {
            foreach (var definition in _unitStatDefinitionTable)
            {
                if (!unitStats.HasStat(definition.StatID) || !unitStats.HasStat(definition.MaxStatID))
                    continue;

                // The gain is what modifiers add on top of the base max: a base max of 20 raised
                // to 25 gives 5, which lifts a current base of 14 to 19. Each call adds the gain
                // again.
                var gain = unitStats.GetValue(definition.MaxStatID) - unitStats.GetBaseValue(definition.MaxStatID);
                if (gain <= 0)
                    continue;

                unitStats.SetStat(definition.StatID, unitStats.GetBaseValue(definition.StatID) + gain);
            }
        }
    }
}
