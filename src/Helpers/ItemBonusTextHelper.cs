using System.Text;
using UnityEngine;

namespace Helpers
{
    /// <summary>
    /// Builds the stat-bonus lines appended to an item's description.
    ///
    /// Every line is coloured and sized by the ScriptableObject at
    /// Resources/ItemBonusTextStyle: BonusColor and MalusColor by sign, SizePercent
    /// for the scale and FontAsset for the face.
    /// </summary>
    public static class ItemBonusTextHelper
    {
        /// <summary>
        /// Name passed to Resources.Load, relative to a Resources folder and without extension.
        /// </summary>
        private const string StyleResourcePath = "ItemBonusTextStyle";

        /// <summary>
        /// Cached after the first load; null until Style is first read.
        /// </summary>
        private static ItemBonusTextStyle _style;

        private static ItemBonusTextStyle Style
        {
            get
            {
                // Unity's overloaded null check, so a destroyed asset counts as missing and is
                // loaded again.
                if (_style != null)
                {
                    return _style;
                }

                _style = Resources.Load<ItemBonusTextStyle>(StyleResourcePath);
                if (_style == null)
                {
                    Debug.LogWarning("ITEM_BONUS_TEXT : No style asset at Resources/ItemBonusTextStyle - using defaults.");
                    // A fresh instance carries the field defaults from ItemBonusTextStyle, so the
                    // lines still get the colours and the 115% size.
                    _style = ScriptableObject.CreateInstance<ItemBonusTextStyle>();
                }

                // Tags carry only the font name, so the asset is registered with TMP
                // here rather than having to live under Resources/Fonts & Materials.
                if (_style.FontAsset != null)
                {
                    // Runs on every load, including a reload after the cached asset was destroyed,
                    // so the font is registered before any tag names it.
                    TMPro.MaterialReferenceManager.AddFontAsset(_style.FontAsset);
                }
                return _style;
            }
        }

        /// <summary>
        /// Returns description with one line per stat bonus below it, or unchanged when
        /// the item has no bonuses. Colours go by the sign of the bonus, not by item quality.
        /// </summary>
        public static string AppendBonusLines(string description, Inventory.ItemDefinition itemDefinition)
        {
            // A definition that does not resolve and one with an empty bonus list both return the
            // description untouched.
            if (!GameEntities.ItemBonusSet.TryResolve(itemDefinition, out GameEntities.ItemBonusSet bonusSet) || bonusSet.Bonuses.Count == 0)
            {
                return description;
            }

            StringBuilder builder = new StringBuilder(description);
            bool isFirstLine = true;
            foreach (GameEntities.ItemBonusSet.StatBonus bonus in bonusSet.Bonuses)
            {
                // With an empty description, the first bonus starts the text with no leading
                // newlines.
                if (builder.Length > 0)
                {
                    // Every bonus after the first is separated by one newline only.
                    builder.Append('\n');

                    // A blank line between the description and the first bonus.
                    if (isFirstLine)
                    {
                        builder.Append('\n');
                    }
                }

                builder.Append(FormatBonus(bonus));
                // Cleared after the first bonus even when no newline was written, so an empty
                // description never gets the blank line later.
                isFirstLine = false;
            }

            return builder.ToString();
        }

        /// <summary>
        /// Colour only; gear lines keep the surrounding size and font.
        /// </summary>
        public static string StyleGearStateLine(string line)
        {
            return Coloured(line, Visual.ColorsBoard.GearCarriedByRunColor);
        }

        public static string StyleGearHintLine(string line)
        {
            return Coloured(line, Visual.ColorsBoard.TooltipGearEquipColor);
        }

        private static string FormatBonus(GameEntities.ItemBonusSet.StatBonus bonus)
        {
            string statName = Stats.GlobalLabels.GetTranslatedLabel(bonus.Stat);
            // Zero counts as a bonus and shows as "+0".
            bool isMalus = bonus.Value < 0;
            string sign = isMalus ? "-" : "+";
            // The sign is written separately, so for example -2.5 becomes "-2.5" and 3.333 becomes
            // "+3.33" through the 0.## format.
            float magnitude = Mathf.Abs(bonus.Value);

            return Styled($"{sign}{magnitude:0.##} {statName}", isMalus ? Style.MalusColor : Style.BonusColor);
        }

        /// <summary>Colour only.</summary>
        private static string Coloured(string line, Color color)
        {
            // RGBA hex keeps the alpha, for example opaque red gives "FF0000FF".
            return $"<color=#{ColorUtility.ToHtmlStringRGBA(color)}>{line}</color>";
        }

        /// <summary>
        /// Colour, then size, then face.
        /// </summary>
        private static string Styled(string line, Color color)
        {
            ItemBonusTextStyle style = Style;

            string styled = Coloured(line, color);
            // Sizes of 100, zero or negative add no size tag, so the line keeps the surrounding
            // size.
            if (!Mathf.Approximately(style.SizePercent, 100f) && style.SizePercent > 0f)
            {
                styled = $"<size={style.SizePercent:0.##}%>{styled}</size>";
            }

            // The tag names the font asset registered with AddFontAsset above.
            if (style.FontAsset != null)
            {
                // The colour tag is innermost and the font tag outermost, so each tag closes in
                // reverse order of opening.
                styled = $"<font=\"{style.FontAsset.name}\">{styled}</font>";
            }

            return styled;
        }
    }
}
