/*
 * Holds the serialized data of one card: identity, tag flags, art, text keys, cost, deck limits,
 * auto-completion hints, hero and progression data, and per-level upgrades. Subclasses fix the
 * card type and may supply a live description variable. Card reads these values at setup, and
 * CardDescriptionComposer turns them into card text. ResolvedLevel, set only from within the
 * assembly, decides how many upgrade lines the description gains. OnValidate only logs editor
 * warnings and changes no data.
 */
using Cards.Shelves;
using Cards.Upgrades;
using Enums;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Cards
{

    public abstract class CardDefinition : MonoBehaviour
    {
        [SerializeField] protected CardId _cardId;
        [SerializeField] protected CardTagEnum _cardTag;
        [SerializeField] protected GameObject _cardPrefab;
        [SerializeField] protected Texture2D _illustration;
        [SerializeField] protected Texture2D _cardBodyIllustration;
        [SerializeField] protected string _title;
        [SerializeField] protected string _description;

        // Shown, bolded, under the description when the card shows a live value.
        [SerializeField] protected string _liveDescriptionSuffix;
        [CardParameter("ap_cost", "ui_card_parameter_ap_cost")]
        [SerializeField] protected int _actionPointCost = 0;
        /// <summary>
        /// When true, Card pays the cost as hit point damage instead of action points.
        /// </summary>
        [SerializeField] protected bool _useHpAsCost = false;
        [FormerlySerializedAs("_maxPerDungeonLevel")]
        [SerializeField] protected bool _exhaust = false;
        [SerializeField] protected int _maxPerHand;
        [CardParameter("max_per_deck", "ui_card_parameter_max_per_deck", 1)]
        [SerializeField] protected int _maxPerDeck = 2;
        [SerializeField] protected int _autoCompletionPriority = 0;
        [SerializeField] protected int _autoCompletionSuggestedAmount = 1;

        /// <summary>
        /// Decides when Card pays: at play when true, at interaction completion when false.
        /// </summary>
        [SerializeField] protected bool _consumeOnPlay = true;
        [Header("Progression")]
        [SerializeField] protected HeroId _heroId;
        [SerializeField] protected bool _availableImmediately;
        [SerializeField] protected LibraryCost _targetedResearchCostOverride = new LibraryCost();

        [Tooltip("Element 0 is level 1 (II on screen). Each level holds only what changes from the one below it.")]
        [SerializeField] protected List<CardUpgradeLevel> _upgradeLevels = new();

        [Min(1)]
        [SerializeField] protected int _tier = 1;
        public abstract CardTypeEnum CardType { get; }
        public CardId CardId => _cardId;
        public CardTagEnum CardTag => _cardTag;
        public GameObject CardPrefab => _cardPrefab;
        public Texture2D Illustration => _illustration;
        public Texture2D CardBodyIllustration => _cardBodyIllustration;
        public string Title => _title;
        public string Description => _description;
        public string LiveDescriptionSuffix => _liveDescriptionSuffix;
        public int ActionPointCost => _actionPointCost;
        public bool UseHpAsCost => _useHpAsCost;
        public bool Exhaust => _exhaust;
        public int MaxPerHand => _maxPerHand;
        public int MaxPerDeck => _maxPerDeck;
        public int AutoCompletionPriority => _autoCompletionPriority;
        public int AutoCompletionSuggestedAmount => _autoCompletionSuggestedAmount;
        public bool ConsumeOnPlay => _consumeOnPlay;
        public HeroId HeroId => _heroId;
        public bool AvailableImmediately => _availableImmediately;
        /// <summary>
        /// A null list counts as zero levels, which also makes the composer skip parameter
        /// variables.
        /// </summary>
        public int MaxUpgradeLevel => _upgradeLevels?.Count ?? 0;
        public LibraryCost TargetedResearchCostOverride => _targetedResearchCostOverride;
        public IReadOnlyList<CardUpgradeLevel> UpgradeLevels => _upgradeLevels;
        /// <summary>
        /// Read by the composer: levels 1 through this value each add their description line.
        /// </summary>
        public int ResolvedLevel { get; internal set; }

        public CardUpgradeLevel GetUpgradeLevel(int level)
        {
            // Levels are 1-based: level 1 maps to element 0, while level 0, negatives or levels
            // past the list return null.
            int index = level - 1;
            if (_upgradeLevels == null || index < 0 || index >= _upgradeLevels.Count) return null;

            return _upgradeLevels[index];
        }

        public int Tier => _tier;

        protected virtual void OnValidate()
        {
            if (_exhaust && _cardId == default(CardId))
                Debug.LogWarning($"{name}: Exhaust has no effect on a card without an id.", this);

            // Cards without an id, and the example id, skip the hero check.
            if (_cardId == default(CardId) || _cardId == CardId.EXAMPLE) return;

            // The roster is derived from this field, so a card left without a
            // valid hero is on no hero's page.
            if (!Enum.IsDefined(typeof(HeroId), _heroId))
                Debug.LogWarning($"{name}: card {_cardId} names no hero, so it is on no roster.", this);
        }

        /// <summary>
        /// The base reports no variable; a false result keeps Card from subscribing to description
        /// refresh events.
        /// </summary>
        public virtual bool TryGetDescriptionVariable(bool useLiveValue, out CardDescriptionVariable descriptionVariable)
        {
            descriptionVariable = default;
            return false;
        }
    }
}
