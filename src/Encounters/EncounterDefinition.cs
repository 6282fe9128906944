/*
 * Describes a weighted encounter: a level window, a spawn chance that grows per level above a base
 * level up to a cap, and an amount range that widens per level, optionally shaped by a curve.
 * Election walks down through sub-packs, taking the first eligible sub-definition at each layer
 * and carrying the topmost loot table override found along the way. When the elected definition
 * lacks that override, a clone is made to carry it. Transient and cloned definitions live on
 * hidden game objects that are neither saved nor listed in the hierarchy.
 */
using LazySquirrelLabs.MinMaxRangeAttribute;
using UnityEngine;
using UnityEngine.Serialization;

namespace Encounters
{
    public class EncounterDefinition : MonoBehaviour
    {
        /// <summary>
        /// Base spawn chance as a percentage, compared against a roll from 0 to 100 in
        /// ChanceMatched.
        /// </summary>
        [SerializeField]
        [Range(1f, 100f)]
        int _chance;
        [SerializeField]
        [MinMaxRange(0, 100)]
        private Vector2 _amountRange = new Vector2(1f, 1f);
        [SerializeField]
        private bool _amountCurve;
        [SerializeField]
        private AnimationCurve _amountCurveData = AnimationCurve.Linear(0f, 0f, 1f, 1f);
        /// <summary>
        /// Inclusive level window, rounded to integers. Both ends are checked in IsLevelInRange.
        /// </summary>
        [SerializeField]
        [MinMaxRange(1, 200)]
        private Vector2 _levelRange;
        [SerializeField]
        private float _chancePerLevel = 0f;
        [SerializeField]
        private int _chanceMax = 100;
        [SerializeField]
        [MinMaxRange(0, 100)]
        private Vector2 _amountRangePerLevel;

        [SerializeField]
        GameObject _encounterControllerPrefab;
        [SerializeField]
        GameObject _gameEntityPrefab;

        [SerializeField]
        EncounterDefinitionPack _subEncounterPack = null;

        [SerializeField]
        [Tooltip("Optional. Replaces the loot tree of the spawned entity - what it drops, not when: an entity with a LootTable keeps its own timing, and one with none pays this once, when its encounter terminates. Applies to whatever this definition elects, through its sub-pack too, and wins over an override set further down.")]
        private Loot.LootTableBase _lootTableOverride = null;

        [SerializeField]
        private bool _debug;

        GameObject _encounterSpawnerObject;

        /// <summary>
        /// Levels at or below this contribute no per-level chance or amount growth.
        /// </summary>
        private int _baseLevel = 1;

        /// <summary>
        /// Any value above -1 forces the amount, so a forced amount of 0 is honoured.
        /// </summary>
        private const int NO_FORCED_AMOUNT = -1;
        private const float INCLUSIVE_ROLL_OFFSET = 1f;

        private int _forcedAmount = NO_FORCED_AMOUNT;

        public GameObject EncounterControllerPrefab => _encounterControllerPrefab;
        public GameObject GameEntityPrefab => _gameEntityPrefab;
        public GameObject EncounterSpawnerObject => _encounterSpawnerObject;
        public Vector2 LevelRange => _levelRange;

        public Loot.LootTableBase LootTableOverride => _lootTableOverride;

        public void SetBaseLevel(int baseLevel)
        {
            _baseLevel = baseLevel;
        }

        public void SetEncounterSpawnerObject(GameObject encounterSpawnerObject) => _encounterSpawnerObject = encounterSpawnerObject;
        public void SetGameEntityPrefab(GameObject gameEntityPrefab) => _gameEntityPrefab = gameEntityPrefab;
        public void SetEncounterControllerPrefab(GameObject encounterControllerPrefab) => _encounterControllerPrefab = encounterControllerPrefab;
        public void SetForcedAmount(int forcedAmount) => _forcedAmount = forcedAmount;
        public void SetLootTableOverride(Loot.LootTableBase lootTableOverride) => _lootTableOverride = lootTableOverride;

        public static EncounterDefinition CreateTransient(string name, GameObject encounterControllerPrefab, GameObject gameEntityPrefab, GameObject encounterSpawnerObject, int forcedAmount = NO_FORCED_AMOUNT)
        {
            // Only the prefabs, the spawner and the forced amount are set. Chance, ranges and base
            // level keep their field defaults.
            var encounterDefinition = new GameObject(name) { hideFlags = HideFlags.HideAndDontSave }.AddComponent<EncounterDefinition>();
            encounterDefinition.SetGameEntityPrefab(gameEntityPrefab);
            encounterDefinition.SetEncounterControllerPrefab(encounterControllerPrefab);
            encounterDefinition.SetEncounterSpawnerObject(encounterSpawnerObject);
            encounterDefinition.SetForcedAmount(forcedAmount);
            return encounterDefinition;
        }

        public EncounterDefinition Clone()
        {
            // Copies both serialized and runtime fields. The curve, prefabs, sub-pack and override
            // are shared references, not duplicates.
            var encounterDefinition = new GameObject(name + " (Clone)") { hideFlags = HideFlags.HideAndDontSave }.AddComponent<EncounterDefinition>();
            encounterDefinition._chance = _chance;
            encounterDefinition._amountRange = _amountRange;
            encounterDefinition._amountCurve = _amountCurve;
            encounterDefinition._amountCurveData = _amountCurveData;
            encounterDefinition._levelRange = _levelRange;
            encounterDefinition._chancePerLevel = _chancePerLevel;
            encounterDefinition._chanceMax = _chanceMax;
            encounterDefinition._amountRangePerLevel = _amountRangePerLevel;
            encounterDefinition._encounterControllerPrefab = _encounterControllerPrefab;
            encounterDefinition._gameEntityPrefab = _gameEntityPrefab;
            encounterDefinition._subEncounterPack = _subEncounterPack;
            encounterDefinition._lootTableOverride = _lootTableOverride;
            encounterDefinition._debug = _debug;
            encounterDefinition._encounterSpawnerObject = _encounterSpawnerObject;
            encounterDefinition._baseLevel = _baseLevel;
            encounterDefinition._forcedAmount = _forcedAmount;
            return encounterDefinition;
        }

        // Given a dungeon level, it determines if this encounter should be spawned or if it contains sub encounters, then it delegates the decision to the first eligible sub encounter.
        public EncounterDefinition GetEncounterDefinition(int dungeonLevel)
        {
            // When the elected definition already carries the resolved override it is returned as is;
            // otherwise a clone carries it, so the shared definition stays untouched.
            EncounterDefinition elected = ElectEncounterDefinition(dungeonLevel, out Loot.LootTableBase lootTableOverride);
            // Reference comparison: the shared definition is returned when it already holds
            // exactly the resolved override (including both being null).
            if (elected._lootTableOverride == lootTableOverride)
                return elected;

            EncounterDefinition forked = elected.Clone();
            forked.SetLootTableOverride(lootTableOverride);
            return forked;
        }

        public EncounterDefinition ElectEncounterDefinition(int dungeonLevel, out Loot.LootTableBase lootTableOverride)
        {
            lootTableOverride = null;
            // A carried override beats one set further down - a pack is a set of alternatives
            // for one elected encounter, it does not get to choose between the two layers.
            return Elect(dungeonLevel, ref lootTableOverride);
        }

        private EncounterDefinition Elect(int dungeonLevel, ref Loot.LootTableBase carried)
        {
            // Only the first non-null override met on the way down is kept, so an upper layer's
            // override wins over a lower one's.
            if (carried == null) carried = _lootTableOverride;

            if (_debug) Debug.Log($"EncounterDefinition : GetEncounterDefinition on {(_subEncounterPack != null ? _subEncounterPack.gameObject.name : null)} for dungeon level {dungeonLevel}");

            if (_subEncounterPack != null)
            {
                var subEncounterDefinitions = _subEncounterPack.GetEncounterDefinitions(dungeonLevel);
                if (_debug) Debug.Log($"EncounterDefinition : Found {subEncounterDefinitions.Length} sub-encounters in pack {_subEncounterPack.gameObject.name} for dungeon level {dungeonLevel}");

                foreach (var subEncounterDefinition in subEncounterDefinitions)
                {
                    // IsEligible rolls a fresh chance on each call, so the same pack can elect
                    // different sub-definitions across calls. Earlier entries in the pack get the
                    // first roll.
                    if (subEncounterDefinition.IsEligible(dungeonLevel))
                    {
                        // Writes the spawner onto the shared sub-definition before recursing, so
                        // the elected definition reports this definition's spawner.
                        subEncounterDefinition.SetEncounterSpawnerObject(_encounterSpawnerObject);
                        return subEncounterDefinition.Elect(dungeonLevel, ref carried);
                    }
                }
            }

            if (_debug) Debug.Log($"EncounterDefinition : No eligible sub-encounters found in pack {_subEncounterPack?.gameObject.name} for dungeon level {dungeonLevel}. Checking self eligibility.");
            // Falls back to this definition itself, whether or not it has a pack, when no
            // sub-definition was eligible.
            return this;
        }

        public int CalculateAmount(int dungeonLevel)
        {
            if (_forcedAmount > NO_FORCED_AMOUNT) return _forcedAmount;

            // Example: base 1, level 5, range (2,4), per level (0.5,1.5). That gives 4 levels, so
            // min = 2+2 = 4 and max = 4+6 = 10.
            dungeonLevel = Mathf.Max(0, dungeonLevel - _baseLevel);
            int minAmount = Mathf.RoundToInt(_amountRange.x) + Mathf.FloorToInt(dungeonLevel * _amountRangePerLevel.x);
            int maxAmount = Mathf.RoundToInt(_amountRange.y) + Mathf.FloorToInt(dungeonLevel * _amountRangePerLevel.y);

            if (_amountCurve && _amountCurveData != null)
            {
                // The curve reshapes a uniform 0..1 roll into the blend weight between min and
                // max, then rounds. A linear curve keeps the spread uniform.
                float value = _amountCurveData.Evaluate(UnityEngine.Random.value);
                return Mathf.RoundToInt(Mathf.Lerp(minAmount, maxAmount, value));
            }

            // Integer Random.Range excludes the max, so one is added to keep the max amount itself
            // reachable.
            return UnityEngine.Random.Range(minAmount, maxAmount + 1);
        }

        public bool IsEligible(int dungeonLevel)
        {
            // The chance is rolled only when the level is in range, because of short-circuit
            // evaluation.
            return IsLevelInRange(dungeonLevel) && ChanceMatched(dungeonLevel);
        }

        public bool IsLevelInRange(int dungeonLevel)
        {
            // When there is no sub-pack, the game entity prefab must be set, since its name is
            // read even with debug off.
            string gameEntityPrefabName = _subEncounterPack != null ? _subEncounterPack.gameObject.name : _gameEntityPrefab.gameObject.name;
            int minLevel = Mathf.RoundToInt(_levelRange.x);
            int maxLevel = Mathf.RoundToInt(_levelRange.y);
            if (_debug) Debug.Log($"EncounterDefinition : {gameEntityPrefabName} Checking level range {dungeonLevel} vs {minLevel}-{maxLevel}");
            return dungeonLevel >= minLevel && dungeonLevel <= maxLevel;
        }

        public bool ChanceMatched(int dungeonLevel)
        {
            // Example: chance 30, per level 2, base 1, level 6. That gives 5 levels and a
            // threshold of 40, capped by _chanceMax, so the check passes when the roll is below
            // 41.
            dungeonLevel = Mathf.Max(0, dungeonLevel - _baseLevel);
            float encounterRoll = UnityEngine.Random.Range(0f, 100f);
            float chanceThreshold = Mathf.Min(_chance + dungeonLevel * _chancePerLevel, _chanceMax);
            if (_debug) Debug.Log($"EncounterDefinition : Checking chance {encounterRoll:0.##} < {chanceThreshold:0.##}% (+{INCLUSIVE_ROLL_OFFSET})");
            // The added 1 lets a threshold of 100 pass even on a roll of exactly 100.
            return encounterRoll < chanceThreshold + INCLUSIVE_ROLL_OFFSET;
        }

        private void OnValidate()
        {
            // The editor runs this when values change. The checks below concern only an assigned
            // override.
            if (_lootTableOverride == null) return;

            // Only the root of a loot table prefab asset can be recorded by a saved run.
            if (_lootTableOverride.transform.parent != null || _lootTableOverride.gameObject.scene.IsValid())
                Debug.LogWarning($"ENCOUNTER DEFINITION : the loot table override '{_lootTableOverride.name}' on {name} is not the root of a loot table prefab - a saved run cannot record it, so the encounter loses it when the run is resumed.", this);

            // The spawn pitches the LootDrop among the entity's puffs; without a
            // DamageNumberSpawner there is no puff, and the drop lands unannounced.
            if (_gameEntityPrefab != null && !_gameEntityPrefab.TryGetComponent<Visual.DamageNumbers.DamageNumberSpawner>(out _))
                Debug.LogWarning($"ENCOUNTER DEFINITION : {_gameEntityPrefab.name} on {name} has no DamageNumberSpawner - the loot of '{_lootTableOverride.name}' will be granted without a pickup message.", this);
        }
    }
}
