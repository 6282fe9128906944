using System.Collections.Generic;
using UnityEngine;

namespace Settings
{
    /// <summary>
    /// Applies the audio settings to the AudioMixer they are exposed on. Volumes are linear, so the
    /// conversion to the mixer's decibel scale happens here and nowhere else.
    /// </summary>
    public static class AudioVolumeSettings
    {
        public const string MasterParameter = "MasterVolume";
        public const string MusicParameter = "MusicVolume";
        public const string EffectsParameter = "EffectsVolume";
        public const string InterfaceParameter = "InterfaceVolume";
        public const string AmbientParameter = "AmbientVolume";
        /// <summary>
        /// Linear, so the mixer sees 20*log10(0.35), about -9.1 dB.
        /// </summary>
        public const float DefaultMusicVolume = 0.35f;

        // The mixer's floor; a volume at or near zero reads as true silence rather than as log(0).
        private const float SilentDecibels = -80f;

        /// <summary>
        /// Each parameter warns at most once per session, whatever the reason.
        /// </summary>
        private static readonly HashSet<string> _reportedMissingParameters = new HashSet<string>();
        private static bool _focused = true;

        /// <summary>
        /// E.g. 0.5 gives about -6 dB and 1 gives 0 dB; values at or below 0.0001 are clamped to
        /// -80 dB.
        /// </summary>
        public static float ToDecibels(float volume)
        {
            return volume <= 0.0001f
                ? SilentDecibels
                : Mathf.Max(SilentDecibels, 20f * Mathf.Log10(volume));
        }

        public static void ApplyVolume(string parameter, float volume)
        {
            var service = SettingsService.Instance;
            var mixer = service != null ? service.AudioMixer : null;
            if (mixer == null)
            {
                ReportMissing(parameter, "no audio mixer is assigned to the settings service");
                return;
            }

            if (!mixer.SetFloat(parameter, ToDecibels(volume))) ReportMissing(parameter, "the mixer does not expose it");
        }

        /// <summary>
        /// The argument is ignored; the current setting is read again in Refresh.
        /// </summary>
        public static void ApplyMuteWhenUnfocused(string _)
        {
            Refresh();
        }

        public static void SetFocused(bool focused)
        {
            _focused = focused;
            Refresh();
        }

        private static void Refresh()
        {
            // Mutes only when both unfocused and the setting is on; AudioListener.volume scales
            // every output, music included.
            AudioListener.volume = !_focused && SettingsService.GetBool("audio.mute_unfocused") ? 0f : 1f;
        }

        private static void ReportMissing(string parameter, string reason)
        {
            if (_reportedMissingParameters.Add(parameter)) Debug.LogWarning($"SETTINGS : Volume '{parameter}' is not applied - {reason}.");
        }
    }
}
