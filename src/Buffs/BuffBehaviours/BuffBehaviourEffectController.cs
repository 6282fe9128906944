/*
 * Keeps a charge count and forwards each lifecycle call to every BuffEffect component on the same
 * object. Effects are collected in Awake and registered with this controller, and collected again
 * lazily when the list is still empty at Initialize, SetBuffManager or a bubble-value query.
 * Charges added through AddCharge reach the effects via OnChargeChange and then refresh the
 * bubble, while ApplyCharges overwrites the count without notifying either.
 */
using System.Collections.Generic;
using Buffs.BuffEffects;

namespace Buffs.BuffBehaviours
{
    public class BuffBehaviourEffectController : BuffBehaviour
    {
        protected int _charges;
        public int Charges => _charges;

        /// <summary>
        /// Filled by RegisterEffects; every loop skips entries that compare equal to null.
        /// </summary>
        readonly List<BuffEffect> _effects = new();

        void Awake()
        {
            RegisterEffects();
        }

        public void AddCharge(int amount = 1)
        {
            // Zero changes nothing and an expired buff takes no more charges; negative amounts
            // pass through and lower the count.
            if (amount == 0 || _expired)
            {
                return;
            }

            var previousCharges = _charges;
            _charges += amount;
            // Effects see the old and new counts, for example 2 and 5 for AddCharge(3) from 2,
            // before the bubble is refreshed.
            OnChargeChange(previousCharges, _charges);
            RaiseBubbleValueChanged();
        }

        public override bool TryGetBubbleValue(out int value)
        {
            EnsureEffectsRegistered();

            // The first effect in component order that supplies a value wins, given the current
            // charge count; otherwise the base result is used.
            for (var i = 0; i < _effects.Count; i++)
            {
                if (_effects[i] != null && _effects[i].TryGetBubbleValue(_charges, out value))
                {
                    return true;
                }
            }

            return base.TryGetBubbleValue(out value);
        }

        public override void Initialize(IBuffTarget buffTarget, BuffSetupData setupData)
        {
            base.Initialize(buffTarget, setupData);

            // Registers here if the list is still empty, for example when this runs before Awake.
            EnsureEffectsRegistered();

            for (var i = 0; i < _effects.Count; i++)
            {
                var effect = _effects[i];
                effect?.OnBuffInitialized();
            }
        }

        public override void SetBuffManager(BuffManager buffManater)
        {
            base.SetBuffManager(buffManater);

            EnsureEffectsRegistered();

            for (var i = 0; i < _effects.Count; i++)
            {
                var effect = _effects[i];
                effect?.OnBuffManagerSet();
            }
        }

        public override void OnApply()
        {
            for (var i = 0; i < _effects.Count; i++)
            {
                var effect = _effects[i];
                effect?.OnApply();
            }
        }

        public override void OnTurnStart()
        {
            for (var i = 0; i < _effects.Count; i++)
            {
                var effect = _effects[i];
                effect?.OnTurnStart();
            }
        }

        public override void OnDamageTaken(Events.DamageDealtEvent eventData)
        {
            // Damage after expiry is not forwarded, unlike the other lifecycle calls.
            if (_expired)
            {
                return;
            }

            for (var i = 0; i < _effects.Count; i++)
            {
                var effect = _effects[i];
                effect?.OnDamageTaken(eventData);
            }
        }

        public override void OnExpire()
        {
            for (var i = 0; i < _effects.Count; i++)
            {
                var effect = _effects[i];
                effect?.OnExpire();
            }
        }

        public override int CaptureCharges()
        {
            return _charges;
        }

        public override void ApplyCharges(int charges)
        {
            _charges = charges;
        }

        protected virtual void OnChargeChange(int previousCharges, int currentCharges)
        {
            for (var i = 0; i < _effects.Count; i++)
            {
                var effect = _effects[i];
                effect?.OnChargeChange(previousCharges, currentCharges);
            }
        }

        void EnsureEffectsRegistered()
        {
            // A non-empty list means registration already ran; an object with no effects scans its
            // components again on every call.
            if (_effects.Count > 0)
            {
                return;
            }

            RegisterEffects();
        }

        void RegisterEffects()
        {
            // Cleared first so a repeated call does not add the same effect twice.
            _effects.Clear();

            var effects = GetComponents<BuffEffect>();
            foreach (var effect in effects)
            {
                if (effect == null)
                {
                    continue;
                }

                effect.Register(this);
                _effects.Add(effect);
            }
        }
    }
}
