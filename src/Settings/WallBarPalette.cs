using System;
using System.Collections.Generic;
using UnityEngine;

namespace Settings
{
    /// <summary>
    /// The named wall bar colours the palette setting offers: each position is a whole preset, not a
    /// single channel - a bar is a base colour with its own emission. The positions are stored, never
    /// the colours, so an art change can never strand a player's choice.
    /// </summary>
    [CreateAssetMenu(menuName = "DcgAssets/Wall Bar Palette")]
    public class WallBarPalette : ScriptableObject
    {
        public const int PresetCount = 8;

        /// <summary>The darkest a preset's swatch is shown at.</summary>
        private const float MinDisplayValue = 0.75f;

        [Tooltip("The grid walls placed on the map (GridWall's TopBar, material TopGridWall). The first " +
                 "is the default.")]
        [SerializeField]
        private List<WallBarPreset> _gridPresets = new List<WallBarPreset>();

        [Tooltip("The walls of the tiles (WallOneSquare's and WallCornerTwoSides' DarkTop, material " +
                 "WallUpperBar). The first is the default.")]
        [SerializeField]
        private List<WallBarPreset> _tilePresets = new List<WallBarPreset>();

        /// <summary>The presets of a wall kind, in order.</summary>
        public IReadOnlyList<WallBarPreset> PresetsOf(WallBarKind kind) =>
            kind == WallBarKind.GRID ? _gridPresets : _tilePresets;

        /// <summary>The preset a position names for its wall kind, or null when the position is out of range.</summary>
        public WallBarPreset Find(WallBarKind kind, int position)
        {
            IReadOnlyList<WallBarPreset> presets = PresetsOf(kind);

            // Positions are 1-based to match the stored values; 0, negatives and anything past the
            // list give null.
            return position >= 1 && position <= presets.Count ? presets[position - 1] : null;
        }

        /// <summary>
        /// Only warns: a list of the wrong length still works, with missing positions falling back
        /// to authored colours and extra ones never offered.
        /// </summary>
        private void OnValidate()
        {
            if (_gridPresets.Count != PresetCount)
                Debug.LogWarning($"WALL BARS : {name} has {_gridPresets.Count} grid presets - the option " +
                                 $"offers {PresetCount}.", this);

            if (_tilePresets.Count != PresetCount)
                Debug.LogWarning($"WALL BARS : {name} has {_tilePresets.Count} tile presets - the option " +
                                 $"offers {PresetCount}.", this);
        }

        [Serializable]
        public class WallBarPreset
        {
            [Tooltip("Localization key of the preset's name, in the settings table.")]
            [SerializeField]
            private string _labelKey;

            [Tooltip("The material's base colour (_BaseColor).")]
            [SerializeField]
            private Color _baseColor = Color.white;

            [Tooltip("The material's emission (_EmissionColor). Black turns emission off.")]
            [SerializeField]
            [ColorUsage(false, true)]
            private Color _emissionColor = Color.black;

            /// <summary>For building a palette in code.</summary>
            public WallBarPreset(string labelKey, Color baseColor, Color emissionColor)
            {
                _labelKey = labelKey;
                _baseColor = baseColor;
                _emissionColor = emissionColor;
            }

            public string LabelKey => _labelKey;
            public Color BaseColor => _baseColor;
            public Color EmissionColor => _emissionColor;

            /// <summary>
            /// Any positive channel counts as emitting, the same test WallBarColors uses to switch
            /// the emission keyword.
            /// </summary>
            public bool Emits => _emissionColor.maxColorComponent > 0f;

            /// <summary>
            /// The swatch shown for the preset: its own colour - the emission of a glowing preset,
            /// otherwise the base colour - with the hue kept and the brightness raised to no less than
            /// a fixed value, clamped to displayable range.
            /// </summary>
            public Color DisplayColor
            {
                get
                {
                    // A glowing preset shows its emission, since that is the colour the bar
                    // appears in.
                    Color colour = Emits ? _emissionColor : _baseColor;

                    Color.RGBToHSV(colour, out float h, out float s, out float v);
                    // Raises value only, keeping hue and saturation; e.g. a base at value 0.2 is
                    // shown at 0.75, and an HDR emission at value 3 is clamped to 1.
                    return Color.HSVToRGB(h, s, Mathf.Clamp01(Mathf.Max(v, MinDisplayValue)));
                }
            }
        }
    }
}
