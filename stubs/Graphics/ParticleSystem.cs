// Stand-in for UnityEngine.ParticleSystem, its modules, ParticleSystemRenderer and ParticleSystemCurveMode (Unity engine): emission, burst and limit values kept on the system; no particles are simulated.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Only two of Unity's four modes exist here: Curve and TwoCurves are left out. The two that
    /// remain keep Unity's numbers, 0 and 3.
    /// </summary>
    public enum ParticleSystemCurveMode { Constant = 0, TwoConstants = 3 }

    public sealed class ParticleSystem : Component
    {
        [SerializeField] int m_MaxParticles = 1000;
        [SerializeField] float m_RateOverTimeMultiplier = 10f;
        [SerializeField] float m_RateOverDistanceMultiplier;
        [SerializeField] Burst[] m_Bursts = new Burst[0];
        [SerializeField] List<Sprite> m_Sprites = new List<Sprite>();

        public MainModule main => new MainModule(this);
        public EmissionModule emission => new EmissionModule(this);
        public TextureSheetAnimationModule textureSheetAnimation => new TextureSheetAnimationModule(this);

        // Nothing is emitted without a renderer.
        public void Play() { }

        public struct MainModule
        {
            readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system) { m_System = system; }

            public int maxParticles { get => m_System.m_MaxParticles; set => m_System.m_MaxParticles = value; }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_System;

            internal EmissionModule(ParticleSystem system) { m_System = system; }

            public float rateOverTimeMultiplier { get => m_System.m_RateOverTimeMultiplier; set => m_System.m_RateOverTimeMultiplier = value; }
            public float rateOverDistanceMultiplier { get => m_System.m_RateOverDistanceMultiplier; set => m_System.m_RateOverDistanceMultiplier = value; }
            public int burstCount => m_System.m_Bursts.Length;

            public int GetBursts(Burst[] bursts)
            {
                var count = Math.Min(bursts.Length, m_System.m_Bursts.Length);
                Array.Copy(m_System.m_Bursts, bursts, count);
                return count;
            }

            public void SetBursts(Burst[] bursts) => m_System.m_Bursts = (Burst[])bursts.Clone();
        }

        public struct TextureSheetAnimationModule
        {
            readonly ParticleSystem m_System;

            internal TextureSheetAnimationModule(ParticleSystem system) { m_System = system; }

            public void SetSprite(int index, Sprite sprite)
            {
                while (m_System.m_Sprites.Count <= index) m_System.m_Sprites.Add(null);
                m_System.m_Sprites[index] = sprite;
            }
        }

        [Serializable]
        public struct Burst
        {
            /// <summary>
            /// Only the count is kept here, whereas Unity's burst also holds its time, cycle count,
            /// repeat interval and probability.
            /// </summary>
            [SerializeField] MinMaxCurve m_Count;

            public MinMaxCurve count { get => m_Count; set => m_Count = value; }
        }

        // constant and constantMax share one value, as in Unity.
        [Serializable]
        public struct MinMaxCurve
        {
            [SerializeField] ParticleSystemCurveMode m_Mode;
            [SerializeField] float m_ConstantMin;
            [SerializeField] float m_ConstantMax;
            [SerializeField] float m_CurveMultiplier;

            public ParticleSystemCurveMode mode { get => m_Mode; set => m_Mode = value; }
            public float constant { get => m_ConstantMax; set => m_ConstantMax = value; }
            public float constantMin { get => m_ConstantMin; set => m_ConstantMin = value; }
            public float constantMax { get => m_ConstantMax; set => m_ConstantMax = value; }
            public float curveMultiplier { get => m_CurveMultiplier; set => m_CurveMultiplier = value; }
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
    }
}
