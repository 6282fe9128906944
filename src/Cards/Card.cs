/*
 * Drives a card's face and its casting cost. SetupByDefinition copies a definition into the card,
 * writes localized texts, picks action points or hit points as the cost resource and prints the
 * cost after any combat discount. While enabled, the card follows action point, language and
 * discount events, and a card whose text holds a live value also follows encounter, exploration
 * and card-log events to recompose its description. Every cost colour update also checks phase
 * playability and switches the unusable highlight only when that state flips. The consume-on-play
 * flag decides whether the cost is paid at play or when the interaction completes.
 */
using Cards.Upgrades;
using Combat;
using Enums;
using Events;
using Interaction.Actions;
using Managers;
using Stats;
using TMPro;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.Localization.Settings;
using Visual;

namespace Cards
{
    public abstract class Card : MonoBehaviour
    {
        [SerializeField] protected ActionPickupCard _actionPickupCard;
        [SerializeField] protected GenericHighlight _genericHighlight;
        [SerializeField] protected GenericHighlightColor _genericHighlightColor;
        [SerializeField] protected HighlightPlus.HighlightEffect _playableHighlight;
        [SerializeField] protected GameObject _IllustrationObject;
        [SerializeField] protected Material _illustrationMaterial;
        [SerializeField] protected Renderer _illustrationRender;
        [SerializeField] protected TMP_Text _typeText;
        [SerializeField] protected TMP_Text _nameText;
        [SerializeField] protected TMP_Text _descriptionText;
        [SerializeField] protected TMP_Text _apCostText;
        [SerializeField] protected GameObject _apCostBubble;
        [SerializeField] protected GameObject _hpCostBubble;
        [SerializeField] protected GameObject _exhaustObject;
        [SerializeField] protected TMP_Text _upgradeMarkText;
        protected CardDefinition _definition;

        protected CardId _cardId;
        protected CardTagEnum _cardTag;

        protected bool _isVisualEnabled = true;
        /// <summary>
        /// Starts true, like _isVisualEnabled, so the first check changes visuals only if the card
        /// turns out unplayable.
        /// </summary>
        private bool _lastUsableState = true;

        /// <summary>
        /// Captured from the cost text on the first colour update and restored whenever the card is
        /// neither short of resources nor discounted.
        /// </summary>
        protected Color _originalApCostColor;

        protected int _pointCost;

        /// <summary>
        /// True pays the cost as damage to the player's hit points, false spends action points.
        /// </summary>
        protected bool _hpAsCost;

        protected bool _consumeOnPlay;

        /// <summary>
        /// Keeps the extra refresh subscriptions from being added twice and lets removal run only
        /// after they were added.
        /// </summary>
        private bool _registeredToDescriptionRefresh;
        /// <summary>
        /// Locale the texts were last written in, compared with the selected locale in OnEnable.
        /// </summary>
        private Locale _textLocale;

        public abstract bool CanBePlayed();
        public CardDefinition Definition => _definition;
        public CardId CardId => _cardId;
        public CardTagEnum CardTag => _cardTag;
        public int PointCost => _pointCost;

        // The cost in action points once engagement discounts are applied.
        public int EffectivePointCost => Mathf.Max(0, _pointCost - GetCostDiscount());

        /// <summary>
        /// Defaults to false; subclasses may override it, as the combat spell card does.
        /// </summary>
        public virtual bool ReceivesEngagementDiscounts => false;

        public bool ConsumeOnPlay => _consumeOnPlay;

        public virtual void SetupByDefinition(CardDefinition definition)
        {
            _definition = definition;
            _cardId = definition.CardId;
            _cardTag = definition.CardTag;
            _consumeOnPlay = definition.ConsumeOnPlay;
            SetIllustration(definition.Illustration);
            WriteTexts();
            // SetPointCost already refreshes the display, but under the previous cost mode; the
            // second RefreshCostDisplay below reruns it once _hpAsCost is set, since the resource
            // check depends on it.
            SetPointCost(definition.ActionPointCost);
            if (definition.UseHpAsCost)
            {
                SetCostAsHp();
            }
            else
            {
                SetCostAsActionPoints();
            }
            RefreshCostDisplay();
            if (_exhaustObject != null)
            {
                _exhaustObject.SetActive(definition.Exhaust);
            }
            CardUpgradeMark.Show(_upgradeMarkText, definition);
            // OnEnable may have run before a definition existed, when registration returns early,
            // so it is retried here.
            RegisterToDescriptionRefresh();
        }

        public void HighlightAsPlayable(bool enable)
        {
            // Cards without a playable highlight component ignore the call.
            if (_playableHighlight == null) return;
            _playableHighlight.highlighted = enable;
        }

        void OnEnable()
        {
            // Every subscription here is removed in OnDisable, so a disabled card receives none of
            // these updates.
            GameEventDispatcher.OnActionPointsChange += OnPlayerActionPointChange;
            GameEventDispatcher.OnLanguageChanged += OnLanguageChanged;
            GameEventDispatcher.OnEngagementCostDiscountChanged += OnEngagementCostDiscountChanged;
            RegisterToDescriptionRefresh();
            // A card that was already carrying a description refreshes whenever its
            // locale changes, so one that was dealt off-screen regains its text.
            Locale selectedLocale = LocalizationSettings.SelectedLocale;
            // Texts are rewritten only if the locale changed while the card was disabled.
            // Otherwise only the description is recomposed, as it may have missed refresh events.
            if (_definition != null && _textLocale != selectedLocale) WriteTexts();
            else RefreshDescription();
            // The cost is recomputed too, since discounts or action points may have moved while
            // the card was not listening.
            if (_definition != null) RefreshCostDisplay();
        }

        void OnDisable()
        {
            GameEventDispatcher.OnActionPointsChange -= OnPlayerActionPointChange;
            GameEventDispatcher.OnLanguageChanged -= OnLanguageChanged;
            GameEventDispatcher.OnEngagementCostDiscountChanged -= OnEngagementCostDiscountChanged;
            UnregisterFromDescriptionRefresh();
        }

        private void OnEngagementCostDiscountChanged(EngagementCostDiscountChangedEvent _)
        {
            // Unity's overloaded null check catches a destroyed card still reached through the
            // static event.
            if (this == null || _definition == null) return;

            RefreshCostDisplay();
        }

        private void OnLanguageChanged(LanguageChangedEvent _)
        {
            if (_definition != null) WriteTexts();
        }

        private void WriteTexts()
        {
            SetTypeText(_definition.CardType);
            SetName(_definition.Title);
            SetDescription(_definition);
            // Recording the locale lets OnEnable skip a full rewrite when the language is
            // unchanged.
            _textLocale = LocalizationSettings.SelectedLocale;
        }

        /// <summary>
        /// Covers destruction without a prior disable; the flag makes a second unregister do
        /// nothing.
        /// </summary>
        void OnDestroy() => UnregisterFromDescriptionRefresh();

        private void RegisterToDescriptionRefresh()
        {
            // Inactive cards return here; OnEnable calls this again once they become active.
            if (_registeredToDescriptionRefresh || !isActiveAndEnabled) return;
            // Only a card with a live copy of the world in its text ever needs this.
            if (_definition == null || !_definition.TryGetDescriptionVariable(false, out _)) return;

            GameEventDispatcher.OnEncounterEnd += OnDescriptionRefreshEncounterEnd;
            GameEventDispatcher.OnDungeonExplorationEnd += OnDescriptionRefreshExplorationEnd;
            GameEventDispatcher.OnEngagementCardLogChanged += OnDescriptionRefreshEngagementCardLogChanged;
            _registeredToDescriptionRefresh = true;
        }

        private void UnregisterFromDescriptionRefresh()
        {
            if (!_registeredToDescriptionRefresh) return;

            GameEventDispatcher.OnEncounterEnd -= OnDescriptionRefreshEncounterEnd;
            GameEventDispatcher.OnDungeonExplorationEnd -= OnDescriptionRefreshExplorationEnd;
            GameEventDispatcher.OnEngagementCardLogChanged -= OnDescriptionRefreshEngagementCardLogChanged;
            _registeredToDescriptionRefresh = false;
        }

        private void OnDescriptionRefreshEncounterEnd(EncounterEndEvent eventData) => RefreshDescription();
        private void OnDescriptionRefreshExplorationEnd(DungeonExplorationEndEvent eventData) => RefreshDescription();
        private void OnDescriptionRefreshEngagementCardLogChanged(EngagementCardLogChangedEvent eventData) => RefreshDescription();

        private void RefreshDescription()
        {
            // Same destroyed-object guard as the discount handler, since these refresh events are
            // static.
            if (this == null || _definition == null) return;

            SetDescription(_definition);
        }

        void Start() { UpdateApCostColor(); }

        /// <summary>
        /// Runs every physics step, so cost colour and usable state follow resources and phase even
        /// when no event fires.
        /// </summary>
        void FixedUpdate() { UpdateApCostColor(); }

        protected void OnPlayerActionPointChange(ActionPointChangeEvent eventData)
        {
            UpdateApCostColor();
        }

        public bool PlayerHasResourceToCast()
        {
            // Equal counts as affordable: 2 points against a cost of 2 passes.
            return EffectivePointCost <= GetPlayerResourceForCasting();
        }

        private int GetCostDiscount()
        {
            // With no combat controller no discount applies, so the effective cost equals the base
            // cost.
            if (GlobalManager.CombatController == null) return 0;

            return GlobalManager.CombatController.GetCostDiscount(this);
        }

        public void ConsumeCardOnPlay()
        {
            // The flag makes this and ConsumeCardOnInteractionComplete exclusive: a card pays in
            // one of them, never both.
            if (_consumeOnPlay) ConsumeCard(_pointCost);
        }

        // Hand casts pay their at-cast cost exactly once, in the action that
        // triggered them — some costs are uncancellable only from that moment.
        public void ConsumeCardOnPlay(int castCost)
        {
            if (_consumeOnPlay) ConsumeCard(castCost);
        }

        public void ConsumeCardOnInteractionComplete()
        {
            if (!_consumeOnPlay) ConsumeCard();
        }

        /// <summary>
        /// Uses the base cost; a caller needing another amount passes it to the overload.
        /// </summary>
        protected void ConsumeCard() => ConsumeCard(_pointCost);

        protected void ConsumeCard(int castCost)
        {
            // The cost is paid before the played-card event is raised, so listeners see resources
            // already spent.
            SpendCastCost(castCost);
            GameEventDispatcher.InvokeOnPlayedCard(new PlayedCardEvent(gameObject));
        }

        public bool SpendCastCost()
        {
            return SpendCastCost(_pointCost);
        }

        public bool SpendCastCost(int castCost)
        {
            if (_hpAsCost)
            {
                // A hit point cost is dealt as SOUL damage from the CARDS source to the player,
                // with no source object.
                CombatLogic.InflictsDamage(new Damage(DamageTypeEnum.SOUL, castCost, DamageEventSourceEnum.CARDS, null), GlobalManager.GameContext.PlayerInstance);
            }
            else
            {
                GlobalManager.GameContext.PlayerInstance.SpendActionPoints(castCost);
            }

            return true;
        }

        protected int GetPlayerResourceForCasting()
        {
            // Keep the player at least at 1 hp
            if (_hpAsCost)
            {
                // With 5 HP the limit is 4: a cost of 4 passes and leaves 1 HP, a cost of 5 fails.
                return GlobalManager.GameContext.PlayerInstance.UnitHP - 1;
            }

            return GlobalManager.GameContext.PlayerInstance.GetActionPoints();
        }

        public void SetCostAsActionPoints()
        {
            // Both bubbles are toggled together so only the active resource's marker shows.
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

        protected void UpdateApCostColor()
        {
            // Color's default is fully clear, so the original is captured only while this field is
            // still unset.
            if (_originalApCostColor == default)
            {
                _originalApCostColor = _apCostText.color;
            }

            // Precedence: lacking resources beats a discount, which beats the original colour.
            if (!PlayerHasResourceToCast())
            {
                _apCostText.color = ColorsBoard.NotEnoughApTextCostColor;
            }
            else if (IsDiscounted())
            {
                _apCostText.color = ColorsBoard.DiscountedApTextCostColor;
            }
            else
            {
                _apCostText.color = _originalApCostColor;
            }

            // Check if usable from phase
            bool isPlayable = _actionPickupCard.IsPlayableLogic(GlobalManager.GameContext, GlobalManager.GameContext.VisualCompliantGamePhaseEnum);

            if (isPlayable == _lastUsableState)
            {
                return; // No change, skip visual update
            }

            _lastUsableState = isPlayable;

            if (isPlayable)
            {
                VisualEnableUsage();
            }
            else
            {
                VisualDisableUsage();
            }
        }

        protected void VisualEnableUsage()
        {
            UpdateHighlightComponents();
            _isVisualEnabled = true;
            // The highlight colour marks an unusable card, so it is turned off here and on in
            // VisualDisableUsage.
            _genericHighlightColor.Deactivate();
        }

        protected void VisualDisableUsage()
        {
            UpdateHighlightComponents();
            _isVisualEnabled = false;
            _genericHighlightColor.Activate();
        }

        private void UpdateHighlightComponents()
        {
            // Falls back to a component on the same GameObject when the serialized reference is
            // empty; without one the field stays null.
            if (_genericHighlightColor == null)
            {
                TryGetComponent<GenericHighlightColor>(out _genericHighlightColor);
            }
        }

        public void SetIllustration(Texture2D illustrationTexture)
        {
            // Using MaterialPropertyBlocks to avoid material duplication hell
            // Was already bloating project heavily
            // MaterialPropertyBlocks just overwrites the shader property so it's all good
            // https://docs.unity3d.com/2023.2/Documentation/ScriptReference/MaterialPropertyBlock.html
            MaterialPropertyBlock propertyBlock = new MaterialPropertyBlock();
            // Reading the renderer's current block first keeps any other overrides it already
            // holds.
            _illustrationRender.GetPropertyBlock(propertyBlock);
            propertyBlock.SetTexture("_BaseMap", illustrationTexture);
            _illustrationRender.SetPropertyBlock(propertyBlock);
        }

        public void SetPointCost(int pointCost)
        {
            _pointCost = pointCost;
            // Refreshing at once keeps the printed number and its colour in step with every cost
            // change.
            RefreshCostDisplay();
        }

        private bool IsDiscounted()
        {
            // Cost 3 with discount 1 gives 2, below 3, so discounted; discount 5 clamps to 0,
            // still discounted.
            return EffectivePointCost < _pointCost;
        }

        // Prints the cost with any engagement discount applied so the card
        // shows what playing it will actually cost.
        private void RefreshCostDisplay()
        {
            int effectiveCost = EffectivePointCost;

            // A zero cost prints blank unless a discount brought it there: cost 2 with discount 2
            // prints 0, cost 0 prints nothing.
            if (effectiveCost > 0 || IsDiscounted())
            {
                _apCostText.SetText(effectiveCost.ToString());
            }
            else
            {
                _apCostText.SetText(string.Empty);
            }

            UpdateApCostColor();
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
            // Uses the live-value composition, the same text the refresh events recompose.
            _descriptionText.SetText(CardDescriptionComposer.Compose(definition));
        }

        public GameObject IllustrationObject => _IllustrationObject;
    }
}
