/*
 * Show stores the card and click callback, draws the card resolved at its current level into the
 * slot view or writes its title, then calls Refresh. Refresh can be called again on its own to
 * update the state text, level and upgradable icon from the library's upgrade check without
 * redrawing the card. Selection and hover only switch visuals: selection is set from outside,
 * hover by pointer events.
 */
using System;
using Cards;
using Cards.Progression;
using Cards.Shelves;
using Managers;
using TMPro;
using UI.Hero;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.GuildLibrary
{
    // One card of the upgrade page's list: the deck builder's slot view (or just the name), the upgrade
    // state, the level, the selection mark and the hover highlight.
    public class LibraryUpgradeSlotController : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [Tooltip("The deck builder's slot view on this row. Left empty, the name is written to Name Text instead.")]
        [SerializeField] private CardSlotUI _cardSlot;
        [SerializeField] private Button _button;

        [SerializeField] private TMP_Text _nameText;
        [SerializeField] private TMP_Text _stateText;

        [Tooltip("Optional: the card's level, as the detail shows it.")]
        [SerializeField] private TMP_Text _levelText;

        [SerializeField] private GameObject _upgradableIcon;

        [Tooltip("The component that marks the selected card (the frame's UIEffect): enabled on the selected one, disabled on the others.")]
        [SerializeField] private Behaviour _selectedEffect;

        [SerializeField] private GameObject _hoverHighlight;

        /// <summary>
        /// Set by Show; the button passes the current Card to it.
        /// </summary>
        private Action<CardDefinition> _onClicked;

        public CardDefinition Card { get; private set; }

        private void Awake()
        {
            if (_button != null)
            {
                // Card and the callback are read when the click happens, so each Show changes what
                // a click reports; before the first Show a click does nothing.
                _button.onClick.AddListener(() => _onClicked?.Invoke(Card));
            }
        }

        private void OnDisable()
        {
            // Clearing the highlight here keeps a row disabled while hovered from showing it when
            // enabled again.
            if (_hoverHighlight != null)
            {
                _hoverHighlight.SetActive(false);
            }
        }

        public void Show(CardDefinition card, Action<CardDefinition> onClicked)
        {
            Card = card;
            _onClicked = onClicked;

            // The row shows the card at its current level.
            CardDefinition resolved = CardCollection.GetResolved(card.CardId);

            if (_cardSlot != null)
            {
                _cardSlot.SetupByDefinition(resolved);
            }
            else if (_nameText != null)
            {
                // The name is written only when no slot view is set, and it is the title of the
                // card as passed in, not of the resolved one.
                _nameText.text = GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(card.Title);
            }

            Refresh();
        }

        public void Refresh()
        {
            // Nothing is shown until Show has set a card.
            if (Card == null)
            {
                return;
            }

            LibraryUpgradeResult result = CardLibrary.CheckUpgrade(Card);

            if (_stateText != null)
            {
                _stateText.text = LibraryTexts.Get(StateKey(result));
            }
            if (_levelText != null)
            {
                // The level is zero-based: a card at level 1 with MaxUpgradeLevel 3 reads as level
                // 2 of 4.
                _levelText.text = LibraryTexts.Get("ui_library_upgrade_level", CardCollection.GetLevel(Card.CardId) + 1, Card.MaxUpgradeLevel + 1);
            }
            if (_upgradableIcon != null)
            {
                // The icon is shown only when the upgrade check returns OK.
                _upgradableIcon.SetActive(result == LibraryUpgradeResult.OK);
            }
        }

        // The text key naming what stands in the way of the upgrade, or that it is possible.
        public static string StateKey(LibraryUpgradeResult result)
        {
            switch (result)
            {
                case LibraryUpgradeResult.OK:
                    return "ui_library_upgrade_upgradable";
                case LibraryUpgradeResult.REQUIREMENTS_NOT_MET:
                    return "ui_library_upgrade_missing_requirements";
                // Both a level without a cost and an unpayable cost are shown as missing
                // ingredients.
                case LibraryUpgradeResult.NO_COST:
                case LibraryUpgradeResult.CANNOT_PAY:
                    return "ui_library_upgrade_missing_ingredients";
                // Every other result falls back to the maximum message.
                default:
                    return "ui_library_upgrade_max";
            }
        }

        public void SetSelected(bool selected)
        {
            if (_selectedEffect != null)
            {
                // Selection is shown by enabling or disabling this component, not by activating
                // its object.
                _selectedEffect.enabled = selected;
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_hoverHighlight != null)
            {
                _hoverHighlight.SetActive(true);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_hoverHighlight != null)
            {
                _hoverHighlight.SetActive(false);
            }
        }
    }
}
