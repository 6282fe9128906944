using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.Rendering.Universal;

namespace Settings {
    /// The device's graphics-quality options, turned into what the running URP pipeline
    /// behaves like.
    public static class GraphicsQualitySettings {
        /// <summary>
        /// These strings are the stored values, so renaming one orphans every saved pick that used
        /// it.
        /// </summary>
        public const string Off = "off";
        public const string Fxaa = "fxaa";
        public const string Smaa = "smaa";
        public const string Msaa2 = "msaa2";
        public const string Msaa4 = "msaa4";
        public const string Msaa8Fxaa = "msaa8_fxaa";
        public const string Full = "full";
        public const string Half = "half";
        public const string Quarter = "quarter";
        public const string Low = "low";
        public const string High = "high";

        /// <summary>
        /// Must stay equal to the "100" choice in RenderScaleChoices, or the default fails CHOICE
        /// validation.
        /// </summary>
        public const string DefaultRenderScale = "100";
        /// <summary>
        /// Doubles as a switch label in ApplyRenderScale, so it must keep matching the "75" choice.
        /// </summary>
        const string MobileRenderScale = "75";

        const float LowShadowDistanceFactor = 0.5f;
        const int LowShadowmapResolution = 1024;

        /// <summary>
        /// Set high so this global volume outweighs scene volumes of lower priority when Effects is
        /// Low.
        /// </summary>
        const float EffectsLowVolumePriority = 100f;

        /// <summary>
        /// -1 means the authored mip limit has not been captured yet; Restore resets it to -1.
        /// </summary>
        static int _authoredMipmapLimit = -1;

        /// <summary>
        /// Only lights this class turned from Soft to Hard, so Restore never softens a light
        /// authored as Hard.
        /// </summary>
        static readonly List<Light> _hardenedLights = new List<Light>();

        static UniversalRenderPipelineAsset _original, _copy;
        /// <summary>
        /// The QualitySettings slot that held the pipeline before the runtime copy replaced it.
        /// </summary>
        static RenderPipelineAsset _levelPipeline;

        static bool _installed;
        static bool _warnedNotUniversal;

        static GameObject _effectsLowVolume;
        static VolumeProfile _effectsLowProfile;

        /// Default antialiasing. Desktop keeps MSAA 8x + FXAA since it is cheap there;
        /// mobile drops to plain FXAA – MSAA 8x is the single biggest GPU cost on phones
        /// and FXAA alone cleans up the low-resolution output just fine.
        public static string DefaultAntialiasing() => Application.isMobilePlatform ? Fxaa : Msaa8Fxaa;

        /// Default world-resolution scale: full size on desktop, a step down on mobile.
        public static string DefaultRenderScaleFor() => Application.isMobilePlatform ? MobileRenderScale : DefaultRenderScale;

        /// <summary>
        /// Any value not listed here fails TryNormalize, so a stored value from a removed choice
        /// falls back to the default.
        /// </summary>
        public static readonly IReadOnlyList<SettingChoice> AntialiasingChoices = new[] {
            new SettingChoice(Off, "ui_settings_off"),
            new SettingChoice(Fxaa, text: "FXAA"),
            new SettingChoice(Smaa, text: "SMAA"),
            new SettingChoice(Msaa2, text: "MSAA 2x"),
            new SettingChoice(Msaa4, text: "MSAA 4x"),
            new SettingChoice(Msaa8Fxaa, text: "MSAA 8x + FXAA"),
        };

        /// World resolution only - UI always draws at native resolution.
        public static readonly IReadOnlyList<SettingChoice> RenderScaleChoices = new[] {
            new SettingChoice("50", text: "50%"),
            new SettingChoice("75", text: "75%"),
            new SettingChoice("100", text: "100%"),
        };

        public static readonly IReadOnlyList<SettingChoice> TextureQualityChoices = new[] {
            new SettingChoice(Full, "ui_settings_texture_full"),
            new SettingChoice(Half, "ui_settings_texture_half"),
            new SettingChoice(Quarter, "ui_settings_texture_quarter"),
        };

        public static readonly IReadOnlyList<SettingChoice> EffectsChoices = new[] {
            new SettingChoice(Low, "ui_settings_quality_low"),
            new SettingChoice(High, "ui_settings_quality_high"),
        };

        public static readonly IReadOnlyList<SettingChoice> ShadowsChoices = new[] {
            new SettingChoice(Off, "ui_settings_off"),
            new SettingChoice(Low, "ui_settings_quality_low"),
            new SettingChoice(High, "ui_settings_quality_high"),
        };

        /// <summary>
        /// MSAA lives on the pipeline asset and post-process AA on each camera; both are set so
        /// mixed modes like MSAA 8x + FXAA work.
        /// </summary>
        public static void ApplyAntialiasing( string value ) {
            var pipeline = Pipeline();
            if ( pipeline != null ) {
                // Anything unrecognized, including Off, Fxaa and Smaa, gets 1 sample, which turns
                // MSAA off.
                pipeline.msaaSampleCount = value switch {
                    Msaa2 => 2,
                    Msaa4 => 4,
                    Msaa8Fxaa => 8,
                    _ => 1,
                };
            }

            var mode = value switch {
                Fxaa or Msaa8Fxaa => AntialiasingMode.FastApproximateAntialiasing,
                Smaa => AntialiasingMode.SubpixelMorphologicalAntiAliasing,
                _ => AntialiasingMode.None,
            };
            // Only cameras that exist now are touched; a camera created later keeps its own
            // setting until the next apply.
            foreach ( var data in BaseCameras() ) data.antialiasing = mode;
        }

        public static void ApplyRenderScale( string value ) {
            var pipeline = Pipeline();
            if ( pipeline == null ) return;
            // Unknown values render at full size, e.g. "100" gives 1.0 and "50" gives 0.5.
            pipeline.renderScale = value switch {
                "50" => 0.5f,
                MobileRenderScale => 0.75f,
                _ => 1f,
            };
        }

        /// Constrains which MIP levels the GPU is allowed to use for every texture.
        public static void ApplyTextureQuality( string value ) {
            // The authored limit is captured before the first change so quitting can put it back.
            if ( _authoredMipmapLimit < 0 ) {
                _authoredMipmapLimit = QualitySettings.globalTextureMipmapLimit;
                Install();
            }
            // Each step halves texture size: Half (1) drops a 2048 texture to 1024, Quarter (2) to
            // 512.
            QualitySettings.globalTextureMipmapLimit = value switch {
                Half => 1,
                Quarter => 2,
                _ => 0, // Full
            };
        }

        /// Two actuators side by side: the particles' own emission rate (ParticleDensity)
        /// and one global Volume whose profile turns bloom, vignette, tonemapping and
        /// color adjustments off.
        public static void ApplyEffects( string value ) {
            var low = value == Low;
            ParticleDensity.SetFactor( low ? ParticleDensity.LowFactor : 1f );
            // High never creates the volume; it only turns off one that already exists.
            if ( low ) EnsureEffectsLowVolume();
            if ( _effectsLowVolume != null ) _effectsLowVolume.SetActive( low );
        }

        /// The volume and its profile are created on the first transition to Low.
        static void EnsureEffectsLowVolume() {
            // Outside play mode nothing is created, so an editor call does not leave a hidden
            // object in the scene.
            if ( _effectsLowVolume != null || !Application.isPlaying ) return;
            Install();

            _effectsLowProfile = ScriptableObject.CreateInstance<VolumeProfile>();
            _effectsLowProfile.name = "EffectsLow (runtime)";
            // DontSave keeps the runtime profile out of scene and asset saves; Restore destroys it
            // by hand.
            _effectsLowProfile.hideFlags = HideFlags.DontSave;

            var bloom = _effectsLowProfile.Add<Bloom>( true );
            bloom.intensity.Override( 0f );

            var vignette = _effectsLowProfile.Add<Vignette>( true );
            vignette.intensity.Override( 0f );

            // Tonemapping.mode defaults to Tonemapping.None. Override it anyway so the
            // runtime-created profile owns an explicit "off" instead of silently inheriting
            // whatever TonemappingMode value the component was initialized with.
            var tonemapping = _effectsLowProfile.Add<Tonemapping>( true );
            tonemapping.mode.Override( TonemappingMode.None );

            var grading = _effectsLowProfile.Add<ColorAdjustments>( true );
            // Zero post exposure, contrast, hue shift and saturation with a white filter make
            // color adjustments a no-op.
            grading.postExposure.Override( 0f );
            grading.contrast.Override( 0f );
            grading.colorFilter.Override( Color.white );
            grading.hueShift.Override( 0f );
            grading.saturation.Override( 0f );

            _effectsLowVolume = new GameObject( "GraphicsQuality_EffectsLow" );
            // Survives scene loads so Effects=Low keeps working after a level change without being
            // applied again.
            Object.DontDestroyOnLoad( _effectsLowVolume );
            var volume = _effectsLowVolume.AddComponent<Volume>();
            volume.isGlobal = true;
            volume.priority = EffectsLowVolumePriority;
            volume.sharedProfile = _effectsLowProfile;
        }

        /// <summary>
        /// Off, Low and High each rebuild from _original, so changing from Low back to High
        /// restores the authored values.
        /// </summary>
        public static void ApplyShadows( string value ) {
            var pipeline = Pipeline();
            if ( pipeline != null ) {
                var low = value == Low;
                // Low halves the authored distance, e.g. 100 becomes 50.
                pipeline.shadowDistance = low ? _original.shadowDistance * LowShadowDistanceFactor : _original.shadowDistance;
                pipeline.shadowCascadeCount = low ? 1 : _original.shadowCascadeCount;
                // Min never raises the resolution, so an authored 512 map stays at 512 on Low.
                pipeline.mainLightShadowmapResolution = low ? Mathf.Min( LowShadowmapResolution, _original.mainLightShadowmapResolution ) : _original.mainLightShadowmapResolution;
            }
            // Every camera, Base or Overlay, stops drawing shadows when the value is Off.
            foreach ( var data in Object.FindObjectsByType<UniversalAdditionalCameraData>( FindObjectsInactive.Include ) ) data.renderShadows = value != Off;

            // Any value other than Low puts back lights that an earlier Low call hardened.
            if ( value == Low ) HardenSoftShadows();
            else RestoreSoftShadows();
        }

        /// Soft shadows are URP's heaviest shadow mode.
        static void HardenSoftShadows() {
            // Only lights present now are hardened; lights loaded later keep Soft until shadows
            // are applied again.
            foreach ( var light in Object.FindObjectsByType<Light>( FindObjectsInactive.Include ) ) {
                if ( light.shadows != LightShadows.Soft ) continue;
                light.shadows = LightShadows.Hard;
                _hardenedLights.Add( light );
            }
        }

        /// <summary>
        /// Lights destroyed since hardening are skipped by the null check.
        /// </summary>
        static void RestoreSoftShadows() {
            foreach ( var light in _hardenedLights )
                if ( light != null ) light.shadows = LightShadows.Soft;
            _hardenedLights.Clear();
        }

        /// The asset that renders right now, swapped on first use for a runtime copy so
        /// the authored asset is never modified.
        static UniversalRenderPipelineAsset Pipeline() {
            // Already answered this run: apply after apply must neither re-read a
            // QualitySettings slot we have overwritten nor duplicate the asset.
            if ( _copy != null ) return _copy;

            // QualitySettings overrides the project default, so it is checked first.
            var active = QualitySettings.renderPipeline;
            var asset = active != null ? active : GraphicsSettings.defaultRenderPipeline;
            if ( asset is not UniversalRenderPipelineAsset original ) {
                // The warning is logged once per run, even though every apply asks again.
                if ( !_warnedNotUniversal ) Debug.LogWarning( $"SETTINGS : The active render pipeline is not URP ('{asset}') - graphics quality options are not applied." );
                _warnedNotUniversal = true;
                return null;
            }

            Install();
            _original = original;
            // Null when it was the project default - the only slot there is to hand back
            _levelPipeline = active;
            // Changes land on this copy, so the authored asset, which Unity may save, is left
            // untouched.
            _copy = Object.Instantiate( original );
            _copy.name = $"{original.name} (runtime)";
            _copy.hideFlags = HideFlags.DontSave;
            QualitySettings.renderPipeline = _copy;
            return _copy;
        }

        /// The cameras that can host an overlay - not Overlay ones, which cannot.
        static IEnumerable<UniversalAdditionalCameraData> BaseCameras() {
            // Includes inactive GameObjects: the baseline camera starts inactive.
            foreach ( var c in Object.FindObjectsByType<UniversalAdditionalCameraData>( FindObjectsInactive.Include ) )
                if ( c.renderType == CameraRenderType.Base ) yield return c;
        }

        static void Install() {
            if ( _installed ) return;
            // Restore is hooked only once, even when Pipeline, textures and effects each call
            // Install.
            Application.quitting += Restore;
            _installed = true;
        }

        static void Restore() {
            Application.quitting -= Restore;
            _installed = false;

            if ( _copy != null ) {
                // Handing back null returns rendering to the project default pipeline.
                QualitySettings.renderPipeline = _levelPipeline;
                Object.Destroy( _copy );
            }
            if ( _authoredMipmapLimit >= 0 ) QualitySettings.globalTextureMipmapLimit = _authoredMipmapLimit;
            if ( _effectsLowVolume != null ) Object.Destroy( _effectsLowVolume );
            if ( _effectsLowProfile != null ) Object.Destroy( _effectsLowProfile );

            // Clearing the statics lets a fresh play session, such as editor play mode without a
            // domain reload, start over.
            _original = null;
            _copy = null;
            _levelPipeline = null;
            _authoredMipmapLimit = -1;
            _effectsLowVolume = null;
            _effectsLowProfile = null;
            _hardenedLights.Clear();
            // Particle density goes back to full so a Low pick does not carry into the next
            // session.
            ParticleDensity.SetFactor( 1f );
        }
    }
}
