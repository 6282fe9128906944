// Stand-in for UnityEngine.Rendering.Universal (URP): the pipeline asset, per-camera data and the post-processing volume components, their settings kept as values; nothing renders.
using System;

namespace UnityEngine.Rendering.Universal
{
    public enum AntialiasingMode { None = 0, FastApproximateAntialiasing = 1, SubpixelMorphologicalAntiAliasing = 2 }

    /// <summary>
    /// Unity also has Overlay; only Base exists in this stub.
    /// </summary>
    public enum CameraRenderType { Base = 0 }

    /// <summary>
    /// Unity also offers Neutral and ACES; only None exists here.
    /// </summary>
    public enum TonemappingMode { None = 0 }

    public class UniversalRenderPipelineAsset : RenderPipelineAsset
    {
        [SerializeField] float m_RenderScale = 1f;
        [SerializeField] int m_MSAA = 1;
        [SerializeField] float m_ShadowDistance = 50f;
        [SerializeField] int m_ShadowCascadeCount = 1;
        [SerializeField] int m_MainLightShadowmapResolution = 2048;

        public float renderScale { get => m_RenderScale; set => m_RenderScale = Mathf.Clamp(value, 0.1f, 2f); }
        public int msaaSampleCount { get => m_MSAA; set => m_MSAA = value; }
        public float shadowDistance { get => m_ShadowDistance; set => m_ShadowDistance = Mathf.Max(0f, value); }
        public int shadowCascadeCount { get => m_ShadowCascadeCount; set => m_ShadowCascadeCount = Mathf.Clamp(value, 1, 4); }
        public int mainLightShadowmapResolution { get => m_MainLightShadowmapResolution; set => m_MainLightShadowmapResolution = value; }
    }

    public class UniversalAdditionalCameraData : MonoBehaviour
    {
        [SerializeField] AntialiasingMode m_Antialiasing;
        [SerializeField] bool m_RenderShadows = true;
        [SerializeField] CameraRenderType m_CameraType;

        public AntialiasingMode antialiasing { get => m_Antialiasing; set => m_Antialiasing = value; }
        public bool renderShadows { get => m_RenderShadows; set => m_RenderShadows = value; }
        public CameraRenderType renderType { get => m_CameraType; set => m_CameraType = value; }
    }

    [Serializable]
    public sealed class TonemappingModeParameter : VolumeParameter<TonemappingMode>
    {
        public TonemappingModeParameter(TonemappingMode value) : base(value) { }
    }

    public sealed class Bloom : VolumeComponent
    {
        public MinFloatParameter intensity = new MinFloatParameter(0f, 0f);
    }

    public sealed class Vignette : VolumeComponent
    {
        public ClampedFloatParameter intensity = new ClampedFloatParameter(0f, 0f, 1f);
    }

    public sealed class Tonemapping : VolumeComponent
    {
        public TonemappingModeParameter mode = new TonemappingModeParameter(TonemappingMode.None);
    }

    public sealed class ColorAdjustments : VolumeComponent
    {
        public FloatParameter postExposure = new FloatParameter(0f);
        public ClampedFloatParameter contrast = new ClampedFloatParameter(0f, -100f, 100f);
        public ColorParameter colorFilter = new ColorParameter(Color.white);
        public ClampedFloatParameter hueShift = new ClampedFloatParameter(0f, -180f, 180f);
        public ClampedFloatParameter saturation = new ClampedFloatParameter(0f, -100f, 100f);
    }
}
