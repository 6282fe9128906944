/*
 * Asset that holds one backlight colour per item quality and maps a quality to its colour.
 * GetColor does not check the values, so whatever is set in the Inspector is returned as it is.
 */
using Enums;
using UnityEngine;

namespace Visual
{
    /// <summary>
    /// Which colour each item quality gets its equipment-backlight panel drawn in.
    /// </summary>
    [CreateAssetMenu(menuName = "DcgAssets/ItemQualityPalette")]
    public class ItemQualityPalette : ScriptableObject
    {
        /// <summary>
        /// Initializers only seed a new or reset asset. Existing assets keep their serialized
        /// values.
        /// </summary>
        [Tooltip("Common - the default every item has until one is authored on it.")]
        public Color CommonColor = Color.white;

        [Tooltip("Rare.")]
        public Color RareColor = new Color(0.35f, 0.80f, 0.35f);

        [Tooltip("Magic.")]
        public Color MagicColor = new Color(0.35f, 0.55f, 0.95f);

        [Tooltip("Arcane.")]
        public Color ArcaneColor = new Color(0.68f, 0.40f, 0.90f);

        [Tooltip("Artifact.")]
        public Color ArtifactColor = new Color(0.95f, 0.55f, 0.15f);

        [Tooltip("Legendary - a pale, higher-value orange, so it separates from Artifact " +
            "rather than repeating it.")]
        public Color LegendaryColor = new Color(1.00f, 0.85f, 0.60f);

        public Color GetColor(ItemQualityEnum quality)
        {
            switch (quality)
            {
                case ItemQualityEnum.RARE:      return RareColor;
                case ItemQualityEnum.MAGIC:     return MagicColor;
                case ItemQualityEnum.ARCANE:    return ArcaneColor;
                case ItemQualityEnum.ARTIFACT:  return ArtifactColor;
                case ItemQualityEnum.LEGENDARY: return LegendaryColor;
                // COMMON has no case of its own: it and any value without a case land here, so
                // they all draw in CommonColor.
                default:                        return CommonColor;
            }
        }
    }
}
