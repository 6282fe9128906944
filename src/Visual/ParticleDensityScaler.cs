/*
 * Awake records the authored emission values of the particle systems this scaler owns. Apply
 * rewrites rates, burst counts and max particles as each authored value times
 * ParticleDensity.Factor, always starting from the recorded originals so repeated changes never
 * compound. OnEnable subscribes to the change event and applies at once, so a re-enable catches up
 * on changes made while disabled.
 */
using System.Collections.Generic;
using Settings;
using UnityEngine;

namespace Visual
{
    // KISS/SRP: scales every ParticleSystem of a prefab instance by
    // ParticleDensity. Authored rates/counts are captured on Awake and the
    // multipliers are reapplied when the setting changes.
    public class ParticleDensityScaler : MonoBehaviour
    {
        /// <summary>
        /// Snapshot of one system's authored values; the bursts are held in their own copied array.
        /// </summary>
        private struct Authored
        {
            public ParticleSystem System;
            public float RateOverTime;
            public float RateOverDistance;
            public ParticleSystem.Burst[] Bursts;
            public int MaxParticles;
        }

        private readonly List<Authored> _authored = new List<Authored>();
        /// <summary>
        /// Starts at 1, matching the authored values, so a factor of 1 on first enable skips the
        /// rewrite.
        /// </summary>
        private float _appliedFactor = 1f;

        private void Awake()
        {
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
            {
                // A system under a nested scaler belongs to that scaler, so it is left out here to
                // avoid scaling it twice.
                bool nested = ps.GetComponentInParent<ParticleDensityScaler>(true) != this;
                if (nested) continue;

                ParticleSystem.EmissionModule emission = ps.emission;
                ParticleSystem.Burst[] bursts = new ParticleSystem.Burst[emission.burstCount];
                emission.GetBursts(bursts);

                _authored.Add(new Authored
                {
                    System = ps,
                    RateOverTime = emission.rateOverTimeMultiplier,
                    RateOverDistance = emission.rateOverDistanceMultiplier,
                    Bursts = bursts,
                    MaxParticles = ps.main.maxParticles
                });
            }
        }

        private void OnEnable()
        {
            ParticleDensity.OnChanged += Apply;
            Apply();
        }

        private void OnDisable()
        {
            ParticleDensity.OnChanged -= Apply;
        }

        private void Apply()
        {
            float factor = ParticleDensity.Factor;
            if (Mathf.Approximately(factor, _appliedFactor)) return;
            _appliedFactor = factor;

            foreach (Authored entry in _authored)
            {
                // Systems destroyed since Awake compare equal to null in Unity and are skipped.
                if (entry.System == null) continue;

                ParticleSystem.EmissionModule emission = entry.System.emission;
                emission.rateOverTimeMultiplier = entry.RateOverTime * factor;
                emission.rateOverDistanceMultiplier = entry.RateOverDistance * factor;

                ParticleSystem.Burst[] bursts = new ParticleSystem.Burst[entry.Bursts.Length];
                for (int i = 0; i < bursts.Length; i++)
                {
                    bursts[i] = entry.Bursts[i];
                    // Each burst is copied whole and only its count is replaced, keeping its time,
                    // cycles and interval.
                    bursts[i].count = Scale(entry.Bursts[i].count, factor);
                }
                emission.SetBursts(bursts);

                ParticleSystem.MainModule main = entry.System.main;
                // Example: 1000 authored at factor 0.25 gives 250; 1 at factor 0.1 rounds to 0 and
                // is raised to 1.
                main.maxParticles = Mathf.Max(1, Mathf.RoundToInt(entry.MaxParticles * factor));
            }
        }

        private static ParticleSystem.MinMaxCurve Scale(ParticleSystem.MinMaxCurve count, float factor)
        {
            switch (count.mode)
            {
                case ParticleSystemCurveMode.Constant:
                    count.constant = ScaleCount(count.constant, factor);
                    break;
                case ParticleSystemCurveMode.TwoConstants:
                    count.constantMin = ScaleCount(count.constantMin, factor);
                    count.constantMax = ScaleCount(count.constantMax, factor);
                    break;
                default: // (Two)Curves carry a multiplier next to their shape
                    count.curveMultiplier *= factor;
                    break;
            }
            return count;
        }

        // Whole counts keep rounding to whole numbers (and at least one), the
        // rest scale continuously.
        private static float ScaleCount(float value, float factor)
        {
            // Example: a count of 3 at factor 0.4 gives Round(1.2) = 1, and 2 at factor 0.1 rounds
            // to 0 and is raised to 1. A fractional count of 0.5 gives 0.2, unrounded.
            if (value >= 1f) return Mathf.Max(1f, Mathf.Round(value * factor));
            return value * factor;
        }
    }
}
