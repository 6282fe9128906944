/*
 * Builds the name, text and icon of a buff tooltip. The buff comes either from SetBuff, for a
 * hovered bubble, or from a serialized BuffWidgetController. Refresh reads the BuffVisualData on
 * the buff, localizes its name and description, adds a weaken-attack line and a remaining-turns
 * line when they apply, and marks the data valid. Calling SetBuff(null, null) clears the direct
 * buff, so the widget's buff is used again.
 */
using UI.Buffs;
using Buffs.BuffBehaviours;
using Enums;
using UnityEngine;

namespace UI.Tooltip
{
    public class TooltipDataAdapterBuff : TooltipDataAdapter
    {
        // Extra description line for buffs that weaken attacks.
        public const string FearWeakenAttackKey = "tooltip_buff_description_fear_weaken_attack";

        [SerializeField]
        private BuffWidgetController _buffWidgetController;

        // A buff set directly (hovered bubble) takes precedence over the widget controller's buff.
        private global::Buffs.BuffBehaviours.BuffBehaviour _buff;
        /// <summary>
        /// Only shown when the buff was set directly.
        /// </summary>
        private Sprite _illustration;

        public void SetBuff(global::Buffs.BuffBehaviours.BuffBehaviour buff, Sprite illustration)
        {
            _buff = buff;
            _illustration = illustration;
        }

        /// <summary>
        /// Evaluates to null when neither a direct buff nor a widget buff exists, which leads to
        /// the placeholder branch.
        /// </summary>
        private BuffBehaviour CurrentBuff => _buff != null ? _buff : _buffWidgetController != null ? _buffWidgetController.BuffBehaviour : null;

        public override void Refresh()
        {
            var buff = CurrentBuff;
            // A missing buff, or a buff without BuffVisualData, shows placeholder text and marks
            // the data invalid. Only the second case logs a warning.
            if (buff == null || !buff.TryGetComponent(out BuffVisualData buffVisualData))
            {
                if (buff != null)
                {
                    Debug.LogWarning("TooltipDataAdapterBuff: BuffVisualData component not found on BuffBehaviour.");
                }

                TooltipName = "#NAME";
                TooltipText = "#DESCRIPTION";
                TooltipIllustration = null;
                _isDataValid = false;
            }
            else
            {
                TooltipName = Managers.GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(buffVisualData.Name);

                string description = Managers.GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(buffVisualData.Description);

                if (buff.HasFeature(CardFeature.WEAKEN_ATTACK))
                {
                    description += "\n" + Managers.GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(FearWeakenAttackKey);
                }

                // buffs with a duration show their remaining turns
                if (buff.Duration > 0)
                {
                    // Only a Duration above zero adds the counter. Buffs with zero or negative
                    // duration show none.
                    var turns = buff.RemainingTurns;
                    var roundCounter = Managers.GlobalManager.LocalizationManager.GetLocalizedStringOrDefault("tooltip_buff_round_counter", "missing_amount", turns, turns);
                    description += "\n\n" + roundCounter;
                }

                TooltipText = description;
                // Buffs taken from the widget show no icon, even if an icon from an earlier
                // SetBuff is still stored.
                TooltipIllustration = _buff != null ? _illustration : null;
                _isDataValid = true;
            }
        }
    }
}
