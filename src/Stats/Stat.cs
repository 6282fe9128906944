/*
 * Keeps a base value and a set of modifiers for one stat and caches the result. Every change to
 * either rebuilds the value from the base by applying modifier groups in priority order.
 */
using System;
using System.Collections.Generic;
using Stats.Modifier;

namespace Stats
{
    public class Stat
    {
        private readonly StatID _statID;
        
        private float _baseValue;
        private float _value;

        public StatID ID => _statID;

        public float BaseValue => _baseValue;

        public float Value => _value;

        /// <summary>
        /// A set, so adding the same modifier instance twice counts only once.
        /// </summary>
        private HashSet<StatsModifier> _modifierList = new HashSet<StatsModifier>();

        public Stat(StatID statID)
        {
            _statID = statID;
        }

        public void SetBaseValue(float baseValue)
        {
            _baseValue = baseValue;
            Build();
        }

        public void AddModifier(StatsModifier modifier)
        {
            _modifierList.Add(modifier);
            Build();
        }

        public void RemoveModifier(StatsModifier modifier)
        {
            _modifierList.Remove(modifier);
            Build();
        }

        private void Build()
        {
            _value = _baseValue;
            
            // Enum.GetValues returns the priorities in ascending numeric order, so the groups
            // apply in that order. Within a group, the set's enumeration order is used.
            foreach (ModifierPriority priority in Enum.GetValues(typeof(ModifierPriority)))
            {
                ApplyByPriority(priority);
            }
        }

        private void ApplyByPriority(ModifierPriority priority)
        {
            foreach (var modifier in _modifierList)
            {
                if (modifier.Priority == priority)
                {
                    _value = modifier.Apply(_value);
                }
            }
        }
    }
}
