/*
 * Fills the research screen for a targeted card from the card and its shelf, and turns the Back
 * and Study buttons into events for the owning page to act on. The study button is enabled only
 * while the library reports the targeted research as possible.
 */
using Cards.Shelves;

using TMPro;

using UnityEngine;
using UnityEngine.UI;

namespace UI.GuildLibrary
{
    /// <summary>
    /// The research screen of one targeted card: the card itself, its text in full, the deck cap
    /// and the play cost, the study's requirements, and the button that starts the study.
    /// </summary>
    public class LibraryCardResearchDetailController : MonoBehaviour
    {
        [SerializeField] private Button _backButton;
        [SerializeField] private TMP_Text _backLabel;

        [SerializeField] private LibraryCardDisplay _display;
        [SerializeField] private TMP_Text _nameText;
        [SerializeField] private TMP_Text _subtitleText;
        [SerializeField] private TMP_Text _descriptionText;

        [SerializeField] private TMP_Text _deckLimitText;
        [SerializeField] private TMP_Text _apCostText;

        [SerializeField] private TMP_Text _requirementsTitleText;
        [SerializeField] private LibraryCostView _cost;

        [SerializeField] private Button _studyButton;
        [SerializeField] private TMP_Text _studyButtonLabel;

        /// <summary>
        /// The controller only raises these; navigation and starting the study are left to whoever
        /// subscribes.
        /// </summary>
        public event System.Action OnBackClicked;
        public event System.Action OnStudyClicked;

        private void Awake()
        {
            _backButton.onClick.AddListener(() => OnBackClicked?.Invoke());
            _studyButton.onClick.AddListener(() => OnStudyClicked?.Invoke());
        }

        public void Show(Cards.CardDefinition card, LibraryShelfDefinition shelf)
        {
            string shelfName = LibraryTexts.ShelfName(shelf);

            SetText(_backLabel, $"‹ {shelfName}");
            // The card is drawn greyed out, as it is not yet owned while being researched.
            _display.Show(card, false);

            SetText(_nameText, Managers.GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(card.Title));
            SetText(_subtitleText, LibraryTexts.Get("ui_library_targeted_subtitle", shelfName));
            // The full card text, composed from its base values.
            SetText(_descriptionText, Cards.CardDescriptionComposer.ComposeWithBaseValue(card));

            SetText(_deckLimitText, LibraryTexts.Get("ui_library_deck_limit", card.MaxPerDeck));
            SetText(_apCostText, LibraryTexts.Get("ui_library_ap_cost", card.ActionPointCost));

            SetText(_requirementsTitleText, LibraryTexts.Get("ui_library_study_requirements"));
            SetText(_studyButtonLabel, LibraryTexts.Get("ui_library_study_button"));

            // Shows the same targeted cost the research check measures the card against.
            _cost.Show(CardLibrary.GetTargetedCost(card));
            // Any result other than OK leaves the button visible but disabled.
            _studyButton.interactable = CardLibrary.CheckTargetedResearch(card) == LibraryResearchResult.OK;
        }

        /// <summary>
        /// Text fields left unassigned are skipped.
        /// </summary>
        private static void SetText(TMP_Text text, string value)
        {
            if (text != null)
            {
                text.text = value;
            }
        }
    }
}
