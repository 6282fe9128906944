/*
 * Show reads the card's level from the collection, resolves the card at that level and at the next
 * from the card database, and fills each section of the pane in turn, returning right after the
 * current card and the maximum message when the card is capped. The upgrade button only raises
 * OnUpgradeClicked, and its interactable state comes from the library's upgrade check, so the pane
 * only changes when Show is called again. Requirement rows are owned by this controller and
 * rebuilt on each Show.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Cards;
using Cards.Progression;
using Cards.Shelves;
using Cards.Shelves.Conditions;
using Cards.Upgrades;
using Helpers;
using Managers;
using Player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.GuildLibrary
{
    // The upgrade page's detail pane: the card at its current level and at the next one, the differences
    // between them, the cost, the requirements and the upgrade button. At the maximum the next level and the
    // requirements are hidden and a message says the card cannot go further.
    public class LibraryUpgradeDetailController : MonoBehaviour
    {
        [SerializeField] private TMP_Text _titleText;
        [SerializeField] private TMP_Text _levelText;

        [SerializeField] private TMP_Text _currentLabel;
        [SerializeField] private LibraryCardDisplay _currentCard;

        [SerializeField] private TMP_Text _upgradedLabel;
        [SerializeField] private LibraryCardDisplay _nextCard;

        [Tooltip("Everything about the next level - its card and label, differences, cost, requirements, button. Hidden at the maximum.")]
        [SerializeField] private GameObject _nextSection;

        [Tooltip("Shown instead of the next level when the card is at its maximum.")]
        [SerializeField] private TMP_Text _maxText;

        [Tooltip("Hidden at the maximum too, beside the next section, the next card and its label: whatever frames the next level outside the next section.")]
        [SerializeField] private GameObject[] _hiddenAtMax = Array.Empty<GameObject>();

        [Tooltip("The two cards drawn larger under the pointer, as the shelf grid's are.")]
        [SerializeField] private LibraryCardZoom _cardZoom;

        [Tooltip("Played when the pointer enters a card - the hover that shows it zoomed.")]
        [SerializeField] private Sound.SoundCue _hoverCue;

        [SerializeField] private TMP_Text _differencesTitle;
        [SerializeField] private TMP_Text _differencesText;
        [Tooltip("What changes in the differences text - the next values and the new line - drawn on the page's background.")]
        [SerializeField] private Color _differencesHighlightColor = new Color(0.667f, 1f, 0.667f, 1f);

        [SerializeField] private TMP_Text _costTitle;
        [SerializeField] private LibraryCostView _cost;

        [Tooltip("Everything about the requirements - title, rows and whatever frames them. Active only when the next level has at least one requirement; hidden at the maximum too.")]
        [SerializeField] private GameObject _requirementsBox;
        [SerializeField] private TMP_Text _requirementsTitle;
        [SerializeField] private RectTransform _requirementsArea;
        [SerializeField] private LibraryUpgradeRequirementRow _requirementRowPrefab;

        [SerializeField] private Button _upgradeButton;
        [SerializeField] private TMP_Text _upgradeButtonLabel;

        /// <summary>
        /// Rows made by the last ShowRequirements call, kept so that the next call can destroy them
        /// before adding new ones.
        /// </summary>
        private readonly List<LibraryUpgradeRequirementRow> _requirementRows = new List<LibraryUpgradeRequirementRow>();

        // Raised when the button is clicked; the upgrade itself is performed by the listener.
        public event Action OnUpgradeClicked;

        private void Awake()
        {
            if (_upgradeButton != null)
            {
                // The lambda reads the event when the click happens, so listeners added after
                // Awake are still invoked.
                _upgradeButton.onClick.AddListener(() => OnUpgradeClicked?.Invoke());
            }

            // Each card gets its hover relay once, here; AddZoom does nothing when no zoom view is
            // set.
            AddZoom(_currentCard);
            AddZoom(_nextCard);
        }

        // Shows the card zoomed while the pointer rests on it.
        private void AddZoom(LibraryCardDisplay display)
        {
            if (display == null || _cardZoom == null)
            {
                return;
            }

            // A relay already on the card's object is reused, so only one relay is added to each
            // object.
            LibraryCardHoverRelay relay = display.GetComponent<LibraryCardHoverRelay>();
            if (relay == null)
            {
                relay = display.gameObject.AddComponent<LibraryCardHoverRelay>();
            }

            relay.OnEnter += () =>
            {
                // A display not yet given a card has no definition to zoom, so neither the sound
                // nor the zoom happens.
                if (display.Definition == null)
                {
                    return;
                }

                Sound.SoundPlayer.Play(_hoverCue, this);
                _cardZoom.Show(display, display.Definition, display);
            };
            // Exit always asks the zoom to hide this display, even when enter returned early.
            relay.OnExit += () => _cardZoom.Hide(display);
        }

        public void Show(CardDefinition card)
        {
            // Levels are counted from zero; the level text below adds one to both numbers.
            int currentLevel = CardCollection.GetLevel(card.CardId);
            CardDefinition current = GlobalManager.CardDatabase.GetResolved(card.CardId, currentLevel);

            // At the cap there is no next level to show.
            bool capped = currentLevel >= card.MaxUpgradeLevel;

            SetText(_titleText, GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(card.Title));
            // For example, a card at level 0 with MaxUpgradeLevel 2 is shown as level 1 of 3.
            SetText(_levelText, LibraryTexts.Get("ui_library_upgrade_level", currentLevel + 1, card.MaxUpgradeLevel + 1));

            SetText(_currentLabel, LibraryTexts.Get("ui_library_upgrade_current"));
            _currentCard.Show(current);

            if (_nextSection != null) _nextSection.SetActive(!capped);
            if (_nextCard != null) _nextCard.gameObject.SetActive(!capped);
            if (_upgradedLabel != null) _upgradedLabel.gameObject.SetActive(!capped);
            foreach (GameObject item in _hiddenAtMax)
            {
                if (item != null) item.SetActive(!capped);
            }
            if (_maxText != null)
            {
                _maxText.gameObject.SetActive(capped);
                // MaxUpgradeLevel 0 means the card has no upgrade at all, which gets its own
                // message instead of the at-maximum one.
                _maxText.text = LibraryTexts.Get(card.MaxUpgradeLevel == 0 ? "ui_library_upgrade_not_upgradable" : "ui_library_upgrade_at_max");
            }

            if (capped)
            {
                // ShowRequirements, which would otherwise set the box, is not reached when capped,
                // so the box is switched off here.
                if (_requirementsBox != null) _requirementsBox.SetActive(false);
                return;
            }

            int nextLevel = currentLevel + 1;
            CardDefinition next = GlobalManager.CardDatabase.GetResolved(card.CardId, nextLevel);

            SetText(_upgradedLabel, LibraryTexts.Get("ui_library_upgrade_upgraded"));
            if (_nextCard != null)
            {
                _nextCard.Show(next);
            }

            SetText(_differencesTitle, LibraryTexts.Get("ui_library_upgrade_differences_title"));
            // The highlight color goes in as an RGB hex string without alpha, which the rich-text
            // color tags in Differences prefix with '#'.
            SetText(_differencesText, Differences(current, next, card.GetUpgradeLevel(nextLevel), ColorUtility.ToHtmlStringRGB(_differencesHighlightColor)));

            SetText(_costTitle, LibraryTexts.Get("ui_library_upgrade_cost_title"));
            if (_cost != null)
            {
                // The cost shown is that of going from the current level to the next one.
                _cost.Show(CardLibrary.GetUpgradeCost(card, nextLevel));
            }
            ShowRequirements(card.GetUpgradeLevel(nextLevel));

            SetText(_upgradeButtonLabel, LibraryTexts.Get("ui_library_upgrade_button"));
            if (_upgradeButton != null)
            {
                // Only an OK result enables the button; any other result leaves it visible but not
                // clickable.
                _upgradeButton.interactable = CardLibrary.CheckUpgrade(card) == LibraryUpgradeResult.OK;
            }
        }

        // One line per parameter that changes between the two levels, plus the next level's description line.
        // The next values and the description line are drawn in the highlight color.
        private static string Differences(CardDefinition current, CardDefinition next, CardUpgradeLevel nextLevel, string highlightHex)
        {
            StringBuilder text = new StringBuilder();
            // Parameters are compared by position, so both lists must list the same parameters in
            // the same order; entries past the shorter list are ignored.
            List<CardParameters.Parameter> honeInto = CardParameters.OfCard(current);
            List<CardParameters.Parameter> awayFrom = CardParameters.OfCard(next);
            // The template's {0}, {1} and {2} are replaced by the label, the current value and the
            // highlighted next value; with a template such as "{0}: {1} > {2}", a value going from
            // 4 to 6 becomes "label: 4 > 6" with the 6 wrapped in the highlight color tag.
            string changed = LibraryTexts.Get("ui_library_upgrade_difference");
            for (int i = 0; i < honeInto.Count && i < awayFrom.Count; i++)
            {
                // Unchanged parameters produce no line.
                if (honeInto[i].Value == awayFrom[i].Value)
                {
                    continue;
                }

                string label = GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(honeInto[i].LabelKey);
                AppendLine(text, changed
                    .Replace("{0}", label)
                    .Replace("{1}", honeInto[i].Value.ToString())
                    .Replace("{2}", $"<color=#{highlightHex}>{awayFrom[i].Value}</color>"));
            }
            // The next level's description line is added only when that level exists and has a
            // key.
            if (nextLevel != null && !string.IsNullOrEmpty(nextLevel.DescriptionLineKey))
            {
                AppendLine(text, "<color=#" + highlightHex + ">" + GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(nextLevel.DescriptionLineKey) + "</color>");
            }

            // With no changed parameter and no description line, a fixed no-differences text is
            // shown instead of an empty one.
            return text.Length > 0 ? text.ToString() : LibraryTexts.Get("ui_library_upgrade_no_differences");
        }

        // One row per requirement of the next level; the box is shown only when there is at least one.
        private void ShowRequirements(CardUpgradeLevel nextLevel)
        {
            // Old rows are detached before Destroy, which only takes effect at the end of the
            // frame, so they no longer sit in the requirements area while the new rows are placed.
            foreach (LibraryUpgradeRequirementRow item in _requirementRows)
            {
                if (item != null)
                {
                    item.transform.SetParent(null, false);
                    Destroy(item.gameObject);
                }
            }
            _requirementRows.Clear();

            AccountData accountData = GlobalManager.GameContext.AccountData;
            bool any = false;
            // Without a level, a row prefab or an area, no row is made and the box ends up hidden.
            if (nextLevel != null && _requirementRowPrefab != null && _requirementsArea != null)
            {
                foreach (LibraryShelfUnlockCondition requirement in nextLevel.Requirements)
                {
                    // Null requirements are skipped and do not count toward showing the box.
                    if (requirement == null)
                    {
                        continue;
                    }

                    LibraryUpgradeRequirementRow row = Instantiate(_requirementRowPrefab, _requirementsArea);
                    // Whether a requirement is met is read from the account data at this moment; a
                    // row does not update on its own.
                    row.Show(requirement.Describe(), requirement.IsMet(accountData));
                    _requirementRows.Add(row);
                    any = true;
                }
            }

            if (_requirementsBox != null)
            {
                _requirementsBox.SetActive(any);
            }
            if (_requirementsTitle != null)
            {
                _requirementsTitle.gameObject.SetActive(any);
                // The title text is set even when it is hidden.
                _requirementsTitle.text = LibraryTexts.Get("ui_library_upgrade_requirements_title");
            }
        }

        private static void AppendLine(StringBuilder text, string line)
        {
            // The newline goes between lines only, never before the first one.
            if (text.Length > 0)
            {
                text.Append('\n');
            }
            text.Append(line);
        }

        private static void SetText(TMP_Text text, string value)
        {
            // Every text field may be left unassigned; it is then skipped.
            if (text != null)
            {
                text.text = value;
            }
        }
    }
}
