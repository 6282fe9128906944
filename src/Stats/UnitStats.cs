/*
 * Stores a unit's stats by ID, seeded from a unit definition, and routes base values and modifiers
 * to the matching Stat. Save data captures and restores only base values. Modifiers are added and
 * removed by instance, and a stat is created on demand when a value or modifier first targets it.
 */
using System.Collections.Generic;
using Game.Save;
using Stats.Modifier;
using UnityEngine;
using Units;

namespace Stats
{
    public class UnitStats : MonoBehaviour
    {
        [SerializeField] private UnitDefinition _unitDefinition;
        
        private Dictionary<StatID, Stat> _statTable = new Dictionary<StatID, Stat>();

        /// <summary>
        /// Without an argument the serialized definition is used. Stats that the definition does
        /// not list keep their current base value and modifiers.
        /// </summary>
        public void ResetFromDefinition(UnitDefinition unitDefinition = null)
        {
            if (unitDefinition == null)
            {
                unitDefinition = _unitDefinition;
            }
            
            if (unitDefinition != null)
            {
                foreach (var statDefinition in unitDefinition.GetStatDefinition())
                {
                    SetStat(statDefinition.Key, statDefinition.Value);
                }
            }
        }

        /// <summary>
        /// Reusing an existing Stat keeps its modifiers, so the new base is rebuilt through them.
        /// </summary>
        public void SetStat(StatID statID, float value)
        {
            if (!_statTable.ContainsKey(statID))
            {
                _statTable[statID] = new Stat(statID);
            }
            
            _statTable[statID].SetBaseValue(value);
        }

        public void AddStat(StatID statID, float value)
        {
            if (!_statTable.ContainsKey(statID))
                _statTable[statID] = new Stat(statID);

            // Adds to the base, not to the modified value: base 5 plus 3 gives base 8, and the
            // modifiers then apply on top.
            _statTable[statID].SetBaseValue(_statTable[statID].BaseValue + value);
        }
        
        /// <summary>
        /// Both getters throw KeyNotFoundException for a stat that was never set, so check HasStat
        /// first when unsure.
        /// </summary>
        public float GetValue(StatID statID)
        {
            return _statTable[statID].Value;
        }

        public float GetBaseValue(StatID statID)
        {
            return _statTable[statID].BaseValue;
        }

        /// <summary>
        /// Only base values are captured, so restoring them leaves modifiers as they currently are.
        /// </summary>
        public List<StatEntry> CaptureBaseValues()
        {
            var entries = new List<StatEntry>(_statTable.Count);
            foreach (var kvp in _statTable)
                entries.Add(new StatEntry { Id = kvp.Key, BaseValue = kvp.Value.BaseValue });
            return entries;
        }

        public void ApplyBaseValues(List<StatEntry> entries)
        {
            foreach (var e in entries)
                SetStat(e.Id, e.BaseValue);
        }

        public void SetModifierList(List<StatsModifier> modifierList)
        {
            foreach (var modifier in modifierList)
            {
                SetModifier(modifier);
            }
        }

        public void RemoveModifierList(List<StatsModifier> modifierList)
        {
            foreach (var modifier in modifierList)
            {
                RemoveModifier(modifier);
            }
        }
        
        public void SetModifier(StatsModifier StatsModifier)
        {
            GetOrCreateStat(StatsModifier.StatID).AddModifier(StatsModifier);
        }

        /// <summary>
        /// Removal looks up the stat by the modifier's ID, and if no stat existed, an empty one is
        /// created first.
        /// </summary>
        public void RemoveModifier(StatsModifier StatsModifier)
        {
            GetOrCreateStat(StatsModifier.StatID).RemoveModifier(StatsModifier);
        }

        public bool HasStat(StatID statID)
        {
            return _statTable.ContainsKey(statID);
        }

        private Stat GetOrCreateStat(StatID statID)
        {
            if (!_statTable.TryGetValue(statID, out var stat))
            {
                stat = new Stat(statID);
                _statTable[statID] = stat;
            }

            return stat;
        }
    }
}
