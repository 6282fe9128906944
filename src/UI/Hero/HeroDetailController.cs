/*
 * Writes one hero definition into a details panel. The name and description are localized, and
 * base HP, maximum action points and hand size are shown as text. The avatar becomes the
 * background, and the trait set goes to the trait panel. Every target is optional and is skipped
 * when unassigned.
 */
using Heroes;
using Managers;
using TMPro;
using UnityEngine;

namespace UI.Hero
{
    public class HeroDetailController : MonoBehaviour
    {
        #region SERIALIZED VARIABLES

        [SerializeField] private TMP_Text                   _nameText;
        [SerializeField] private TMP_Text                   _descriptionText;

        [SerializeField] private TMP_Text                   _hpValueText;
        [SerializeField] private TMP_Text                   _apValueText;
        [SerializeField] private TMP_Text                   _handSizeValueText;

        [SerializeField] private BackgroundManager          _backgroundManager;

        [SerializeField] private TraitPanelController       _traitPanelController;


        #endregion

        #region INTERFACE

        /// <summary>
        /// A null heroDefinition throws at the first assigned target; with no targets assigned,
        /// nothing is read.
        /// </summary>
        public void SetHeroDetails(HeroDefinition heroDefinition)
        {
            if(_nameText != null)
            {
                // The name and description labels go through GetLocalizedStringOrDefault rather
                // than being shown raw.
                _nameText.text = GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(heroDefinition.NameLabel);
            }
            if(_descriptionText != null)
            {
                _descriptionText.text = GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(heroDefinition.DescriptionLabel);
            }

            if(_hpValueText != null)
            {
                // Shows the HP_BASE stat, and below it ACTION_POINT_MAX, from the hero's stats
                // definition as their ToString text.
                _hpValueText.text = heroDefinition.HeroStatsDefinition.GetStatValue(Stats.StatID.HP_BASE).ToString();
            }
            if(_apValueText != null)
            {
                _apValueText.text = heroDefinition.HeroStatsDefinition.GetStatValue(Stats.StatID.ACTION_POINT_MAX).ToString();
            }
            if(_handSizeValueText != null)
            {
                _handSizeValueText.text = heroDefinition.HeroCardHandSize.ToString();
            }

            if(_backgroundManager != null)
            {
                _backgroundManager.SetBackground(heroDefinition.Avatar);
            }

            if (_traitPanelController != null)
            {
                _traitPanelController.SetTraits(heroDefinition.TraitSet);
            }
        }
        #endregion
    }
}
