/*
 * Carries one hit as a mutable object, so event handlers and traits can change its values before
 * CombatLogic.InflictsDamage applies it.
 */
using Events;
using Enums;
using UnityEngine;

namespace Combat
{
    public class Damage
    {
        /// <summary>
        /// After InflictsDamage runs, this holds only the armour plus HP actually lost, never more
        /// than the defender had.
        /// </summary>
        public int Amount;
        public DamageTypeEnum Type;
        public DamageEventSourceEnum Source;
        public GameObject Attacker;
        
        public Damage(DamageTypeEnum type, int amount, DamageEventSourceEnum source = DamageEventSourceEnum.CARDS, GameObject attacker = null)
        {
            this.Type = type;
            this.Amount = amount;
            this.Source = source;
            this.Attacker = attacker;
        }
    }
}
