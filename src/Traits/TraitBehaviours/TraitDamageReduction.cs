using System.Collections.Generic;
using Combat;
using UnityEngine;

namespace Traits.TraitBehaviours
{
    /// <summary>
    /// Reduces every incoming attack by a flat amount before it reaches the player's HP.
    /// </summary>
    public class TraitDamageReduction : TraitBehaviour
    {
        [SerializeField] private int _reduction = 1;

        /// <summary>
        /// Mathf.Max keeps the result at this floor. With reduction 3 and minimum 1, a 2-damage hit
        /// still deals 1, and a 5-damage hit deals 2.
        /// </summary>
        [Tooltip("Damage that gets through no matter how large the reduction. Zero lets a hit be nullified.")]
        [SerializeField]
        private int _minimumDamage = 1;

        public override void ProcessIncomingDamage(Damage damage)
        {
            // Buff ticks and sprout damage are not attacks; they pass through unreduced.
            if (damage.Source == Events.DamageEventSourceEnum.BUFF
                || damage.Source == Events.DamageEventSourceEnum.SPROUT)
                return;

            // Zero or negative damage is left alone, so the minimum never turns a miss into a hit.
            if (damage.Amount <= 0) return;

            damage.Amount = Mathf.Max(_minimumDamage, damage.Amount - _reduction);
        }

        public override void CollectDescriptionVariables(List<TraitDescriptionVariable> variables)
        {
            // These names must match the tokens in the localized description text.
            variables.Add(new TraitDescriptionVariable("trait_amount", _reduction));
            variables.Add(new TraitDescriptionVariable("trait_minimum", _minimumDamage));
        }
    }
}
