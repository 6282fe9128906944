/*
 * Holds one global particle-density factor; SetFactor changes it and then fires OnChanged so
 * listeners can pick up the new value.
 */
using System;

namespace Settings {
    /// Particle density, the knob the Effects=Low option turns down.
    public static class ParticleDensity {
        public const float LowFactor = 0.5f;

        public static float Factor { get; private set; } = 1f;

        public static event Action OnChanged;

        public static void SetFactor( float factor ) {
            // Values within 0.0001 of the current factor count as unchanged, so no event fires.
            if ( Math.Abs( Factor - factor ) < 0.0001f ) return;
            Factor = factor;
            OnChanged?.Invoke();
        }
    }
}
