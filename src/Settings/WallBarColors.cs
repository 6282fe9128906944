using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Settings
{
    /// <summary>
    /// Repaints the dungeon wall bars. The choice is a position, never a colour, and is resolved
    /// through the palette the settings config names.
    /// <para>
    /// The two walls are built under two materials, so one choice per wall kind colours that kind's
    /// material, and with no palette a material keeps its authored colour.
    /// </para>
    /// <para>
    /// Every change is made on a copy of the material - the shared material asset is never touched.
    /// </para>
    /// </summary>
    public static class WallBarColors
    {
        private const string EmissionKeyword = "_EMISSION";
        private static bool _warnedNoPalette;

        private static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");
        private static readonly int ColorId = Shader.PropertyToID("_Color");
        private static readonly int EmissionColorId = Shader.PropertyToID("_EmissionColor");

        /// <summary>
        /// Indexed by the wall kind cast to int, so the two slots hold one kind each; the copy is
        /// built lazily on the first MaterialFor and reused after.
        /// </summary>
        private static readonly Material[] _copies = new Material[2];
        /// <summary>
        /// The authored material each copy was made from, read back when a choice has no preset so
        /// the copy falls back to the authored colour.
        /// </summary>
        private static readonly Material[] _sources = new Material[2];

        /// <summary>
        /// The stored setting values are the positions 1 to 8 as text; index i offers position i +
        /// 1.
        /// </summary>
        private static readonly string[] Values = { "1", "2", "3", "4", "5", "6", "7", "8" };

        public const string DefaultValue = "1";

        /// <summary>The settings key of a wall kind's option.</summary>
        public static string KeyOf(WallBarKind kind) =>
            kind == WallBarKind.GRID ? "game.wall_bar_grid" : "game.wall_bar_tile";

        /// <summary>The choices of the two options, labelled from their own palette.</summary>
        public static IReadOnlyList<SettingChoice> GridChoices() => ChoicesOf(WallBarKind.GRID);

        public static IReadOnlyList<SettingChoice> TileChoices() => ChoicesOf(WallBarKind.TILE);

        private static IReadOnlyList<SettingChoice> ChoicesOf(WallBarKind kind)
        {
            WallBarPalette palette = Palette();
            var choices = new SettingChoice[Values.Length];

            for (int i = 0; i < Values.Length; i++)
            {
                // With no palette, or a palette shorter than eight, a position has no preset and
                // its choice is labelled with the bare number.
                WallBarPalette.WallBarPreset preset = palette != null ? palette.Find(kind, i + 1) : null;

                choices[i] = preset != null && !string.IsNullOrEmpty(preset.LabelKey)
                    ? new SettingChoice(Values[i], preset.LabelKey, null, preset.DisplayColor)
                    : new SettingChoice(Values[i], null, Values[i], preset?.DisplayColor);
            }

            return choices;
        }

        public static void ApplyGrid(string value) => Apply(WallBarKind.GRID, value);

        public static void ApplyTile(string value) => Apply(WallBarKind.TILE, value);

        private static void Apply(WallBarKind kind, string value)
        {
            // Until a wall has asked for its material there is no copy, so an applied choice is
            // dropped here and only read when the copy is first built.
            Material copy = _copies[(int)kind];

            if (copy != null)
                Colour(copy, _sources[(int)kind], kind, value);
        }

        /// <summary>
        /// The material to render a bar with: the option's colour over the authored material. A wall
        /// asks once and caches; with no palette, or no authored material, the authored one is handed
        /// back untouched.
        /// </summary>
        public static Material MaterialFor(WallBarKind kind, Material authored)
        {
            // Without a palette no copy is made, so walls render the shared asset and later Apply
            // calls find no copy.
            if (authored == null || Palette() == null)
                return authored;

            int slot = (int)kind;

            // Only the first authored material per kind is kept; a later call with a different
            // material still gets the copy of the first.
            if (_copies[slot] == null)
            {
                _sources[slot] = authored;
                _copies[slot] = new Material(authored) { name = authored.name + " (runtime)" };
                Colour(_copies[slot], authored, kind, SettingsService.Get(KeyOf(kind)));
            }

            return _copies[slot];
        }

        private static void Colour(Material copy, Material source, WallBarKind kind, string value)
        {
            WallBarPalette palette = Palette();
            WallBarPalette.WallBarPreset preset =
                palette != null ? palette.Find(kind, ParsePosition(value)) : null;

            // A choice with no preset restores the source's own colours rather than leaving the
            // previous choice on the copy.
            Color baseColour = preset != null ? preset.BaseColor : source.GetColor(BaseColorId);
            Color emission = preset != null ? preset.EmissionColor : source.GetColor(EmissionColorId);

            copy.SetColor(BaseColorId, baseColour);

            // "_Color" is only set where the shader declares it.
            if (copy.HasProperty(ColorId))
                copy.SetColor(ColorId, baseColour);

            copy.SetColor(EmissionColorId, emission);

            // The emission keyword follows the colour, so a black emission turns the glow off
            // instead of rendering an emissive black.
            if (emission.maxColorComponent > 0f)
            {
                copy.EnableKeyword(EmissionKeyword);
            }
            else
            {
                copy.DisableKeyword(EmissionKeyword);
            }
        }

        /// <summary>
        /// Text that does not parse falls back to position 1, the default preset.
        /// </summary>
        private static int ParsePosition(string value) =>
            int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int position) ? position : 1;

        private static WallBarPalette Palette()
        {
            var service = SettingsService.Instance;
            WallBarPalette palette =
                service != null && service.Config != null ? service.Config.WallBarPalette : null;

            // Warns once per run, and only once the settings service exists, so an early call
            // before it loads does not spend the warning.
            if (palette == null && service != null && !_warnedNoPalette)
            {
                _warnedNoPalette = true;
                Debug.LogWarning(
                    "WALL BARS : The settings config names no wall bar palette - the walls keep their authored colours.");
            }

            return palette;
        }
    }
}
