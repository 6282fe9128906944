/*
 * Turns the video setting strings into Unity screen and frame-rate calls, and reads the platform's
 * display back as the same strings. Window mode and resolution are only applied together through
 * ApplyDisplay, so each single-key hook fills in the other key from SettingsService.Get.
 * ApplyFrameRate also reads both of its keys from SettingsService rather than taking a value.
 * Resolutions are "WIDTHxHEIGHT" strings, and when WindowCanChange is false no display change is
 * made.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Settings
{
    /// <summary>
    /// Applies the device-scoped video settings (window mode, resolution,
    /// frame rate limit).
    /// </summary>
    public static class VideoSettings
    {
        public const string Windowed = "windowed";
        public const string Fullscreen = "fullscreen";
        public const string Borderless = "borderless";
        public const string DefaultFpsLimit = "60";
        private const string UnlimitedFps = "unlimited";
        private const int VSyncTargetFrameRate = 61;

        public static readonly IReadOnlyList<SettingChoice> WindowModeChoices = new[]
        {
            new SettingChoice(Windowed, "ui_settings_window_windowed"),
            new SettingChoice(Fullscreen, "ui_settings_window_fullscreen"),
            new SettingChoice(Borderless, "ui_settings_window_borderless"),
        };
        public static readonly IReadOnlyList<SettingChoice> FpsLimitChoices = new[]
        {
            new SettingChoice("30", null, "30"),
            new SettingChoice("60", null, "60"),
            new SettingChoice("120", null, "120"),
            new SettingChoice("144", null, "144"),
            new SettingChoice(UnlimitedFps, "ui_settings_fps_unlimited"),
        };

        /// <summary>
        /// False on mobile and WebGL players; ApplyDisplay then returns without touching the
        /// screen.
        /// </summary>
        public static bool WindowCanChange() => !Application.isMobilePlatform && Application.platform != RuntimePlatform.WebGLPlayer;
        /// <summary>
        /// Reads the display state from the platform.
        /// </summary>
        public static string ReadLiveWindowMode() => FromFullScreenMode(Screen.fullScreenMode);
        /// <summary>
        /// The window's current size, unlike NativeResolution, which reads
        /// Screen.currentResolution.
        /// </summary>
        public static string ReadLiveResolution() => Format(Screen.width, Screen.height);
        /// <summary>The display's native resolution.</summary>
        public static string NativeResolution()
        {
            Resolution resolution = Screen.currentResolution;
            return Format(resolution.width, resolution.height);
        }

        /// <summary>
        /// Choices the resolution dropdown lists: every resolution the
        /// platform reports, without duplicates, the largest first. The
        /// list is read anew on every call.
        /// </summary>
        public static IReadOnlyList<SettingChoice> GetResolutionChoices()
        {
            var listed = new List<Vector2Int>();
            foreach (Resolution resolution in Screen.resolutions)
            {
                var size = new Vector2Int(resolution.width, resolution.height);
                // Screen.resolutions can list one size several times at different refresh rates;
                // only the first of each width and height is kept.
                if (!listed.Contains(size)) listed.Add(size);
            }
            // Width descending, then height descending on a tie: 1280x720, 1920x1080, 1920x1200
            // sort to 1920x1200, 1920x1080, 1280x720.
            listed.Sort((a, b) => a.x == b.x ? b.y.CompareTo(a.y) : b.x.CompareTo(a.x));
            var choices = new List<SettingChoice>(listed.Count);
            // The stored value uses a plain 'x' ("1920x1080"); only the shown label uses the ×
            // sign.
            foreach (Vector2Int size in listed) choices.Add(new SettingChoice(Format(size.x, size.y), null, $"{size.x} × {size.y}"));
            return choices;
        }
        /// <summary>
        /// Apply hooks of the single display keys: each takes the other
        /// key's effective value.
        /// </summary>
        public static void ApplyWindowMode(string windowMode) => ApplyDisplay(windowMode, SettingsService.Get("video.resolution"));
        public static void ApplyResolution(string resolution) => ApplyDisplay(SettingsService.Get("video.window_mode"), resolution);

        public static void ApplyDisplay(string windowMode, string resolution)
        {
            if (!WindowCanChange()) return;
            FullScreenMode mode = ToFullScreenMode(windowMode);
            // An unparsable resolution such as "abc" or "0x720" keeps the current window size, so
            // only the mode changes.
            if (!TryParse(resolution, out int width, out int height))
            {
                width = Screen.width;
                height = Screen.height;
            }
            // Skips SetResolution when mode and size already match, so reapplying the same values
            // causes no display change.
            if (Screen.fullScreenMode == mode && Screen.width == width && Screen.height == height) return;
            Screen.SetResolution(width, height, mode);
        }
        /// <summary>VSync while set, otherwise the frame rate number the
        /// player picked (unlimited is no limit).</summary>
        public static void ApplyFrameRate()
        {
            bool vsync = SettingsService.GetBool("video.vsync");
            QualitySettings.vSyncCount = vsync ? 1 : 0;
            if (vsync)
            {
                Application.targetFrameRate = VSyncTargetFrameRate;
                return;
            }
            string fpsLimit = SettingsService.Get("video.fps_limit");
            // "unlimited", or any value that is not an integer, gives -1; "120" gives 120.
            Application.targetFrameRate = fpsLimit != UnlimitedFps && int.TryParse(fpsLimit, out int limit) ? limit : -1;
        }
        private static string Format(int width, int height) => $"{width}x{height}";
        private static bool TryParse(string value, out int width, out int height)
        {
            width = height = 0;
            if (string.IsNullOrEmpty(value)) return false;
            string[] split = value.Split('x');
            // Needs exactly two positive integer parts: "1920x1080" passes, while "1920x1080x2",
            // "x1080" and "-5x10" fail.
            return split.Length == 2 && int.TryParse(split[0], out width) && int.TryParse(split[1], out height) && width > 0 && height > 0;
        }
        /// <summary>
        /// Only "windowed" and "fullscreen" are matched; "borderless", null and any other string
        /// become FullScreenWindow.
        /// </summary>
        private static FullScreenMode ToFullScreenMode(string windowMode) => windowMode switch
        {
            Windowed => FullScreenMode.Windowed,
            Fullscreen => FullScreenMode.ExclusiveFullScreen,
            _ => FullScreenMode.FullScreenWindow,
        };
        /// <summary>
        /// Every mode other than exclusive fullscreen and FullScreenWindow, MaximizedWindow
        /// included, reads back as windowed.
        /// </summary>
        private static string FromFullScreenMode(FullScreenMode mode) => mode switch
        {
            FullScreenMode.ExclusiveFullScreen => Fullscreen,
            FullScreenMode.FullScreenWindow => Borderless,
            _ => Windowed,
        };
    }
}
