/*
 * Heals once and strengthens the player's combat hits while active, subscribing to the
 * before-deal-damage event on apply and unsubscribing on expire.
 */
using Events;

namespace Buffs.BuffBehaviours
{
    public class BuffBehaviourWildForm : BuffBehaviour
    {
        /// <summary>
        /// Heals once on apply; afterwards every uncancelled player COMBAT hit deals 1 more damage.
        /// </summary>
        public override void OnApply()
        {
            GameEventDispatcher.OnBeforePlayerDealDamage += OnBeforePlayerDealDamage;
            _buffTarget.Heal(_primaryAmount);
        }

        void OnBeforePlayerDealDamage(BeforePlayerDealDamageEvent eventData)
        {
            // Cancelled hits and hits from any source other than COMBAT keep their amount.
            if (eventData.IsCancelled || eventData.Source != DamageEventSourceEnum.COMBAT)
            {
                return;
            }
            eventData.Damage.Amount += 1;
        }

        public override void OnExpire()
        {
            GameEventDispatcher.OnBeforePlayerDealDamage -= OnBeforePlayerDealDamage;
        }
    }
}
