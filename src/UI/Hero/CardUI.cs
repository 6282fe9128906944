/*
 * Displays one card definition as a full UI card and keeps it current. ApplyDefinition writes the
 * images, texts, cost and markers. SetupByDefinition adds a subscription to the static deck count
 * event, through which the counter, the limit text and the lock overlay follow the deck;
 * SetupForDisplay drops that subscription and hides the counter and the lock. Texts are rewritten
 * on a language change event, and on enable when the locale changed. SetDimmed and
 * SetKeywordPopUpPlacement are called from CardRosterController.
 */
using System;
using Cards;
using Cards.Progression;
using Enums;
using Events;
using Stats;
using Managers;
using TMPro;
using UI.Positioning;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using UI.Tooltip;
using UnityEngine.UI;

namespace UI.Hero
{
    
    public class CardUI : MonoBehaviour
    {
        #region SERIALIZED VARIABLES

        [SerializeField] protected Image             _bodyImage;

        [SerializeField] protected Image             _illustrationImage;

        [SerializeField] protected TMP_Text          _typeText;

        [SerializeField] protected TMP_Text          _nameText;

        [SerializeField] protected TMP_Text          _descriptionText;

        [SerializeField] protected TMP_Text          _apCostText;

        [SerializeField] protected GameObject        _apCostBubble;

        [SerializeField] protected GameObject        _hpCostBubble;

        [SerializeField] protected GameObject        _exhaustObject;

        [SerializeField] protected TMP_Text          _upgradeMarkText;

        [SerializeField] protected GameObject        _lockOverlay;

        [SerializeField] protected GameObject        _counterOverlay;

        [SerializeField] protected TMP_Text          _limitText;

        // Roster cards override this placement per row through SetKeywordPopUpPlacement.
        [SerializeField]
        private UIAdaptivePositioning _keywordPopUpPositioning;

        #endregion

        #region GENERAL VARIABLES
        /// <summary>
        /// The last definition applied; texts are rebuilt from it on language changes.
        /// </summary>
        protected CardDefinition _definition;
        public CardDefinition Definition => _definition;

        protected CardId              _cardId;
        public CardId              CardId => _cardId;

        protected CardTagEnum         _cardTag;
        public CardTagEnum         CardTag => _cardTag;

        protected int                 _pointCost;
        public int                 PointCost => _pointCost;

        protected bool                _hpAsCost      = false;

        /// <summary>
        /// Copied from the definition; deck counts at or above it lock the card.
        /// </summary>
        protected int                 _maxPerDeck;

        /// <summary>
        /// True after SetupByDefinition, false after SetupForDisplay.
        /// </summary>
        protected bool                _explainsKeywords;
        protected bool                _isVisualEnabled = true;
        public bool                 ExplainsKeywords => _explainsKeywords;

        // CardCounterChaned events are Static, in case of Scene change previous object will cause error

        protected bool                _registerdToEvents;

        // Locale the texts were last written in; a language change while disabled is caught on enable.
        private Locale                _textLocale;

        #endregion

        #region CALLBACKS
        #region UNITY

        private void OnEnable()
        {
            // On the enable that Instantiate triggers, _definition is still null, so nothing is
            // written until ApplyDefinition runs.
            GameEventDispatcher.OnLanguageChanged += OnLanguageChanged;

            if (_definition != null && _textLocale != LocalizationSettings.SelectedLocale)
            {
                WriteTexts();
            }
        }

        private void OnLanguageChanged(LanguageChangedEvent _unusedEvent)
        {
            if (_definition != null)
            {
                WriteTexts();
            }
        }

        private void WriteTexts()
        {
            SetTypeText(_definition.CardType);
            SetName(_definition.Title);
            SetDescription(_definition);

            // Captured last so a throw on the resolve path keeps the dirty bit set and retries next enable.
            _textLocale = LocalizationSettings.SelectedLocale;
        }

        private void OnDisable()
        {
            // Disabling also drops the deck count subscription; enabling again does not restore
            // it, and only another SetupByDefinition call does.
            GameEventDispatcher.OnLanguageChanged -= OnLanguageChanged;

            if (_registerdToEvents)
            {
                CardEvents.OnCardDeckCounterChange -= HandleCardDeckCountChange;
                _registerdToEvents = false;
            }
        }

        private void OnDestroy()
        {
            // Repeats the OnDisable removals; removing a handler that is not subscribed does
            // nothing, so running both changes nothing.
            GameEventDispatcher.OnLanguageChanged -= OnLanguageChanged;

            if (_registerdToEvents)
            {
                CardEvents.OnCardDeckCounterChange -= HandleCardDeckCountChange;
                _registerdToEvents = false;
            }
        }
        #endregion

        #region CARD DISPLAY
        private void HandleCardDeckCountChange(CardId cardId, int cardAmount)
        {
            // this == null uses Unity's destroyed-object check, so a destroyed card still reached
            // through the static event returns early; updates for other card ids are ignored as
            // well.
            if (this == null || cardId != _cardId)
            {
                return;
            }

            if (_counterOverlay == null || _lockOverlay == null || _limitText == null)
            {
                return;
            }

            _counterOverlay.SetActive(cardAmount > 0);
            // Example: with _maxPerDeck at 2, an amount of 2 shows the counter, locks the card and
            // writes 2/2, while an amount of 0 hides the counter and unlocks the card.
            LockCard(cardAmount >= _maxPerDeck);
            SetCardCount(cardAmount, _maxPerDeck);
        }

        // Sets where this card's keyword pop-up is placed.
        public void SetKeywordPopUpPlacement(Func<UIAdaptivePlacement> placementSource)
        {
            // When the positioning component is missing, the method only logs a warning and leaves
            // the placement unchanged.
            if (_keywordPopUpPositioning == null)
            {
                Debug.LogWarning($"CardUI '{name}' has no keyword pop-up positioning - run Tools/Claude/Card Tags/Apply Content.", this);
                return;
            }
            _keywordPopUpPositioning.SetPlacementSource(placementSource);
        }

        // Fades the card's Graphics (all child images + texts) toward a tint,
        // or back to neutral white. Used by HandleKeywordPopUpOwnerChanged when another roster card
        // is the popup owner.
        private Graphic[] _dimmableGraphics;
        /// <summary>
        /// The last requested dim state; a card starts undimmed.
        /// </summary>
        private bool _dimmed;

        public void SetDimmed(bool dimmed, Color tint, float fadeSeconds)
        {
            // Repeated calls with the same state return here, so a fade already running is not
            // restarted.
            if (_dimmed == dimmed)
            {
                return;
            }

            _dimmed = dimmed;
            // Graphics added to the card after the first dim call are not in the cache.
            if (_dimmableGraphics == null)
            {
                // Cached on first use, inactive children included.
                _dimmableGraphics = GetComponentsInChildren<Graphic>(true);
            }

            Color target = dimmed ? tint : Color.white;
            foreach (Graphic graphic in _dimmableGraphics)
            {
                if (graphic != null)
                {
                    // CrossFadeColor with ignoreTimeScale true and useAlpha false fades in
                    // unscaled time and leaves alpha untouched; the null check skips graphics
                    // destroyed since caching.
                    graphic.CrossFadeColor(target, Mathf.Max(0f, fadeSeconds), true, false);
                }
            }
        }

        /// <summary>
        /// The card registers only once, so calling this again on a reused card does not add a
        /// second handler; it then shows the deck's current count, or 0 when CardEvents has none
        /// for this id.
        /// </summary>
        public virtual void SetupByDefinition(CardDefinition definition)
        {
            ApplyDefinition(definition);
            _explainsKeywords = true;
            if (!_registerdToEvents)
            {
                CardEvents.OnCardDeckCounterChange += HandleCardDeckCountChange;
                _registerdToEvents = true;
            }

            if (CardEvents.TryGetCardDeckCount(_cardId, out var cardAmount))
            {
                HandleCardDeckCountChange(_cardId, cardAmount);
            }
            else
            {
                HandleCardDeckCountChange(_cardId, 0);
            }
        }

        public void SetupForDisplay(CardDefinition definition)
        {
            // Unsubscribing keeps a card that was set up for the roster from reacting to deck
            // changes after it is reused for display.
            if (_registerdToEvents)
            {
                CardEvents.OnCardDeckCounterChange -= HandleCardDeckCountChange;
                _registerdToEvents = false;
            }

            ApplyDefinition(definition);
            _explainsKeywords = false;

            // Display-only cards hide the deck counter and the lock overlay.
            if (_counterOverlay != null)
            {
                _counterOverlay.SetActive(false);
            }

            if (_lockOverlay != null)
            {
                _lockOverlay.SetActive(false);
            }
        }

        private void ApplyDefinition(CardDefinition definition)
        {
            // _definition is set before WriteTexts, which reads it.
            _definition = definition;
            _cardId     = definition.CardId;
            _cardTag    = definition.CardTag;
            _maxPerDeck = definition.MaxPerDeck;

            SetIllustrationTexture(definition.Illustration);
            SetBodyIllustrationTexture(definition.CardBodyIllustration);
            // Type / name / description are rewritten through WriteTexts, also on a language change.
            WriteTexts();
            // The cost is written after the texts and before the bubble choice, so the number is
            // set for both the AP case and the HP case.
            SetPointCost(definition.ActionPointCost);

            if (definition.UseHpAsCost)
            {
                SetCostAsHp();
            }
            else
            {
                SetCostAsActionPoints();
            }

            if (_exhaustObject != null)
            {
                // The exhaust marker is optional and follows definition.Exhaust.
                _exhaustObject.SetActive(definition.Exhaust);
            }

            Cards.Upgrades.CardUpgradeMark.Show(_upgradeMarkText, definition);
        }

        public void SetCostAsActionPoints()
        {
            _apCostBubble.gameObject.SetActive(true);
            _hpCostBubble.gameObject.SetActive(false);

            _hpAsCost = false;
        }


        public void SetCostAsHp()
        {
            _hpCostBubble.gameObject.SetActive(true);
            _apCostBubble.gameObject.SetActive(false);

            _hpAsCost = true;
        }

        public void SetIllustrationTexture(Texture2D illustrationTexture)
        {
            // Creates a new sprite covering the full texture on every call; a null texture throws
            // when its width is read.
            _illustrationImage.sprite = Sprite.Create(illustrationTexture,
                new Rect(0, 0, illustrationTexture.width, illustrationTexture.height), new Vector2(0.5f,0.5f));
        }

        public void SetBodyIllustrationTexture(Texture2D illustrationTexture)
        {
            _bodyImage.sprite = Sprite.Create(illustrationTexture,
                new Rect(0, 0, illustrationTexture.width, illustrationTexture.height), new Vector2(0.5f, 0.5f));
        }
        public void SetPointCost(int pointCost)
        {
            _pointCost = pointCost;
            // Zero or negative costs leave the cost text empty.
            if (_pointCost > 0)
            {
                _apCostText.SetText(pointCost.ToString());
            }
            else
            {
                _apCostText.SetText(string.Empty);
            }
        }

        public void LockCard(bool isLocked)
        {
            // Needs _lockOverlay assigned; HandleCardDeckCountChange checks that before calling.
            _lockOverlay.SetActive(isLocked);
        }

        public void SetTypeText(CardTypeEnum cardType)
        {
            _typeText.SetText(GlobalLabels.GetTranslatedLabel(cardType));
        }

        public void SetName(string name)
        {
            _nameText.SetText(GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(name));
        }

        public void SetDescription(CardDefinition definition)
        {
            _descriptionText.SetText(CardDescriptionComposer.ComposeWithBaseValue(definition));
        }

        public void SetCardCount(int currentCount, int maxPerDeck)
        {
            // Writes the current and maximum counts, for example 1/3.
            _limitText.text = currentCount + "/" + maxPerDeck;
        }
        #endregion
        #endregion
    }
}
