/*
 * Holds the colours, size and font that ItemBonusTextHelper reads when it formats stat-bonus
 * lines. The helper loads one instance from Resources; when none is there, it makes a fresh
 * instance that carries these field defaults.
 */
using UnityEngine;

namespace Helpers
{
    /// <summary>
    /// How an item's stat-bonus lines are drawn - colour by sign, size and face.
    /// </summary>
    [CreateAssetMenu(menuName = "DcgAssets/ItemBonusTextStyle")]
    public class ItemBonusTextStyle : ScriptableObject
    {
        [Tooltip("Font for the lines. Left empty, they inherit the surrounding font. Any font asset works: ItemBonusTextHelper registers it with TMP itself, so it does not have to live under a Resources/Fonts & Materials folder the way a font named inline in rich text would.")]
        public TMPro.TMP_FontAsset FontAsset;

        [Tooltip("Colour of a bonus line - a positive value.")]
        public Color BonusColor = new Color(0.94f, 0.78f, 0.44f);

        [Tooltip("Colour of a malus line - a negative value.")]
        public Color MalusColor = new Color(0.85f, 0.42f, 0.38f);

        /// <summary>
        /// This value is used only when it is above zero and not roughly 100. The helper then wraps
        /// each line in a size tag, so the default gives &lt;size=115%&gt;.
        /// </summary>
        [Tooltip("Size of the lines as a percentage of the surrounding text. 100 leaves them unchanged.")]
        public float SizePercent = 115f;
    }
}
