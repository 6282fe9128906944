using System.Collections.Generic;

namespace Settings
{
    /// <summary>
    /// Maps the animation speed setting to a divisor for animation durations.
    /// </summary>
    public static class AnimationSpeed
    {
        public const string Normal = "normal";
        public const string Fast = "fast";
        public const string VeryFast = "very_fast";

        // Functional animations keep their authored duration; every other category is divided by the
        // live factor.
        public static float Scale(AnimationSpeedCategory category, float seconds)
        {
            // E.g. 0.6 s at a fast factor of 2 becomes 0.3 s; Functional stays 0.6 s.
            if (category == AnimationSpeedCategory.Functional) return seconds;

            return seconds / CurrentFactor();
        }

        // The live factor alone, for a caller that scales a duration it read elsewhere rather than one it
        // passed through Scale.
        public static float CurrentFactor()
        {
            var settings = SettingsService.Instance;
            var config = settings != null ? settings.Config : null;
            // Before the settings service or its config exists, animations run at authored speed.
            if (config == null) return 1f;

            // Any unknown or missing setting value falls to the normal factor.
            float factor = SettingsService.Get("game.animation_speed") switch
            {
                Fast => config.FastSpeedFactor,
                VeryFast => config.VeryFastSpeedFactor,
                _ => config.NormalSpeedFactor,
            };

            // A non-positive factor falls back to 1, so an animation is never divided to infinity or
            // negative time.
            return factor > 0f ? factor : 1f;
        }

        public static readonly IReadOnlyList<SettingChoice> Choices = new[]
        {
            new SettingChoice(Normal, "ui_settings_speed_normal"),
            new SettingChoice(Fast, "ui_settings_speed_fast"),
            new SettingChoice(VeryFast, "ui_settings_speed_very_fast"),
        };
    }
}
