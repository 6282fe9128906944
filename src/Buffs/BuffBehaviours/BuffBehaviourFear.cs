/*
 * Clears the target's exploration block on apply and on restore, resuming exploration only on
 * apply, and resets the block on expire. With WEAKEN_ATTACK enabled it lowers counter-attack
 * damage by 1, floored at 0: 3 becomes 2 and 0 stays 0.
 */
using Cards.Upgrades;
using Enums;
using UnityEngine;

namespace Buffs.BuffBehaviours
{
    [SupportsCardFeature(CardFeature.WEAKEN_ATTACK)]
    public class BuffBehaviourFear : BuffBehaviour
    {
        const int WeakenAttackAmount = 1;

        public override void ProcessCounterAttackDamage(Combat.Damage damage)
        {
            if (!HasFeature(CardFeature.WEAKEN_ATTACK))
            {
                return;
            }

            damage.Amount = Mathf.Max(0, damage.Amount - WeakenAttackAmount);
        }

        public override void OnApply()
        {
            _buffTarget.SetBlockExploration(false);
            Managers.GlobalManager.GameManager.ProcedWithExploration();
        }

        public override void OnRestore()
        {
            _buffTarget.SetBlockExploration(false);
        }

        public override void OnExpire()
        {
            _buffTarget.ResetBlockExploration();
        }
    }
}
