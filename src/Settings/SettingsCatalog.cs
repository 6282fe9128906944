/*
 * Builds a fixed registry of every setting definition in a static constructor, configuring each
 * through SettingDefinition's chained builder methods and then handing it to Add. Add stores each
 * definition in two places: a list in declaration order, exposed as All, and a dictionary keyed by
 * setting key, used by Find. Duplicate keys are rejected when they are registered, so Find and All
 * always see the same set. Account-scoped entries sit on the Game tab, and device-scoped ones on
 * the Audio and Video tabs.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Settings {
    /// The complete set of user settings.
    public static class SettingsCatalog {
        /// <summary>
        /// These are two views of one set: the list keeps declaration order for All, and the
        /// dictionary gives Find constant-time lookups.
        /// </summary>
        static readonly List<SettingDefinition> _all = new List<SettingDefinition>();
        static readonly Dictionary<string, SettingDefinition> _byKey = new Dictionary<string, SettingDefinition>();

        public static IReadOnlyList<SettingDefinition> All => _all;

        /// <summary>
        /// Runs once, before the first access to All or Find, so the catalog is complete whenever
        /// either is read.
        /// </summary>
        static SettingsCatalog() {
            // --- Game: account ---
            Add( SettingDefinition.Choice( "game.language", SettingsTab.GAME, SettingScope.ACCOUNT, "en", LanguageSettings.Choices )
                .DefaultingTo( LanguageSettings.SystemCode )
                .AppliedBy( LanguageSettings.Apply ) );

            // There is no AppliedBy call, so Apply stays null for this entry and the next one.
            Add( SettingDefinition.Choice( "game.animation_speed", SettingsTab.GAME, SettingScope.ACCOUNT, "normal", AnimationSpeed.Choices ) );
            Add( SettingDefinition.Bool( "game.exit_path_warning", SettingsTab.GAME, SettingScope.ACCOUNT, true ) );

            Add( SettingDefinition.Choice( "game.wall_bar_grid", SettingsTab.GAME, SettingScope.ACCOUNT, "1", WallBarColors.GridChoices )
                .AppliedBy( WallBarColors.ApplyGrid ) );
            Add( SettingDefinition.Choice( "game.wall_bar_tile", SettingsTab.GAME, SettingScope.ACCOUNT, "1", WallBarColors.TileChoices )
                .AppliedBy( WallBarColors.ApplyTile ) );

            // --- Audio: device ---
            AddVolume( "audio.master", "MasterVolume" ).TickingWhenMoved();
            // Music alone overrides AddVolume's default of 1f with
            // AudioVolumeSettings.DefaultMusicVolume.
            AddVolume( "audio.music", "MusicVolume", defaultVolume: AudioVolumeSettings.DefaultMusicVolume );
            AddVolume( "audio.effects", "EffectsVolume" );
            AddVolume( "audio.interface", "InterfaceVolume" ).TickingWhenMoved();
            // Disabled keeps ambient listed in the panel but marks it as not adjustable.
            AddVolume( "audio.ambient", "AmbientVolume" ).Disabled();
            Add( SettingDefinition.Bool( "audio.mute_unfocused", SettingsTab.AUDIO, SettingScope.DEVICE, false )
                .AppliedBy( AudioVolumeSettings.ApplyMuteWhenUnfocused ) );

            // --- Video: device ---
            Add( SettingDefinition.Choice( "video.window_mode", SettingsTab.VIDEO, SettingScope.DEVICE, "borderless", VideoSettings.WindowModeChoices )
                .ReadingLiveValue( VideoSettings.ReadLiveWindowMode )
                .ConfirmingDisplayChange()
                .AvailableWhen( VideoSettings.WindowCanChange )
                .AppliedBy( VideoSettings.ApplyWindowMode ) );
            // The fixed default is null; GetDefault prefers the provider, so NativeResolution
            // supplies the real default.
            Add( SettingDefinition.Choice( "video.resolution", SettingsTab.VIDEO, SettingScope.DEVICE, null, VideoSettings.GetResolutionChoices )
                .DefaultingTo( VideoSettings.NativeResolution )
                .ReadingLiveValue( VideoSettings.ReadLiveResolution )
                .ConfirmingDisplayChange()
                .AvailableWhen( VideoSettings.WindowCanChange )
                .AppliedBy( VideoSettings.ApplyResolution ) );
            // Vsync and the fps limit both discard their own value and call the same parameterless
            // ApplyFrameRate.
            Add( SettingDefinition.Bool( "video.vsync", SettingsTab.VIDEO, SettingScope.DEVICE, true )
                .AppliedBy( _ => VideoSettings.ApplyFrameRate() ) );
            Add( SettingDefinition.Choice( "video.fps_limit", SettingsTab.VIDEO, SettingScope.DEVICE, "60", VideoSettings.FpsLimitChoices )
                .AppliedBy( _ => VideoSettings.ApplyFrameRate() ) );
            // UI scale : size of the UI canvases (CanvasScaleTarget).
            Add( SettingDefinition.Choice( "video.ui_scale", SettingsTab.VIDEO, SettingScope.DEVICE, "1", CanvasScaleTarget.ScaleChoices )
                .AppliedBy( CanvasScaleTarget.ApplyToAll ) );

            // --- Video graphics options : device ---
            Add( SettingDefinition.Choice( "video.antialiasing", SettingsTab.VIDEO, SettingScope.DEVICE, "msaa8_fxaa", GraphicsQualitySettings.AntialiasingChoices )
                .DefaultingTo( GraphicsQualitySettings.DefaultAntialiasing )
                .AppliedBy( GraphicsQualitySettings.ApplyAntialiasing ) );
            // GetDefault returns DefaultRenderScaleFor, so "100" is only the fallback field: a
            // phone starts at "75", which ApplyRenderScale maps to 0.75f.
            Add( SettingDefinition.Choice( "video.render_scale", SettingsTab.VIDEO, SettingScope.DEVICE, "100", GraphicsQualitySettings.RenderScaleChoices )
                .DefaultingTo( GraphicsQualitySettings.DefaultRenderScaleFor )
                .AppliedBy( GraphicsQualitySettings.ApplyRenderScale ) );
            Add( SettingDefinition.Choice( "video.texture_quality", SettingsTab.VIDEO, SettingScope.DEVICE, "full", GraphicsQualitySettings.TextureQualityChoices )
                .AppliedBy( GraphicsQualitySettings.ApplyTextureQuality ) );
            Add( SettingDefinition.Choice( "video.effects", SettingsTab.VIDEO, SettingScope.DEVICE, "high", GraphicsQualitySettings.EffectsChoices )
                .AppliedBy( GraphicsQualitySettings.ApplyEffects ) );
            Add( SettingDefinition.Choice( "video.shadows", SettingsTab.VIDEO, SettingScope.DEVICE, "high", GraphicsQualitySettings.ShadowsChoices )
                .AppliedBy( GraphicsQualitySettings.ApplyShadows ) );
        }

        /// <summary>
        /// Every volume is a float from 0 to 1; its Apply parses the stored string, for example
        /// "0.5" to 0.5f, and passes it along with the mixer parameter name. The definition is
        /// returned after Add, so callers can still chain TickingWhenMoved or Disabled, which
        /// change the same registered object.
        /// </summary>
        static SettingDefinition AddVolume( string key, string mixerParameter, float defaultVolume = 1f ) {
            var def = SettingDefinition.Float( key, SettingsTab.AUDIO, SettingScope.DEVICE, defaultVolume, 0f, 1f )
                .AppliedBy( value => AudioVolumeSettings.ApplyVolume( mixerParameter, SettingDefinition.ParseFloat( value ) ) );
            Add( def );
            return def;
        }

        static void Add( SettingDefinition definition ) {
            // A repeated key is logged and dropped, keeping the first declaration in both
            // collections.
            if ( _byKey.ContainsKey( definition.Key ) ) {
                Debug.LogError( $"SETTINGS : Option '{definition.Key}' is declared twice - the first declaration is kept." );
                return;
            }
            _all.Add( definition );
            _byKey.Add( definition.Key, definition );
        }

        /// <summary>
        /// Null or empty keys return null before the lookup, since Dictionary rejects a null key;
        /// unknown keys also return null.
        /// </summary>
        public static SettingDefinition Find( string key ) => string.IsNullOrEmpty( key ) ? null : _byKey.TryGetValue( key, out var definition ) ? definition : null;
    }
}
