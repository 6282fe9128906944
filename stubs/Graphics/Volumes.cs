// Stand-in for UnityEngine.Rendering (SRP core): pipeline assets and settings, ShadowCastingMode, and volumes with their profiles, components and parameters, all kept as values; no post-processing runs.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Unity also names On, TwoSided and ShadowsOnly; only Off is declared here.
    /// </summary>
    public enum ShadowCastingMode { Off = 0 }

    public abstract class RenderPipelineAsset : ScriptableObject
    {
    }

    public static class GraphicsSettings
    {
        public static RenderPipelineAsset defaultRenderPipeline { get; set; }
    }

    public class Volume : MonoBehaviour
    {
        public bool isGlobal = true;
        public float priority;
        public VolumeProfile sharedProfile;
    }

    public sealed class VolumeProfile : ScriptableObject
    {
        public List<VolumeComponent> components = new List<VolumeComponent>();

        public T Add<T>(bool overrides = false) where T : VolumeComponent
        {
            if (components.Exists(c => c is T))
            {
                throw new InvalidOperationException("Component already exists in the volume");
            }
            var component = CreateInstance<T>();
            component.name = typeof(T).Name;
            if (overrides)
            {
                foreach (var field in typeof(T).GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (field.GetValue(component) is VolumeParameter parameter) parameter.overrideState = true;
                }
            }
            components.Add(component);
            return component;
        }
    }

    public class VolumeComponent : ScriptableObject
    {
    }

    [Serializable]
    public abstract class VolumeParameter
    {
        [SerializeField] bool m_OverrideState;

        public bool overrideState { get => m_OverrideState; set => m_OverrideState = value; }
    }

    [Serializable]
    public class VolumeParameter<T> : VolumeParameter
    {
        [SerializeField] protected T m_Value;

        public VolumeParameter(T value) => m_Value = value;

        public virtual T value { get => m_Value; set => m_Value = value; }

        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }
    }

    [Serializable]
    public class FloatParameter : VolumeParameter<float>
    {
        public FloatParameter(float value) : base(value) { }
    }

    [Serializable]
    public class MinFloatParameter : VolumeParameter<float>
    {
        [SerializeField] float m_Min;

        public MinFloatParameter(float value, float min) : base(value) { m_Min = min; }

        public override float value { get => m_Value; set => m_Value = Mathf.Max(value, m_Min); }
    }

    [Serializable]
    public class ClampedFloatParameter : VolumeParameter<float>
    {
        [SerializeField] float m_Min;
        [SerializeField] float m_Max;

        public ClampedFloatParameter(float value, float min, float max) : base(value) { m_Min = min; m_Max = max; }

        public override float value { get => m_Value; set => m_Value = Mathf.Clamp(value, m_Min, m_Max); }
    }

    [Serializable]
    public class ColorParameter : VolumeParameter<Color>
    {
        public ColorParameter(Color value) : base(value) { }
    }
}
