/*
 * Keeps one hero's player deck in step with clicks from the card list and the deck slot column,
 * and rebuilds the slot column after each change. LoadPlayerDeck has to run first: it fetches or
 * creates the deck in account data, runs it through PlayerDeckSanitizer, clears and republishes
 * the per-card counts in CardEvents, then draws the slots. A left click adds a card only within
 * the hero's maximum deck size, the hero's available cards and the card's per-deck cap. A right
 * click or a slot click removes one copy. Each add or remove publishes that card's new total
 * through CardEvents.CardDeckCounterChange before the slots are redrawn, and saving and
 * auto-completion work on the same in-memory deck.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cards;
using Cards.Progression;
using Enums;
using Heroes;
using Managers;
using Player;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UnityEngine.UI;

namespace UI.Hero
{
    public class CardDeckSlotsController : MonoBehaviour
    {
        /// <summary>
        /// Gap in UI units added to a slot's height to get the step between stacked slots (see
        /// PositionSlotsFromTop).
        /// </summary>
        [SerializeField] private float _cardVerticalSpacing = 5f;
        [Tooltip("Colour of the card count while the deck is below its hero's minimum.")]
        [SerializeField] private Color _belowMinimumColor = new Color(0.9f, 0.2f, 0.2f);
        
        /// <summary>
        /// Instantiated once per resolvable deck card; a copy without a CardSlotUI component or a
        /// RectTransform is destroyed again.
        /// </summary>
        [SerializeField] private GameObject _cardSlotUiPrefab;
        /// <summary>
        /// Active only while the deck is below the hero's minimum; it sits inside _cardSlotArea, is
        /// skipped by ClearCardSlotUI and is moved under the last slot.
        /// </summary>
        [SerializeField] private GameObject _completeDeckButton;
        /// <summary>
        /// Made interactable only once the card count reaches the hero's minimum.
        /// </summary>
        [SerializeField] private Button _confirmDeckButton;
        /// <summary>
        /// Parent of all spawned slots; every child except the complete-deck button is destroyed on
        /// each refresh.
        /// </summary>
        [SerializeField] private RectTransform _cardSlotArea;
        
        /// <summary>
        /// Shows "count/limit", where the limit is the minimum while below it and the maximum
        /// otherwise.
        /// </summary>
        [SerializeField] private TMP_Text _cardCountText;

        private HeroDefinition _currentHeroDefinition;
        /// <summary>
        /// Null until LoadPlayerDeck runs; the click handlers check for that, but
        /// RefreshCardDeckSlots assumes it is set.
        /// </summary>
        private PlayerDeck _currentPlayerDeck;
        /// <summary>
        /// Paired with the hero id as the account-data key; a blank name blocks saving.
        /// </summary>
        private string _currentDeckName;
        
        /// <summary>
        /// The events are static, so these handlers stay referenced beyond this object until
        /// OnDestroy removes them.
        /// </summary>
        private void Awake()
        {
            CardEvents.OnCardClicked += HandleCardClicked;
            CardEvents.OnCardSlotClicked += HandleCardSlotClicked;
        }

        private void OnDestroy()
        {
            CardEvents.OnCardClicked -= HandleCardClicked;
            CardEvents.OnCardSlotClicked -= HandleCardSlotClicked;
        }

        private void HandleCardClicked(CardId cardId, PointerEventData.InputButton button)
        {
            if (_currentPlayerDeck == null)
            {
                Debug.LogWarning($"{nameof(CardDeckSlotsController)}: no player deck loaded, cannot handle card click.");
                return;
            }

            // Buttons other than left and right are ignored.
            switch (button)
            {
                case PointerEventData.InputButton.Left:
                    TryAddCardToDeck(cardId);
                    break;
                
                case PointerEventData.InputButton.Right:
                    TryRemoveCardFromDeck(cardId);
                    break;
            }
        }

        private void TryAddCardToDeck(CardId cardId)
        {
            // A null list is treated as an empty deck and replaced so the add can proceed.
            if (_currentPlayerDeck.CardIdSet == null)
            {
                _currentPlayerDeck.CardIdSet = new List<CardId>();
            }

            // Silently refuses cards at the hero's maximum, e.g. with a maximum of 30 a 31st card
            // is not added.
            if (_currentPlayerDeck.CardIdSet.Count >= DeckSizeLimits.Resolve(_currentPlayerDeck.HeroId).Max)
            {
                return;
            }


            // Cards not available to this hero are rejected before their definition is looked up.
            if (!CardCollection.IsAvailableTo(cardId, _currentPlayerDeck.HeroId))
            {
                Debug.LogWarning($"{nameof(CardDeckSlotsController)}: card {cardId} is not available to {_currentPlayerDeck.HeroId}, not added.");
                return;
            }
            var cardDefinition = CardCollection.GetResolved(cardId);

            if (cardDefinition == null)
            {
                Debug.LogError($"{nameof(CardDeckSlotsController)}: card with id {cardId} was not found in card database.");
                return;
            }

            // Enforces the card's own copy cap (see HasReachedMaxPerDeck).
            if (HasReachedMaxPerDeck(cardId, cardDefinition, _currentPlayerDeck.CardIdSet))
            {
                return;
            }

            _currentPlayerDeck.CardIdSet.Add(cardId);
            // Keeps the stored list ordered by action point cost, then id; ids with no resolved
            // definition get int.MaxValue and sort last. The list is replaced by a new one rather
            // than sorted in place.
            _currentPlayerDeck.CardIdSet = _currentPlayerDeck.CardIdSet.OrderBy(id => CardCollection.GetResolved(id)?.ActionPointCost ?? int.MaxValue).ThenBy(id => id).ToList();
            
            // Publishes the card's total copies, not a delta, e.g. adding a second copy publishes
            // 2.
            int updatedCardCount = _currentPlayerDeck.CardIdSet.Count(id => id == cardId);
            CardEvents.CardDeckCounterChange(cardId, updatedCardCount);
            RefreshCardDeckSlots();
        }

        private void TryRemoveCardFromDeck(CardId cardId)
        {
            // List.Remove drops only the first matching copy and returns false when there is none,
            // in which case nothing is published or redrawn.
            if (_currentPlayerDeck.CardIdSet == null || !_currentPlayerDeck.CardIdSet.Remove(cardId))
            {
                return;
            }

            int updatedCardCount = _currentPlayerDeck.CardIdSet.Count(id => id == cardId);
            CardEvents.CardDeckCounterChange(cardId, updatedCardCount);
            RefreshCardDeckSlots();
        }

        /// <summary>
        /// Removes one copy like a right click, but a missing deck or a card that is not in the
        /// deck is logged.
        /// </summary>
        private void HandleCardSlotClicked(CardId cardId)
        {
            if (_currentPlayerDeck == null || _currentPlayerDeck.CardIdSet == null)
            {
                Debug.LogWarning($"{nameof(CardDeckSlotsController)}: no player deck or card set loaded, cannot handle card slot click.");
                return;
            }

            if (_currentPlayerDeck.CardIdSet.Remove(cardId))
            {
                int updatedCardCount = _currentPlayerDeck.CardIdSet.Count(id => id == cardId);
                CardEvents.CardDeckCounterChange(cardId, updatedCardCount);
                RefreshCardDeckSlots();
                return;
            }

            Debug.LogWarning($"{nameof(CardDeckSlotsController)}: clicked card slot with id {cardId} was not found in current player deck.");
        }

        public void LoadPlayerDeck(string deckName, HeroDefinition heroDefinition)
        {
            _currentDeckName = deckName;
            _currentHeroDefinition = heroDefinition;

            var accountData = GlobalManager.GameContext.AccountData;
            // Decks are keyed by name and hero id; when none exists a new one is created.
            _currentPlayerDeck = accountData.GetPlayerDeck(deckName, heroDefinition.HeroId);

            if (_currentPlayerDeck == null)
            {
                _currentPlayerDeck = accountData.CreatePlayerDeck(deckName, heroDefinition.HeroId);
            }

            // Saves only when Sanitize returns true and account data still returns this same deck
            // object for the name and hero.
            if (PlayerDeckSanitizer.Sanitize(_currentPlayerDeck) && accountData.GetPlayerDeck(deckName, heroDefinition.HeroId) == _currentPlayerDeck)
            {
                accountData.Save();
            }

            // Clears counts stored for a previously loaded deck; no event is raised for the
            // cleared cards, only cards in this deck are republished below.
            CardEvents.ResetCardDeckCounters();

            // Runs once per copy, so a card held twice publishes its total of 2 twice.
            foreach (CardId cardId in _currentPlayerDeck.CardIdSet ?? new List<CardId>())
            {
                int updatedCardCount = _currentPlayerDeck.CardIdSet.Count(id => id == cardId);
                CardEvents.CardDeckCounterChange(cardId, updatedCardCount);
            }

            RefreshCardDeckSlots();
        }

        public void SaveCurrentPlayerDeckInAccountData()
        {
            if (_currentPlayerDeck == null)
            {
                Debug.LogWarning($"{nameof(CardDeckSlotsController)}: no player deck loaded, cannot save.");
                return;
            }

            // A null list counts as zero cards.
            int deckSize = _currentPlayerDeck.CardIdSet?.Count ?? 0;
            int minimumDeckSize = DeckSizeLimits.Resolve(_currentPlayerDeck.HeroId).Min;

            // A deck below the hero's minimum is not written to account data by this method.
            if (deckSize < minimumDeckSize)
            {
                Debug.LogWarning($"{nameof(CardDeckSlotsController)}: deck has {deckSize} cards, minimum is {minimumDeckSize}. Cannot save.");
                return;
            }

            if (string.IsNullOrWhiteSpace(_currentDeckName))
            {
                Debug.LogWarning($"{nameof(CardDeckSlotsController)}: current player deck name is empty, cannot save.");
                return;
            }

            AccountData accountData = GlobalManager.GameContext != null ? GlobalManager.GameContext.AccountData : null;
            if (accountData == null)
            {
                Debug.LogError($"{nameof(CardDeckSlotsController)}: AccountData is null, cannot save current player deck.");
                return;
            }

            HeroId heroId = _currentPlayerDeck.HeroId;

            // Replaces the stored entry by removing and re-adding it under the same name and hero.
            accountData.RemovePlayerDeck(_currentDeckName, heroId);
            accountData.AddPlayerDeck(_currentPlayerDeck, _currentDeckName, heroId);
        }

        public void AutoCompleteCurrentDeckToMinimum()
        {
            if (_currentPlayerDeck == null)
            {
                Debug.LogWarning($"{nameof(CardDeckSlotsController)}: no player deck loaded, cannot auto-complete.");
                return;
            }

            // The hero definition comes from HeroManager by the deck's hero id, not from
            // _currentHeroDefinition.
            HeroDefinition heroDefinition = HeroManager.GetHeroDefinition(_currentPlayerDeck.HeroId);
            if (heroDefinition == null)
            {
                Debug.LogError($"{nameof(CardDeckSlotsController)}: hero definition not found for {_currentPlayerDeck.HeroId}, cannot auto-complete.");
                return;
            }

            // A copy of the cards before completion, used below to find which counts grew.
            var originalSet = (_currentPlayerDeck.CardIdSet ?? new List<CardId>()).ToList();
            DeckSizeLimits.Limits heroLimits = DeckSizeLimits.Resolve(heroDefinition.HeroId);

            List<CardId> autoCompletedCards = PlayerDeckAutoCompletionLogic.CompleteToMinDeckSize(
                originalSet,
                CardCollection.GetAvailableCards(heroDefinition.HeroId),
                heroLimits.Min,
                heroLimits.Max
            );

            // Same ordering as in TryAddCardToDeck.
            _currentPlayerDeck.CardIdSet = autoCompletedCards.OrderBy(id => CardCollection.GetResolved(id)?.ActionPointCost ?? int.MaxValue).ThenBy(id => id).ToList();

            // Counts per card before and after; only cards whose count grew are republished.
            // Example: A goes from 1 to 3 and new card B appears twice, so (A, 3) and (B, 2) are
            // published.
            var counterChange = originalSet.GroupBy(id => id).ToDictionary(group => group.Key, group => group.Count());
            var updatedCountedChange = _currentPlayerDeck.CardIdSet.GroupBy(id => id).ToDictionary(group => group.Key, group => group.Count());
            foreach (var cardId in updatedCountedChange.Keys)
            {
                // A card absent before leaves cardChange at 0, so any copies of it count as
                // growth.
                counterChange.TryGetValue(cardId, out var cardChange);

                if (updatedCountedChange[cardId] > cardChange)
                {
                    CardEvents.CardDeckCounterChange(cardId, updatedCountedChange[cardId]);
                }
                
            }

            RefreshCardDeckSlots();
        }

        

        /// <summary>
        /// Rebuilds from scratch: destroys old slots, updates both buttons, spawns and stacks new
        /// slots, then rewrites the count text.
        /// </summary>
        private void RefreshCardDeckSlots()
        {
            ClearCardSlotUI();
            
            var cardIdList = _currentPlayerDeck.CardIdSet ?? new List<CardId>();
            DeckSizeLimits.Limits heroLimits = DeckSizeLimits.Resolve(_currentPlayerDeck.HeroId);
            int minDeckSize = heroLimits.Min;

            if (_confirmDeckButton != null)
            {
                _confirmDeckButton.interactable = cardIdList.Count >= minDeckSize;
            }

            if (_completeDeckButton != null)
            {
                // The button is toggled before slots are placed, because PositionSlotsFromTop only
                // positions it while it is active.
                _completeDeckButton.SetActive(cardIdList.Count < minDeckSize);
            }

            PopulateCardDeckSlots(cardIdList);

            if (_cardCountText != null)
            {
                bool belowMinimum = cardIdList.Count < minDeckSize;
                string countText = belowMinimum
                    ? $"<color=#{ColorUtility.ToHtmlStringRGBA(_belowMinimumColor)}>{cardIdList.Count}</color>"
                    : cardIdList.Count.ToString();
                // Example with minimum 20 and maximum 30: 12 cards shows "12/20" with 12 tinted,
                // and 25 cards shows "25/30".
                _cardCountText.SetText($"{countText}/{(belowMinimum ? minDeckSize : heroLimits.Max)}");
            }
        }

        private bool HasReachedMaxPerDeck(CardId cardId, CardDefinition cardDefinition, List<CardId> cardIdSet)
        {
            // A null definition or a MaxPerDeck of zero or less means there is no cap.
            if (cardDefinition == null || cardDefinition.MaxPerDeck <= 0)
            {
                return false;
            }

            // Example: with MaxPerDeck 2 and two copies already in the deck this returns true.
            return cardIdSet.Count(id => id == cardId) >= cardDefinition.MaxPerDeck;
        }

        private void PopulateCardDeckSlots(List<CardId> cardIdList)
        {
            List<CardDefinition> orderedCardDefinitions = GetOrderedCardDefinitions(cardIdList);
            var spawnedSlots = SpawnCardSlots(orderedCardDefinitions);

            PositionSlotsFromTop(spawnedSlots);
        }

        /// <summary>
        /// Ids that do not resolve are dropped, so there can be fewer slots than cards in the deck.
        /// </summary>
        private List<CardDefinition> GetOrderedCardDefinitions(List<CardId> cardIdList)
        {
            return cardIdList
                .Select(cardId => CardCollection.GetResolved(cardId))
                .Where(cardDefinition => cardDefinition != null)
                .OrderBy(cardDefinition => cardDefinition.ActionPointCost)
                .ThenBy(cardDefinition => cardDefinition.CardId)
                .ToList();
        }

        private List<RectTransform> SpawnCardSlots(IEnumerable<CardDefinition> orderedCardDefinitions)
        {
            List<RectTransform> spawnedSlots = new List<RectTransform>();

            foreach (CardDefinition cardDefinition in orderedCardDefinitions)
            {
                if (TrySpawnSlot(cardDefinition, out RectTransform slotRect))
                {
                    spawnedSlots.Add(slotRect);
                }
            }

            return spawnedSlots;
        }

        /// <summary>
        /// Returns false with slotRect null on every failure; a spawned object that fails a check
        /// is destroyed.
        /// </summary>
        private bool TrySpawnSlot(CardDefinition cardDefinition, out RectTransform slotRect)
        {
            slotRect = null;

            if (cardDefinition == null)
            {
                return false;
            }

            if (_cardSlotUiPrefab == null)
            {
                Debug.LogError($"{nameof(CardDeckSlotsController)}: cannot spawn card slots because {nameof(_cardSlotUiPrefab)} is not assigned.");
                return false;
            }

            if (_cardSlotArea == null)
            {
                Debug.LogError($"{nameof(CardDeckSlotsController)}: cannot spawn card slots because {nameof(_cardSlotArea)} is not assigned.");
                return false;
            }

            GameObject slot = Instantiate(_cardSlotUiPrefab, _cardSlotArea);

            var slotComponent = slot.GetComponent<CardSlotUI>();
            if (slotComponent == null)
            {
                Debug.LogError("CardSlotUiPrefab is missing the CardSlotUI component.");
                Destroy(slot);
                return false;
            }

            slotComponent.SetupByDefinition(cardDefinition);

            slotRect = slot.transform as RectTransform;
            if (slotRect == null)
            {
                Debug.LogWarning($"{nameof(CardDeckSlotsController)}: spawned slot for card '{cardDefinition.Title}' has no RectTransform and will be ignored.");
                Destroy(slot);
                return false;
            }

            ConfigureSlotRect(slotRect);
            return true;
        }

        /// <summary>
        /// Anchor and pivot at top centre so anchoredPosition.y is a downward offset from the top
        /// of the slot area.
        /// </summary>
        private void ConfigureSlotRect(RectTransform slotRect)
        {
            slotRect.anchorMin = new Vector2(0.5f, 1f);
            slotRect.anchorMax = new Vector2(0.5f, 1f);
            slotRect.pivot = new Vector2(0.5f, 1f);
        }

        private void PositionSlotsFromTop(List<RectTransform> spawnedSlots)
        {
            // With no slots the complete-deck button is placed at the top of the area.
            if (spawnedSlots.Count == 0)
            {
                if (_completeDeckButton != null && _completeDeckButton.activeSelf)
                {
                    var completeRect = _completeDeckButton.GetComponent<RectTransform>();
                    if (completeRect != null)
                    {
                        ConfigureSlotRect(completeRect);
                        completeRect.anchoredPosition = new Vector2(0f, 0f);
                    }
                }
                
                return;
            }

            // Every step uses the first slot's height. Example: height 100 and spacing 5 put slots
            // at y 0, -105 and -210.
            float slotSpacing = spawnedSlots[0].rect.height + _cardVerticalSpacing;

            for (int i = 0; i < spawnedSlots.Count; i++)
            {
                spawnedSlots[i].anchoredPosition = new Vector2(0f, -(i * slotSpacing));
                // Lowers z by 0.01 per slot (0, -0.01, -0.02, …) while keeping the x and y just
                // set.
                spawnedSlots[i].localPosition = new Vector3(spawnedSlots[i].localPosition.x, spawnedSlots[i].localPosition.y, -i*0.01f);
            }

            if (_completeDeckButton != null && _completeDeckButton.activeSelf)
            {
                var completeRect = _completeDeckButton.GetComponent<RectTransform>();
                
                if (completeRect != null)
                {
                    ConfigureSlotRect(completeRect);
                    // Places the button right below the last slot, e.g. three slots with a step of
                    // 105 put it at y -315.
                    completeRect.anchoredPosition = new Vector2(0f, -(spawnedSlots.Count * slotSpacing));
                }
            }
        }

        private void ClearCardSlotUI()
        {
            // Destroy is deferred until the end of the frame, so old slots are still children
            // while new ones spawn; positioning uses the spawned list, not the child order.
            foreach (Transform child in _cardSlotArea)
            {
                // Keep the CompleteDeck button in place so it can be moved below real slots.
                if (_completeDeckButton != null && child.gameObject == _completeDeckButton)
                {
                    continue;
                }

                Destroy(child.gameObject);
            }
        }

        
    }
}
