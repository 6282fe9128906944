/*
 * Fills the shelf detail pane with a title, a random-research section and a paged list of the
 * hero's cards on the shelf, each of which can be studied on its own. Show stores the shelf and
 * hero, writes the header texts, then draws the random research and the card list. The checkbox
 * handler and the page methods redraw only the card list, using the stored shelf and hero.
 * ShowCards filters and sorts the cards, goes back to the first page when the shelf, hero or
 * effective filter changes, and clamps the page. It recreates slot instances only when the page's
 * cards differ from those already shown, then refreshes every slot. Slot clicks go out through
 * OnCardClicked, and hovers drive the optional zoom.
 */
using System.Collections.Generic;
using System.Linq;
using Cards;
using Cards.Progression;
using Cards.Shelves;
using Enums;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.GuildLibrary
{
    /// <summary>
    /// The content of the shelf detail pane: a title, the random research
    /// section, and the cards that can be researched on the shelf.
    /// </summary>
    public class LibraryShelfDetailController : MonoBehaviour, IPaginationController
    {
        [SerializeField] private TMP_Text _titleText;
        [SerializeField] private TMP_Text _cardsOfText;

        [Header("Random research")]
        [SerializeField] private TMP_Text _randomTitleText;
        [SerializeField] private TMP_Text _randomDescriptionText;
        [SerializeField] private TMP_Text _randomRemainingText;
        [SerializeField] private LibraryCostView _randomCost;
        [SerializeField] private Button _researchButton;
        [SerializeField] private TMP_Text _researchButtonLabel;

        [Header("Targeted research")]
        [SerializeField] private TMP_Text _targetedTitleText;
        [SerializeField] private TMP_Text _targetedDescriptionText;
        [SerializeField] private RectTransform _cardArea;
        [SerializeField] private LibraryCardSlotController _cardSlotPrefab;

        [Header("Pages")]
        [Tooltip("How many cards one page shows: as many as the card area holds without spilling out of its frame.")]
        [SerializeField, Min(1)] private int _cardsPerPage = 6;

        [Tooltip("Shows only the cards still to discover. Its state as authored is the one the page opens with.")]
        [SerializeField] private Toggle _onlyToDiscoverToggle;
        [Tooltip("The checkbox's label, written from code: it must not carry a LocalizedString.")]
        [SerializeField] private TMP_Text _onlyToDiscoverLabel;

        [Tooltip("The card under the pointer drawn larger, to be read. Left empty, hovering a card shows nothing.")]
        [SerializeField] private LibraryCardZoom _cardZoom;

        [Tooltip("The page arrows and the page text; hidden while the hero's cards on the shelf fit on one page.")]
        [SerializeField] private GameObject _paginationRoot;

        /// <summary>
        /// Slot i shows card i of the current page, so this list and _shownCards are always rebuilt
        /// together.
        /// </summary>
        private readonly List<LibraryCardSlotController> _cardSlots = new List<LibraryCardSlotController>();
        /// <summary>
        /// The cards the current slots were built for, compared in order with each new page to
        /// decide whether slots must be recreated.
        /// </summary>
        private List<CardDefinition> _shownCards = new List<CardDefinition>();
        private LibraryShelfDefinition _shelf;
        private HeroId _heroId;
        /// <summary>
        /// The checkbox state as set; the filter only takes effect while the shelf still has cards
        /// to discover.
        /// </summary>
        private bool _onlyToDiscover;

        private int _currentPage;
        private int _totalPages;

        // The filter the current page was reset for.
        private LibraryShelfDefinition _pagedShelf;
        private HeroId _pagedHero;
        private bool _pagedOnlyToDiscover;

        /// <summary>
        /// Raised when the random research button is pressed.
        /// </summary>
        public event System.Action OnResearchClicked;

        /// <summary>
        /// Raised when a card of the targeted list is pressed.
        /// </summary>
        public event System.Action<CardDefinition> OnCardClicked;

        /// <summary>
        /// Zero-based page index and page count; both stay 0 until the first ShowCards with a
        /// shelf, which sets TotalPages to at least 1.
        /// </summary>
        public int CurrentPage => _currentPage;
        public int TotalPages => _totalPages;
        public event System.Action OnPageChanged;

        private void Awake()
        {
            _researchButton.onClick.AddListener(() => OnResearchClicked?.Invoke());
            if (_onlyToDiscoverToggle != null)
            {
                // Read before listening, so the first ShowCards uses the toggle's authored state.
                _onlyToDiscover = _onlyToDiscoverToggle.isOn;
                _onlyToDiscoverToggle.onValueChanged.AddListener(SetOnlyToDiscover);
            }
        }

        private void SetOnlyToDiscover(bool onlyToDiscover)
        {
            _onlyToDiscover = onlyToDiscover;
            // Before any Show there is no shelf; the flag is only stored and used by the next
            // Show.
            if (_shelf != null)
            {
                ShowCards(_shelf, _heroId);
            }
        }

        public void NextPage()
        {
            // Stops on the last page: with 3 pages, page index 2 returns here. Before any Show,
            // TotalPages is 0, so it also returns.
            if (_currentPage >= _totalPages - 1)
            {
                return;
            }

            _currentPage++;
            // Shelf, hero and filter are unchanged, so ShowCards keeps the new page and only
            // clamps it.
            ShowCards(_shelf, _heroId);
        }

        public void PreviousPage()
        {
            if (_currentPage <= 0)
            {
                return;
            }

            _currentPage--;
            ShowCards(_shelf, _heroId);
        }

        /// <summary>Shows the given shelf, from the point of view of the given hero.</summary>
        public void Show(LibraryShelfDefinition shelf, HeroId heroId)
        {
            _shelf = shelf;
            _heroId = heroId;

            _titleText.text = LibraryTexts.ShelfName(shelf);
            if (_cardsOfText != null)
            {
                // The hero's name fills entity_name; the common shelves read as the Guild's.
                _cardsOfText.text = LibraryTexts.Get("ui_library_cards_of", LibraryTexts.HeroName(heroId));
            }

            // Random research is drawn only here, so it is not refreshed by page or checkbox
            // changes.
            ShowRandomResearch(shelf, heroId);
            ShowCards(shelf, heroId);
        }

        private void ShowRandomResearch(LibraryShelfDefinition shelf, HeroId heroId)
        {
            SetText(_randomTitleText, LibraryTexts.Get("ui_library_random_title"));
            SetText(_randomDescriptionText, LibraryTexts.Get("ui_library_random_description"));
            SetText(_researchButtonLabel, LibraryTexts.Get("ui_library_research_button"));

            // How many cards can still be discovered randomly.
            int remaining = CardLibrary.GetCardsToDiscover(shelf, heroId).Count;
            // The count is passed as missing_amount, which also picks the plural form. A shelf
            // with nothing left shows the completed label instead.
            _randomRemainingText.text = remaining > 0
                ? LibraryTexts.Get("ui_library_random_remaining", 0, 0, remaining)
                : LibraryTexts.Get("ui_library_shelf_completed_label");

            _randomCost.Show(shelf.RandomResearchCost);
            // The button is enabled only when CanAsk accepts CardLibrary's check of a random
            // research for this shelf and hero.
            _researchButton.interactable = LibraryResearchViewController.CanAsk(
                CardLibrary.CheckRandomResearch(shelf, heroId));
        }

        private void ShowCards(LibraryShelfDefinition shelf, HeroId heroId)
        {
            SetText(_targetedTitleText, LibraryTexts.Get("ui_library_targeted_title"));
            SetText(_targetedDescriptionText, LibraryTexts.Get("ui_library_targeted_description"));
            SetText(_onlyToDiscoverLabel, LibraryTexts.Get("ui_library_only_to_discover"));

            // With no shelf, the static texts are still written but the card slots and pages keep
            // their last state.
            if (shelf == null)
            {
                return;
            }

            var remainingToDiscover = CardLibrary.GetCardsToDiscover(shelf, heroId).Count;
            if (_onlyToDiscoverToggle != null)
            {
                _onlyToDiscoverToggle.gameObject.SetActive(remainingToDiscover > 0);
            }
            // Once every card is discovered, the filter is ignored, so a checked box on a
            // completed shelf lists all cards rather than none.
            bool onlyToDiscover = _onlyToDiscover && remainingToDiscover > 0;

            // When filtering, only cards not yet unlocked in the collection are kept. Sorting by
            // action point cost, then by card id, gives every page a stable order.
            var shelfCards = CardLibrary.GetCardsOf(shelf, heroId)
                .Where(card => !onlyToDiscover || !CardCollection.IsUnlocked(card.CardId))
                .OrderBy(card => card.ActionPointCost)
                .ThenBy(card => card.CardId)
                .ToList();

            // Changing shelf, hero or effective filter returns to the first page. Ticking the box
            // on a completed shelf does not change the effective filter, so the page is kept.
            if (shelf != _pagedShelf || heroId != _pagedHero || onlyToDiscover != _pagedOnlyToDiscover)
            {
                _pagedShelf = shelf;
                _pagedHero = heroId;
                _pagedOnlyToDiscover = onlyToDiscover;
                _currentPage = 0;
            }

            // Capacity is at least 1, so the division below is never by zero.
            int capacity = Mathf.Max(1, _cardsPerPage);
            // Example: 13 cards at 6 per page gives ceil(2.17) = 3 pages. 0 cards still gives 1
            // page.
            _totalPages = Mathf.Max(1, Mathf.CeilToInt(shelfCards.Count / (float)capacity));
            // If the list shrank, for instance after a discovery with the filter on, the page
            // falls back to the last page that still exists.
            _currentPage = Mathf.Clamp(_currentPage, 0, _totalPages - 1);

            if (_paginationRoot != null)
            {
                _paginationRoot.SetActive(_totalPages > 1);
            }

            // Example: page index 2 with 13 cards and 6 per page skips 12 and takes the single
            // remaining card.
            var pageCards = shelfCards.Skip(_currentPage * capacity).Take(capacity).ToList();
            // SequenceEqual compares the card references in order, so the same cards on the same
            // page reuse their slots and are only refreshed below.
            if (!pageCards.SequenceEqual(_shownCards))
            {
                RebuildCardSlots(pageCards);
            }
            // Raised on every redraw that gets past the null shelf, even when the page did not
            // change.
            OnPageChanged?.Invoke();

            for (int i = 0; i < pageCards.Count; i++)
            {
                var card = pageCards[i];
                var owned = CardCollection.IsUnlocked(card.CardId);
                // Each slot gets its card, whether it is owned, and whether CanAsk accepts the
                // targeted research check for that card.
                _cardSlots[i].Show(card, owned,
                    LibraryTexts.Get("ui_library_study_button"),
                    LibraryResearchViewController.CanAsk(CardLibrary.CheckTargetedResearch(card)));
            }
        }

        private void RebuildCardSlots(List<CardDefinition> cards)
        {
            foreach (var slot in _cardSlots)
            {
                if (slot == null)
                {
                    continue;
                }
                // Destroy takes effect at the end of the frame, so the old slot is detached first
                // to leave the card area at once.
                slot.transform.SetParent(null, false);
                Destroy(slot.gameObject);
            }
            _cardSlots.Clear();

            foreach (var card in cards)
            {
                var slot = Instantiate(_cardSlotPrefab, _cardArea);
                // The slot reports its card, which is forwarded to OnCardClicked's subscribers as
                // they are at click time.
                slot.SetClickHandler(c => OnCardClicked?.Invoke(c));
                slot.SetHoverHandlers(ShowZoom, HideZoom);
                _cardSlots.Add(slot);
            }
            // Kept so the next ShowCards can tell whether this page's slots can be reused.
            _shownCards = cards;
        }

        private void ShowZoom(LibraryCardSlotController slot)
        {
            // The zoom is optional; without it, hovering does nothing.
            if (_cardZoom != null)
            {
                _cardZoom.Show(slot, slot.Card, slot.Display);
            }
        }

        private void HideZoom(LibraryCardSlotController slot)
        {
            if (_cardZoom != null)
            {
                _cardZoom.Hide(slot);
            }
        }

        /// <summary>
        /// Lets optional text fields be left empty in the inspector.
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
