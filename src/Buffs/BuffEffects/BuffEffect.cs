/*
 * Base for effect components tied to a BuffBehaviourEffectController. Register stores the
 * controller, and the virtual hooks for lifecycle, damage and charge changes do nothing unless a
 * subclass overrides them.
 */
using Buffs.BuffBehaviours;
using Events;
using UnityEngine;

namespace Buffs.BuffEffects
{
    public abstract class BuffEffect : MonoBehaviour
    {
        protected BuffBehaviourEffectController _controller;

        public void Register(BuffBehaviourEffectController controller)
        {
            _controller = controller;
        }

        /// <summary>
        /// Calls the stored controller without a null check, so Register must have run first.
        /// </summary>
        public void ExpireMe()
        {
            _controller.ExpireMe();
        }

        // Called after BuffManager SetUp
        public virtual void OnBuffInitialized()
        {
        }

        // Called after Buff Added to the BuffMamanger
        public virtual void OnBuffManagerSet()
        {
        }

        public virtual void OnApply()
        {
        }

        public virtual void OnTurnStart()
        {
        }

        public virtual void OnDamageTaken(DamageDealtEvent eventData)
        {
        }

        public virtual void OnChargeChange(int previousCharges, int currentCharges)
        {
        }

        public virtual void OnExpire()
        {
        }

        /// <summary>
        /// By default there is no bubble value, so the bubble hides; subclasses may derive one from
        /// the charge count they are given.
        /// </summary>
        public virtual bool TryGetBubbleValue(int charges, out int value)
        {
            value = 0;
            return false;
        }
    }
}
