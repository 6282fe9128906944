using System.Collections.Generic;
using Combat;
using TMPro;
using UnityEngine;

namespace Traits.TraitBehaviours
{
    /// <summary>
    /// One value a trait exposes to its own description.
    /// </summary>
    public readonly struct TraitDescriptionVariable
    {
        private readonly string _name;
        private readonly int _value;
        private readonly bool _isFlag;

        public string Name => _name;
        public int Value => _value;
        public bool IsFlag => _isFlag;
        /// <summary>
        /// Any nonzero value reads as true, so a value built from an int can also be read as a
        /// flag.
        /// </summary>
        public bool FlagValue => _value != 0;

        public TraitDescriptionVariable(string name, int value)
        {
            _name = name;
            _value = value;
            _isFlag = false;
        }

        public TraitDescriptionVariable(string name, bool value)
        {
            _name = name;
            // Flags are stored as 1 or 0 so that Value stays meaningful for flag variables as
            // well.
            _value = value ? 1 : 0;
            _isFlag = true;
        }
    }

    /// <summary>
    /// Base class for a passive perk. Each instance has one target at a time: it is set by
    /// Initialize and cleared by ShutDown. Overrides of those two must call base.
    /// </summary>
    public abstract class TraitBehaviour : MonoBehaviour
    {
        [SerializeField] private string _traitBehaviourName;

        [SerializeField]
        private string _traitBehaviourDescription;

        /// <summary>
        /// Null before Initialize and after ShutDown, so callbacks that run outside that window
        /// must not assume a target.
        /// </summary>
        protected ITraitTarget _traitTarget;

        public string TraitBehaviourName => _traitBehaviourName;
        public string TraitBehaviourDescription => _traitBehaviourDescription;

        /// <summary>
        /// Called by TraitManager on game start and each dungeon level transition.
        /// </summary>
        public virtual void OnDungeonLevelStart()
        {
        }

        /// <summary>
        /// TraitManager calls this before adding the trait to its list, so it runs before any
        /// damage or level-start callback.
        /// </summary>
        public virtual void Initialize(ITraitTarget traitTarget)
        {
            _traitTarget = traitTarget;
        }

        public virtual void ShutDown()
        {
            _traitTarget = null;
        }

        /// <summary>
        /// Called before damage is applied to the player's HP.
        /// Trait may modify damage.Amount (e.g. reduction, nullify).
        /// </summary>
        public virtual void ProcessIncomingDamage(Damage damage)
        {
        }

        /// <summary>
        /// Called after damage has actually been applied to this unit's HP (owner = the damaged unit).
        /// </summary>
        public virtual void OnDamageTaken(Damage damage, ICombatUnit owner)
        {
        }

        /// <summary>
        /// Called after this unit has dealt damage (target = the unit that was hit).
        /// </summary>
        public virtual void OnDamageInflicted(Damage damage, ICombatUnit target)
        {
        }

        /// <summary>
        /// Called when this unit counterattacks; trait may modify the damage dealt back.
        /// </summary>
        public virtual void ProcessCounterAttackDamage(Damage damage)
        {
        }

        /// <summary>
        /// Reports this trait's runtime numbers for the description tokens.
        /// </summary>
        public virtual void CollectDescriptionVariables(List<TraitDescriptionVariable> variables)
        {
        }
    }
}
