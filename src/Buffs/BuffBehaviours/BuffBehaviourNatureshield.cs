/*
 * Changes the first damage the player is about to take, then expires itself: subscribed on apply,
 * it rewrites that hit's amount, shows the absorbed part, and unsubscribes on expire.
 */
using Events;
using UnityEngine;

namespace Buffs.BuffBehaviours
{
    public class BuffBehaviourNatureshield : BuffBehaviour
    {
        bool _hasAbsorbedDamage;

        public override void OnApply()
        {
            GameEventDispatcher.OnBeforePlayerTakeDamage += OnBeforePlayerTakeDamage;
        }

        public override void OnExpire()
        {
            GameEventDispatcher.OnBeforePlayerTakeDamage -= OnBeforePlayerTakeDamage;
        }

        void OnBeforePlayerTakeDamage(BeforePlayerTakeDamageEvent eventData)
        {
            if (_hasAbsorbedDamage)
            {
                return;
            }

            var previousDamageAmount = eventData.Damage.Amount;
            // Integer halving with a floor of 1: 7 becomes 3 with 4 shown as absorbed, while 1
            // becomes 0 and then 1, absorbing nothing and showing no message.
            var reducedDamage = previousDamageAmount / 2;
            if (reducedDamage < 1)
            {
                reducedDamage = 1;
            }

            var absorbedDamage = previousDamageAmount - reducedDamage;
            if (absorbedDamage > 0)
            {
                EmitMessage($"[{absorbedDamage}]");
            }

            UnityEngine.Debug.Log($"Nature Shield reduces incoming damage from {previousDamageAmount} to {reducedDamage}");
            eventData.Damage.Amount = reducedDamage;
            _hasAbsorbedDamage = true;
            ExpireMe();
        }
    }
}
