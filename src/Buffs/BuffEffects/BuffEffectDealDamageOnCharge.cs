/*
 * Damages the buff target through the controller once the charge count reaches a set threshold,
 * and shows on the bubble how many charges are still needed.
 */
using Enums;
using UnityEngine;

namespace Buffs.BuffEffects
{
    public class BuffEffectDealDamageOnCharge : BuffEffect
    {
        [SerializeField]
        int _chargesBeforeDamage = 1;
        [SerializeField]
        DamageTypeEnum _damageType;

        [SerializeField]
        int _damageAmount = 1;
        [SerializeField]
        bool _expireOnDamageDealt = false;

        public override bool TryGetBubbleValue(int charges, out int value)
        {
            // A threshold of 3 with 1 charge shows 2. Past the threshold it shows 0, never a
            // negative number.
            value = Mathf.Max(0, _chargesBeforeDamage - charges);
            return true;
        }

        public override void OnChargeChange(int previousCharges, int currentCharges)
        {
            if (currentCharges < _chargesBeforeDamage)
            {
                return;
            }

            // Expiring first does not skip the damage below. Every charge change that ends at or
            // above the threshold deals damage again.
            if (_expireOnDamageDealt)
            {
                ExpireMe();
            }            

            _controller.BuffTarget.Damage(_damageType, _damageAmount);
        }
    }
}
