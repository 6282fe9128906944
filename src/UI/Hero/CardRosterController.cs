/*
 * Shows the unlocked cards of one hero, or of the common pool, as pages of UI cards in two rows,
 * and dims the other roster cards while one of them owns the shared keyword popup. SetHeroCards
 * resets to the first page, and NextPage and PreviousPage step through pages. Each of them then
 * calls PopulateCardRoster, which destroys the area's children, queries and sorts the cards,
 * spawns one prefab per card on the page and lays them out. OnPageChanged fires once per populate,
 * after the page and the page count are final.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cards;
using Cards.Progression;
using Enums;
using Heroes;
using Managers;
using UI.Positioning;
using UI.Tooltip;
using UnityEngine;

namespace UI.Hero
{
    public class CardRosterController : MonoBehaviour, IPaginationController
    {
        #region SERIALIZED VARIABLES

        /// <summary>
        /// Gap in unscaled units, multiplied by _cardScale both for the gap within a row and for
        /// the gap between rows.
        /// </summary>
        [SerializeField] private float                  _cardSpacing              = 20f;
        /// <summary>
        /// Layout multiplies rect sizes by this because localScale does not change rect.width or
        /// rect.height.
        /// </summary>
        [SerializeField] private float                  _cardScale                = 1f;
        /// <summary>
        /// Values below 1 count as 1, and the top row takes half of the page, rounded up.
        /// </summary>
        [SerializeField] private int                    _cardsPerPage             = 10;

        [SerializeField] private GameObject             _cardUIPrefab;
        [SerializeField] private RectTransform          _cardUIArea;

        /// <summary>
        /// Cards read this through a delegate, so they get whatever the field holds when they ask.
        /// </summary>
        [SerializeField]
        private UIAdaptivePlacement                     _topRowKeywordPopUp       = new UIAdaptivePlacement(
            UIPositioningSide.Bottom, 10, Vector2.zero);

        [SerializeField]
        private UIAdaptivePlacement                     _bottomRowKeywordPopUp    = new UIAdaptivePlacement(
            UIPositioningSide.Top, 10, Vector2.zero);

        [SerializeField] private Color                  _dimmedCardColor          = new Color(0.45f, 0.45f, 0.45f, 1f);

        [SerializeField] private float                  _dimFadeSeconds           = 0.12f;

        #endregion

        #region GENERAL VARIABLES

        /// <summary>
        /// Kept so that OnDisable removes the subscription from the same controller it was added
        /// to.
        /// </summary>
        private TooltipController                       _keywordPopUpPresenter;

        /// <summary>
        /// Only read by SelectHeroRoster; setting it does not repopulate.
        /// </summary>
        private HeroId                                  _currentHeroId;
        private HeroDefinition                          _currentHeroDefinition;
        private int                                     _currentPage;
        private int                                     _totalPages;

        #endregion

        #region INTERFACE
        public int CurrentPage => _currentPage;
        public int TotalPages => _totalPages;

        public event Action OnPageChanged;
        #endregion

        #region CALLBACKS

        #region UNITY

        private void OnEnable()
        {
            _keywordPopUpPresenter = TooltipManager.GetTooltipController(TooltipType.Generic);
            if (_keywordPopUpPresenter != null)
            {
                _keywordPopUpPresenter.OnOwnerChanged += HandleKeywordPopUpOwnerChanged;
            }
        }

        private void OnDisable()
        {
            if (_keywordPopUpPresenter != null)
            {
                _keywordPopUpPresenter.OnOwnerChanged -= HandleKeywordPopUpOwnerChanged;
            }
            _keywordPopUpPresenter = null;
            // With no owner, every roster card returns to full brightness, so no card stays dimmed
            // while the roster is disabled.
            HandleKeywordPopUpOwnerChanged(null);
        }

        #endregion

        #region KEYWORD POPUP

        // While a roster card owns the shared keyword popup, the other roster cards dim.
        private void HandleKeywordPopUpOwnerChanged(TooltipTrigger owner)
        {
            if (_cardUIArea == null)
            {
                return;
            }

            CardUI activeCard = null;
            // Only a CardUI directly under _cardUIArea counts; any other owner leaves activeCard
            // null, which brightens every roster card.
            if (owner != null && owner.TryGetComponent(out CardUI ownerCard)
                              && ownerCard.transform.parent == _cardUIArea)
            {
                // The popup belongs to this roster: its owner card stays full-bright, the rest dim.
                activeCard = ownerCard;
            }

            for (int i = 0; i < _cardUIArea.childCount; i++)
            {
                if (_cardUIArea.GetChild(i).TryGetComponent<CardUI>(out CardUI card))
                {
                    // CardUI ignores calls that repeat its current state, so repeated owner events
                    // do not restart fades.
                    card.SetDimmed(activeCard != null && card != activeCard, _dimmedCardColor, _dimFadeSeconds);
                }
            }
        }

        #endregion

        #region POSITIONING JOBS

        public void SetCurrentHero(HeroId heroId)
        {
            _currentHeroId = heroId;
        }

        public void SelectHeroRoster()
        {
            SetHeroCards(_currentHeroId);
        }

        public void SelectCommonRoster()
        {
            SetHeroCards(HeroId.COMMON);
        }

        public void SetHeroCards(HeroId heroId)
        {
            SetHeroCards(HeroManager.GetHeroDefinition(heroId));
        }

        public void SetHeroCards(HeroDefinition heroDefinition)
        {
            ClearCardUI();

            _currentHeroDefinition = heroDefinition;

            // Reset silently; PopulateCardRoster sends the single notification once the page count
            // is known.
            UpdateCurrentPage(0, false);

            PopulateCardRoster();
        }

        public void NextPage()
        {
            // With no pages, _totalPages - 1 is -1, so page 0 counts as the last page and nothing
            // happens.
            if (_currentPage >= _totalPages - 1)
            {
                return;
            }

            UpdateCurrentPage(_currentPage + 1, false);
            PopulateCardRoster();
        }

        public void PreviousPage()
        {
            if (_currentPage > 0)
            {
                UpdateCurrentPage(_currentPage - 1, false);
                PopulateCardRoster();
            }
        }

        #endregion
        #endregion

        #region MAIN METHODS

        #region CARD ROSTER
        private void PopulateCardRoster()
        {
            // Destroy is deferred to the end of the frame, so old cards linger while new ones
            // spawn; layout only uses spawnedCards, so they do not affect positions.
            ClearCardUI();

            if (_currentHeroDefinition == null)
            {
                _totalPages = 0;
                UpdateCurrentPage(0);
                return;
            }

            // Sorting uses the resolved cost; OrderBy is stable, so cards with equal costs keep
            // database order.
            var cardsOrderedByPointCost = GlobalManager.CardDatabase
                                            .GetCardsByHero(_currentHeroDefinition.HeroId)
                                            .Where(cardDefinition => CardCollection.IsUnlocked(cardDefinition.CardId))
                                            .Select(cardDefinition => CardCollection.GetResolved(cardDefinition.CardId))
                                            .OrderBy(cardDefinition => cardDefinition.ActionPointCost)
                                            .ToList();

            // Example: 23 cards at 10 per page give ceil(2.3) = 3 pages, and page 2 skips 20 cards
            // and takes the last 3.
            int cardsPerPage = Mathf.Max(1, _cardsPerPage);
            _totalPages = cardsOrderedByPointCost.Count == 0
                ? 0
                : Mathf.CeilToInt((float)cardsOrderedByPointCost.Count / cardsPerPage);

            if (_totalPages == 0)
            {
                UpdateCurrentPage(0);
                return;
            }

            // Pulls the page back into range when the list got shorter since the page was chosen.
            UpdateCurrentPage(Mathf.Clamp(_currentPage, 0, _totalPages - 1), false);

            IEnumerable<CardDefinition> currentPageCards = cardsOrderedByPointCost
                .Skip(_currentPage * cardsPerPage)
                .Take(cardsPerPage);

            List<RectTransform> spawnedCards = new List<RectTransform>();
            foreach (var cardDefinition in currentPageCards)
            {
                TryAddSpawnedCard(cardDefinition, spawnedCards);
            }

            // Notified only after spawning, so listeners see the final page and page count.
            UpdateCurrentPage(_currentPage);

            // A card that fails to spawn is left out, so this count can be below the page slice.
            if (spawnedCards.Count == 0)
            {
                return;
            }

            // Example: 10 per page gives 5 cards per row; 7 per page gives 4 on top and up to 3
            // below.
            int cardsPerRow = Mathf.CeilToInt(cardsPerPage * 0.5f);
            PositionCardsInTwoRowsFromUpperLeft(spawnedCards, cardsPerRow);
        }

        private void TryAddSpawnedCard(CardDefinition cardDefinition, List<RectTransform> spawnedCards)
        {
            CardUI card = SpawnCardFromSource(cardDefinition);
            if (card == null)
            {
                return;
            }

            RectTransform cardRect = card.transform as RectTransform;
            if (cardRect == null)
            {
                return;
            }

            ConfigureSpawnedCardRect(cardRect);
            spawnedCards.Add(cardRect);
        }

        /// <summary>
        /// A top-left anchor and pivot make anchoredPosition the card's top-left offset from the
        /// area's top-left corner, so x grows to the right and the second row sits at negative y.
        /// </summary>
        private void ConfigureSpawnedCardRect(RectTransform cardRect)
        {
            cardRect.anchorMin = new Vector2(0f, 1f);
            cardRect.anchorMax = new Vector2(0f, 1f);
            cardRect.pivot = new Vector2(0f, 1f);
            cardRect.localScale = new Vector3(_cardScale, _cardScale, cardRect.localScale.z);
        }

        private void PositionCardsInTwoRowsFromUpperLeft(List<RectTransform> spawnedCards, int cardsPerRow)
        {
            int topRowCount = Mathf.Min(spawnedCards.Count, cardsPerRow);
            float rowSpacing = _cardSpacing * _cardScale;
            float topRowMaxHeight = 0f;
            for (int i = 0; i < topRowCount; i++)
            {
                // The second row starts below the tallest scaled top-row card: cards 300 tall at
                // scale 1 with spacing 20 put it at y = -320.
                topRowMaxHeight = Mathf.Max(topRowMaxHeight, spawnedCards[i].rect.height * _cardScale);
            }

            float[] rowStartX = { 0f, 0f };
            float[] rowY = { 0f, -(topRowMaxHeight + rowSpacing) };

            for (int i = 0; i < spawnedCards.Count; i++)
            {
                int rowIndex = i < topRowCount ? 0 : 1;

                float cardWidth = spawnedCards[i].rect.width * _cardScale;

                spawnedCards[i].anchoredPosition = new Vector2(rowStartX[rowIndex], rowY[rowIndex]);
                // Set after anchoredPosition so that only z changes; each card sits 0.01 lower in
                // z than the one before it.
                spawnedCards[i].localPosition = new Vector3(
                    spawnedCards[i].localPosition.x,
                    spawnedCards[i].localPosition.y,
                    -i * 0.01f
                );

                rowStartX[rowIndex] += cardWidth + rowSpacing;

                // Each row gets its own keyword popup placement.
                if (spawnedCards[i].TryGetComponent(out CardUI cardUi))
                {
                    if (rowIndex == 0)
                    {
                        cardUi.SetKeywordPopUpPlacement(() => _topRowKeywordPopUp);
                    }
                    else
                    {
                        cardUi.SetKeywordPopUpPlacement(() => _bottomRowKeywordPopUp);
                    }
                }
            }
        }

        private CardUI SpawnCardFromSource(CardDefinition cardDefinition)
        {
            CardUI spawnedCard = Instantiate(_cardUIPrefab, _cardUIArea).GetComponent<CardUI>();
            if (spawnedCard == null)
            {
                Debug.LogError("CardUIPrefab is missing the CardUI component.");
                return null;
            }

            spawnedCard.SetupByDefinition(cardDefinition);
            return spawnedCard;
        }
        #endregion

        private void UpdateCurrentPage(int page, bool notify = true)
        {
            _currentPage = page;
            if (notify)
            {
                OnPageChanged?.Invoke();
            }
        }

        /// <summary>
        /// Destroys every child of the area, not only the cards spawned here.
        /// </summary>
        private void ClearCardUI()
        {
            for (int index = _cardUIArea.childCount - 1; index >= 0; index--)
            {
                Destroy(_cardUIArea.GetChild(index).gameObject);
            }
        }
        #endregion
    }
}
