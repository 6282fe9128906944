/*
 * Each turn start deals PrimaryAmount damage of the serialized type to the buff target and emits a
 * "-amount" message; a zero or negative amount skips both.
 */
using Enums;
using UnityEngine;

namespace Buffs.BuffBehaviours
{
    public class BuffBehaviourDamageOverTime : BuffBehaviour
    {
        [SerializeField]
        DamageTypeEnum _damageType = DamageTypeEnum.PHYSICAL;

        public override void OnApply()
        {
            // No onapply effect beyond turn start
        }

        public override void OnTurnStart()
        {
            if (_primaryAmount <= 0)
            {
                return;
            }

            _buffTarget.Damage(_damageType, _primaryAmount);
            EmitMessage("-" + _primaryAmount);
        }
    }
}
