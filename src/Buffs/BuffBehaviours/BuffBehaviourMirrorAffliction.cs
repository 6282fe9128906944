/*
 * Between apply and expire, each positive hit dealt to the player is repeated on the buff's target
 * with the same damage type and amount.
 */
using Combat;
using Events;

namespace Buffs.BuffBehaviours
{
    public class BuffBehaviourMirrorAffliction : BuffBehaviour
    {
        public override void OnApply()
        {
            GameEventDispatcher.OnDamageDealt += OnDamageDealt;
        }

        public override void OnExpire()
        {
            GameEventDispatcher.OnDamageDealt -= OnDamageDealt;
        }

        void OnDamageDealt(DamageDealtEvent eventData)
        {
            if (!eventData.TargetIsPlayer)
            {
                return;
            }

            var damage = eventData.Damage;
            if (damage == null || damage.Amount <= 0)
            {
                return;
            }

            _buffTarget.Damage(damage.Type, damage.Amount);
        }
    }
}
