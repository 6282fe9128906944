namespace Settings
{
    /// <summary>
    /// Stable identifiers for the settings a tab panel owns. Save files store these strings, so
    /// they are not renamed once written.
    ///
    /// Only Game holds a panel for now; the remaining keys name settings about to exist, declared
    /// here so the save format is settled before the first save writes one. A key with no panel
    /// behind it is inert: the delay is applied where the screens are built, and not before.
    /// </summary>
    public static class SettingsKeys
    {
        // Game.
        public const string Language = "game.language";
        /// <summary>
        /// Keys are prefixed by tab, game., audio. or video., and saves store the full string.
        /// </summary>
        public const string AnimationSpeed = "game.animation_speed";

        // Bar markings drawn on wall-framed sides of placed tiles, one setting per source:
        // the dungeon grid (tile::grid markings) and authored tiles (tile:: markings).
        public const string ExitPathWarning = "game.exit_path_warning";
        /// <summary>
        /// Turns on bar markings from the dungeon grid.
        /// </summary>
        public const string WallBarGrid = "game.wall_bar_grid";
        /// <summary>
        /// Turns on bar markings from authored tiles.
        /// </summary>
        public const string WallBarTile = "game.wall_bar_tile";

        // Audio.
        public const string MasterVolume = "audio.master";
        public const string MusicVolume = "audio.music";
        public const string EffectsVolume = "audio.effects";
        public const string InterfaceVolume = "audio.interface";
        public const string AmbientVolume = "audio.ambient";
        public const string MuteWhenUnfocused = "audio.mute_unfocused";

        // Graphics.
        public const string WindowMode = "video.window_mode";
        public const string Resolution = "video.resolution";
        public const string VSync = "video.vsync";
        public const string FpsLimit = "video.fps_limit";
        public const string InterfaceScale = "video.ui_scale";
        public const string Antialiasing = "video.antialiasing";
        public const string RenderScale = "video.render_scale";
        public const string TextureQuality = "video.texture_quality";
        public const string Effects = "video.effects";
        public const string Shadows = "video.shadows";
    }
}
