using UnityEngine;

namespace Encounters
{
    /// <summary>
    /// Holds the encounter definitions attached to its own GameObject and serves them for dungeon
    /// levels between its minimum and maximum level.
    /// </summary>
    public class EncounterDefinitionPack : MonoBehaviour
    {
        // ***************
        // === Serialized Properties ===
        // ***************

        [SerializeField, Min(1)] private int _distributionTestDungeonLevel = 1;
        [SerializeField, Min(1)] private int _distributionTestSamples = 10000;
        /// <summary>
        /// Inclusive bounds checked by IsLevelInRange; the minimum also becomes each definition's
        /// base level.
        /// </summary>
        [SerializeField] protected int _minLevel = 0;
        [SerializeField] protected int _maxLevel;
        [SerializeField] protected bool _debug = false;

        /// <summary>
        /// Dungeon level the play-mode chance-distribution test spawns at.
        /// MUST stay inside this pack's level range, because weighted chances renormalize per
        /// dungeon level over the pack passed to SelectEncounterDefinition. Enforced as a floor
        /// (never below 1, since weighted chances are only meaningful on 1+).
        /// </summary>
        public int DistributionTestDungeonLevel => Mathf.Max(1, _distributionTestDungeonLevel);
        /// <summary>
        /// How many times the chance-distribution test spawns before logging percentages.
        /// Enforced as a floor (never below 1), so the percentages never divide by zero.
        /// </summary>
        public int DistributionTestSamples => Mathf.Max(1, _distributionTestSamples);

        // ***************
        // === Methods ===
        // ***************
        
        public bool IsLevelInRange(int dungeonLevel)
        {
            // Both ends are inclusive, so a pack whose minimum equals its maximum still covers
            // exactly that one level.
            return dungeonLevel >= _minLevel && dungeonLevel <= _maxLevel;
        }

        /// <summary>
        /// Returns every definition on this object whatever the dungeon level; the level only feeds
        /// the debug log, and packs are picked by level through IsLevelInRange.
        /// </summary>
        public virtual EncounterDefinition[] GetEncounterDefinitions(int dungeonLevel)
        {
            EncounterDefinition[] encounterDefinitions = GetComponents<EncounterDefinition>();

            if (_debug)
            {
                Debug.Log($"EncounterDefinitionPack : Found {encounterDefinitions.Length} encounter definitions for dungeon level {dungeonLevel} in range {_minLevel}-{_maxLevel} ");
            }

            foreach (EncounterDefinition encounterDefinition in encounterDefinitions)
            {
                // Each definition's base level is set to the pack minimum on every call, so a
                // definition shared across packs takes the minimum of the last pack that served
                // it.
                encounterDefinition.SetBaseLevel(_minLevel);
            }

            return encounterDefinitions;
        }
    }
}
