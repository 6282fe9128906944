using Enums;
using System;
using System.Collections.Generic;
using UnityEngine;
using Stats;
using Buffs;
using Traits;
using Inventory;
using Cards;
using Cards.Progression;
using Managers;
using DecksOfCards;
using Game.Save;
using GameEntities;
using Combat;
using Events;

namespace Player
{
    /// <summary>
    /// Component on the player prefab that holds player stats and resources
    /// </summary>
    public class PlayerInstance : ResourceData, ICombatUnit
    {
        /// <summary>
        /// Serialized references wired on the prefab; the gear controller alone has a lazy
        /// fallback, so the other three must be assigned or their first use throws.
        /// </summary>
        [SerializeField]
        protected UnitStats _unitStats;
        [SerializeField]
        protected TraitManager _traitManager;
        [SerializeField]
        protected PlayerInventoryController _inventoryController;
        [SerializeField]
        protected PlayerGearInventoryController _gearInventoryController;


        /// <summary>
        /// List of card ids the current hero can play this run.
        /// Set from CardCollection at battle load. Read by SceneResolver
        /// to build the hand.
        /// </summary>
        private List<CardId> _availableCardIds = new List<CardId>();

        /// <summary>
        /// Per-card upgrade levels carried for THIS run: CardId -> upgrade level.
        /// </summary>
        private readonly Dictionary<CardId, int> _cardLevels = new Dictionary<CardId, int>();

        /// <summary>
        /// Default value until SetHeroId or ApplySnapshot runs; ApplyAvailableCards reads it to
        /// fall back to the collection, so the hero id must be restored before the card list.
        /// </summary>
        private HeroId _heroId;

        /// <summary>
        /// Starts at 1 and only changes through SetLevel or ApplySnapshot; AddXp never raises it.
        /// </summary>
        private int _level = 1;

        private DecksOfCards.CardIdSet _cardSet;
        private int _cardHandSize;
        private int _startingCardCount;

        public PlayerInventoryController InventoryController => _inventoryController;
        /// <summary>
        /// Looks up an inactive child too (the true argument) when the field is unassigned, and
        /// caches the hit; it can still return null, and callers check for that.
        /// </summary>
        public PlayerGearInventoryController GearInventoryController
        {
            get
            {
                if (_gearInventoryController == null)
                {
                    _gearInventoryController =
                        GetComponentInChildren<PlayerGearInventoryController>(true);
                }
                return _gearInventoryController;
            }
        }
        public UnitStats UnitStats => _unitStats;
        public HeroId HeroId => _heroId;
        public int Level => _level;
        public DecksOfCards.CardIdSet CardSet => _cardSet;
        public int CardHandSize => _cardHandSize;
        public int StartingCardCount => _startingCardCount;


        public static event Action<PlayerResourceChangeEvent> OnResourceChange;

        public GameObject GameObject => this.gameObject;

        public bool IsPlayer()=> true;


        public int UnitHP
        {
            get { return (int)_unitStats.GetValue(StatID.HP_CURRENT); }
        }
        public int UnitAttack
        {
            get { return this.GetResource(ResourceTypeEnum.WEAPONS); }
        }
        public int UnitArmor
        {
            get { return (int)_unitStats.GetValue(StatID.ARMOR_CURRENT); }
        }
        /// <summary>
        /// Current AP cap: the CURRENT_ACTION_POINT stat plus whatever buffs add on top of the base
        /// AP max, never above the buffed AP max. Example: base max 5, buffed max 7, current 4
        /// gives min(4 + 2, 7) = 6.
        /// </summary>
        public int CurrentActionPointMax
        {
            get
            {
                float hardMax = _unitStats.GetValue(StatID.ACTION_POINT_MAX);
                float currentBonus = _unitStats.GetValue(StatID.ACTION_POINT_MAX) - _unitStats.GetBaseValue(StatID.ACTION_POINT_MAX);
                // The cast truncates toward zero, so fractional stat values round down.
                return (int)Mathf.Min(_unitStats.GetValue(StatID.CURRENT_ACTION_POINT) + currentBonus, hardMax);
            }
        }

        public void SetHeroId(HeroId heroId)
        {
            _heroId = heroId;
        }

        /// <summary>
        /// Read access for SceneResolver when building the hand.
        /// </summary>
        public IReadOnlyList<CardId> AvailableCardIds => _availableCardIds;

        /// <summary>
        /// Write access for BattleLoader before combat starts.
        /// Accepts any IEnumerable so callers don't need List.
        /// </summary>
        public void SetAvailableCardIds(IEnumerable<CardId> cardIds)
        {
            // Always copies, so the caller's collection can change later without touching the
            // run's list; null gives an empty list rather than a null field.
            _availableCardIds = cardIds == null
                ? new List<CardId>()
                : new List<CardId>(cardIds);
        }

        /// <summary>
        /// Read access for the visuals: the current run's card levels, so cards can
        /// wear their upgrade pips.
        /// </summary>
        public IReadOnlyDictionary<CardId, int> CardLevels => _cardLevels;

        /// <summary>
        /// The current run's upgrade level of one card, 0 (base) up to the tuned maximum.
        /// </summary>
        public int GetCardLevel(CardId cardId) =>
            _cardLevels.TryGetValue(cardId, out int level) ? level : 0;

        /// <summary>
        /// The current run's definition of a card, upgraded - the base definition if the
        /// card is at level 0 or has no upgrades tuned.
        /// </summary>
        public CardDefinition ResolveCard(CardId cardId) =>
            GlobalManager.CardDatabase.GetResolved(cardId, GetCardLevel(cardId));

        /// <summary>
        /// Copy the collection's record of this hero's available cards into the run's
        /// levels, so the run sees exactly what the collection showed. Called when a battle
        /// is built directly, without a hand trail having set the run's cards first.
        /// </summary>
        public void RecordCardLevelsFromAccount()
        {
            // Cleared first so cards absent from the list, or back at level 0, carry no stale
            // level; level 0 is stored by absence, matching GetCardLevel's default.
            _cardLevels.Clear();
            foreach (CardId cardId in _availableCardIds)
            {
                int level = CardCollection.GetLevel(cardId);
                if (level > 0) { _cardLevels[cardId] = level; }
            }
        }

        public void SetCardIdSet(DecksOfCards.CardIdSet cardIdSet)
        {
            _cardSet = cardIdSet;
        }
        public void SetCardHandSize(int cardHandSize)
        {
            _cardHandSize = cardHandSize;
        }
        public void SetStartingCardCount(int startingCardCount)
        {
            _startingCardCount = startingCardCount;
        }

        /// <summary>
        /// Clamped to ARMOR_MAX only at the top; a negative value passes through unchanged.
        /// </summary>
        public void SetUnitArmor(int newArmorValue)
        {
            newArmorValue = Mathf.Min(newArmorValue, (int)_unitStats.GetValue(StatID.ARMOR_MAX));
            _unitStats.SetStat(StatID.ARMOR_CURRENT, newArmorValue);
        }

        /// <summary>
        /// Clamped to HP_MAX at the top only; any value at or below zero raises the defeat event on
        /// every call, including repeated calls after defeat.
        /// </summary>
        public void SetUnitHP(int newHpValue)
        {
            newHpValue = Mathf.Min(newHpValue, (int)_unitStats.GetValue(StatID.HP_MAX));
            _unitStats.SetStat(StatID.HP_CURRENT, newHpValue);
            if (newHpValue <= 0)
                GameEventDispatcher.InvokeOnPlayerDefeat(new PlayerDefeatEvent());
        }

        /// <summary>
        /// The new cap is limited by the unbuffed AP max, then held AP is cut down to the resulting
        /// cap. The change event is sent even when nothing changed.
        /// </summary>
        public void SetCurrentActionPointMax(int newActionPointMax)
        {
            newActionPointMax = Mathf.Min(newActionPointMax, (int)_unitStats.GetBaseValue(StatID.ACTION_POINT_MAX));
            _unitStats.SetStat(StatID.CURRENT_ACTION_POINT, newActionPointMax);

            int allowedActionPoints = CurrentActionPointMax;
            if (this.GetActionPoints() > allowedActionPoints)
                this.SetResources(ResourceTypeEnum.ACTION_POINTS, allowedActionPoints);

            GameEventDispatcher.InvokeOnActionPointsChange(new ActionPointChangeEvent(this.GetActionPoints()));
        }

        /// <summary>
        /// Silent when either stat is missing or AP already fits, so it is safe to call before
        /// stats are set up; the event is sent only when AP is actually cut.
        /// </summary>
        public void ClampActionPointsToMax()
        {
            if (!_unitStats.HasStat(StatID.CURRENT_ACTION_POINT) || !_unitStats.HasStat(StatID.ACTION_POINT_MAX))
                return;

            int allowedActionPoints = CurrentActionPointMax;
            if (GetActionPoints() <= allowedActionPoints)
                return;

            this.SetResources(ResourceTypeEnum.ACTION_POINTS, allowedActionPoints);
            GameEventDispatcher.InvokeOnActionPointsChange(new ActionPointChangeEvent(this.GetActionPoints()));
        }

        // Equipped gear is persisted inside the player snapshot (mirrored stacks),
        // since the SaveData ItemContainerSaveData shape doesn't fit the gear inventory.
        private List<ItemStackSave> CaptureGear()
        {
            PlayerGearInventoryController gear = GearInventoryController;
            return gear != null ? gear.BuildSaveData() : new List<ItemStackSave>();
        }

        /// <summary>
        /// Stats are captured as base values only, so buff effects are not baked in; buffs are
        /// saved separately, and only when a BuffManager is on this object.
        /// </summary>
        public PlayerSnapshot CaptureSnapshot()
        {
            PlayerSnapshot snapshot = new PlayerSnapshot
            {
                HeroId = _heroId,
                Level = _level,
                CardHandSize = _cardHandSize,
                StartingCardCount = _startingCardCount,
                Stats = _unitStats.CaptureBaseValues(),
                Inventory = _inventoryController.BuildSaveData(),
                Gear = CaptureGear(),
                GuildItems = _inventoryController.CaptureGuildItems(),
                AvailableCards = new List<Enums.CardId>(_availableCardIds),
                CardLevels = CaptureCardLevels()
            };

            foreach (KeyValuePair<ResourceTypeEnum, int> resource in GetAllResources())
            {
                snapshot.Resources.Add(new ResourceEntry { Type = resource.Key, Amount = resource.Value });
            }

            if (TryGetComponent(out BuffManager buffManager))
            {
                snapshot.Buffs = buffManager.CaptureSnapshot();
            }

            return snapshot;
        }

        /// <summary>
        /// Order matters: base stats before resources, the backpack before guild items (guild
        /// quantities are capped by what the container holds), and the hero id before the card
        /// list, which may fall back to that hero's collection. Buffs in the snapshot are not
        /// reapplied here.
        /// </summary>
        public void ApplySnapshot(PlayerSnapshot snapshot)
        {
            _heroId = snapshot.HeroId;
            _level = snapshot.Level;
            _cardHandSize = snapshot.CardHandSize;
            _startingCardCount = snapshot.StartingCardCount;
            _unitStats.ApplyBaseValues(snapshot.Stats);

            // Resources missing from the snapshot keep their current amounts; they are not zeroed.
            foreach (ResourceEntry resource in snapshot.Resources)
            {
                SetResources(resource.Type, resource.Amount);
            }

            _inventoryController.RestoreFromSave(snapshot.Inventory);

            PlayerGearInventoryController gear = GearInventoryController;
            if (gear != null)
            {
                // A null gear list (a save without gear) restores an empty rack. The bonuses are
                // reconciled before being reapplied.
                gear.RestoreFromSave(snapshot.Gear ?? new List<ItemStackSave>());
                gear.ReconcileBonuses();
                gear.ReapplyAllBonuses();
            }

            _inventoryController.ApplyGuildItems(snapshot.GuildItems);

            ApplyAvailableCards(snapshot.AvailableCards);
            ApplyCardLevels(snapshot.CardLevels);
        }

        /// <summary>
        /// The current run's card levels as a save list. Entries that were at level 0 are
        /// not recorded - absence is level 0.
        /// </summary>
        private List<CardLevelEntry> CaptureCardLevels()
        {
            List<CardLevelEntry> levels = new List<CardLevelEntry>();
            foreach (KeyValuePair<CardId, int> pair in _cardLevels)
            {
                levels.Add(new CardLevelEntry { Id = pair.Key, Level = pair.Value });
            }
            // Stable order, so the save file doesn't churn run to run.
            levels.Sort((a, b) => a.Id.CompareTo(b.Id));
            return levels;
        }

        /// <summary>
        /// Restore the run's card levels. A null list is an older save: no upgrades to replay.
        /// </summary>
        private void ApplyCardLevels(List<CardLevelEntry> recorded)
        {
            _cardLevels.Clear();
            if (recorded == null) { return; }
            foreach (CardLevelEntry entry in recorded)
            {
                // Entries that are null, NONE or at level 0 or below are skipped, since absence
                // already means level 0; when an id repeats, the last entry wins.
                if (entry != null && entry.Id != CardId.NONE && entry.Level > 0)
                {
                    _cardLevels[entry.Id] = entry.Level;
                }
            }
        }

        /// <summary>
        /// Restore the run's card list. A null or empty list is an older save with nothing
        /// recorded - fall back to the collection's current cards for the hero, as the old
        /// code always did. Entries the card database no longer loads and duplicates are
        /// dropped; what is left keeps the recorded order.
        /// </summary>
        private void ApplyAvailableCards(List<Enums.CardId> recorded)
        {
            if (recorded == null || recorded.Count == 0)
            {
                Debug.Log($"PLAYER_INSTANCE : snapshot records no available cards; taking the account's current ones for {_heroId}.");
                SetAvailableCardIds(CardCollection.GetAvailableCards(_heroId));
                return;
            }

            // Contains makes this quadratic, which is fine for hand-sized lists; the first
            // occurrence of a duplicate keeps its place.
            List<Enums.CardId> cards = new List<Enums.CardId>(recorded.Count);
            foreach (Enums.CardId cardId in recorded)
            {
                if (GlobalManager.CardDatabase.GetPrefab(cardId) == null)
                {
                    Debug.LogWarning($"PLAYER_INSTANCE : snapshot names available card {cardId}, which the card database no longer loads; dropped.");
                    continue;
                }
                if (!cards.Contains(cardId))
                {
                    cards.Add(cardId);
                }
            }

            SetAvailableCardIds(cards);
        }

        /// <summary>
        /// Set all per-run amounts (resources) to 0 in a single pass.
        /// </summary>
        public void ResetResources()
        {
            // Also zeroes XP and action points, since they live among the resources; every zeroed
            // resource raises OnResourceChange.
            foreach (ResourceTypeEnum res in Enum.GetValues(typeof(ResourceTypeEnum)))
            {
                this.SetResources(res, 0);
            }
        }

        public void SetTraits(TraitSet traitSet)
        {
            _traitManager.SetupTraits(traitSet);
        }

        public void AddXp(int xpAmount)
        {
            this.AddResource(ResourceTypeEnum.XP, xpAmount);
            GameEventDispatcher.InvokeOnXpGained(new XpGainedEvent(xpAmount, this.GetXp()));
        }

        /// <summary>
        /// Set the player's level directly.
        /// </summary>
        public void SetLevel(int newLevel)
        {
            _level = newLevel;
        }

        public int GetXp()
        {
            return GetResource(ResourceTypeEnum.XP);
        }

        public bool HasMaxActionPoints()
        {
            return GetActionPoints() >= CurrentActionPointMax;
        }

        public int GetActionPoints()
        {
            return GetResource(ResourceTypeEnum.ACTION_POINTS);
        }

        public int GetCurrentActionPointMax()
        {
            return CurrentActionPointMax;
        }


        /// <summary>
        /// Builds on the base value of the current-AP stat, not the buffed value, then goes through
        /// SetCurrentActionPointMax's clamp.
        /// </summary>
        public void AddCurrentActionPointMax(int actionPointAmount)
        {
            SetCurrentActionPointMax((int)_unitStats.GetBaseValue(StatID.CURRENT_ACTION_POINT) + actionPointAmount);
        }

        /// <summary>
        /// The amount is added first and the result clamped afterwards; a negative amount is not
        /// stopped from going below zero here.
        /// </summary>
        public void AddActionPoints(int actionPointAmount)
        {
            this.AddResource(ResourceTypeEnum.ACTION_POINTS, actionPointAmount);

            // Prevent AP from going beyond current action point max.
            int allowedActionPoints = CurrentActionPointMax;
            if (this.GetActionPoints() > allowedActionPoints)
                this.SetResources(ResourceTypeEnum.ACTION_POINTS, allowedActionPoints);

            GameEventDispatcher.InvokeOnActionPointsChange(new ActionPointChangeEvent(this.GetActionPoints()));
        }

        /// <summary>
        /// When the spend fails, no event is sent and AP is left as it was.
        /// </summary>
        public bool SpendActionPoints(int actionPointCost)
        {
            bool result = this.SpendResource(ResourceTypeEnum.ACTION_POINTS, actionPointCost);
            if (result)
                GameEventDispatcher.InvokeOnActionPointsChange(new ActionPointChangeEvent(this.GetActionPoints()));
            return result;
        }

        /// <summary>
        /// A failed spend is only logged, and the game carries on.
        /// </summary>
        public void SubtractCombatCost(int combatCost)
        {
            if (!this.SpendResource(ResourceTypeEnum.WEAPONS, combatCost))
            {
                Debug.LogError($"PLAYER_INSTANCE : Spending {combatCost} while Weapons are {UnitAttack}");
            }
        }

        /// <summary>
        /// The item's type is checked in a fixed order: resource, then loot, then plain item. It
        /// assumes a GameEntityItem is present on the object, with no null check.
        /// </summary>
        public bool PickItem(GameObject itemObject)
        {
            GameEntityItem gameItem = itemObject.GetComponent<GameEntityItem>();
            if (gameItem.IsResource())
                return PickResource(gameItem);
            if (gameItem.IsLoot())
                return PickLoot(gameItem);
            return PickItem(gameItem);
        }

        /// <summary>
        /// amount is not used; the item's own Amount is spent instead. Items that are not resources
        /// always fail.
        /// </summary>
        public bool SpendItem(GameObject itemObject, int amount)
        {
            GameEntityItem gameItem = itemObject.GetComponent<GameEntityItem>();
            return gameItem.IsResource() && SpendResource(gameItem);
        }

        /// <summary>
        /// Add resources to the player.
        /// </summary>
        protected bool PickResource(GameEntityItem gameItem)
        {
            Debug.Log("PLAYER : Picking resource item : " + gameItem.name);
            this.AddResource(gameItem.ResourceTypeEnum, gameItem.Amount);
            return true;
        }

        /// <summary>
        /// Add a non-resource item (at least one) to the run inventory; fails if it doesn't fit.
        /// </summary>
        protected bool PickItem(GameEntityItem gameItem)
        {
            Debug.Log("PLAYER : Picking non-resource item : " + gameItem.name);
            // A zero or negative Amount still adds one item.
            int amount = Mathf.Max(gameItem.Amount, 1);

            return this._inventoryController.TryAddItem(gameItem.ID, amount);
        }

        // Picking a Hunt's LOOT item is handled at the source - GameIteract immediately rolls
        // the table and grants the rewards - so this is just the availability check.
        protected bool PickLoot(GameEntityItem gameItem)
        {
            if (!gameItem.TryGetComponent(out Loot.LootTable lootTable) || !lootTable.AvailableOnTrigger)
            {
                Debug.LogError($"PLAYER : LOOT item {gameItem.name} has no LootTable available on trigger - nothing to grant.", gameItem);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Grant `amount` of the flavour item `itemId` to the run inventory - a looted chest's item
        /// rewards (game concept I.B.2). Returns false, granting nothing, if the player has no
        /// inventory controller or the backpack cannot hold all of it (TryAddItem adds only if the
        /// whole amount fits and reports it): a quiet partial grant would shrink the tabled reward
        /// without the player being told. The item's definition resolves through the backpack's own
        /// item registry - the same resolver GameEntityItem's pick-up paths use.
        /// </summary>
        public bool AddLootItem(ItemId itemId, int amount)
        {
            // Checks run cheapest first. A zero or negative amount fails before any lookup.
            if (amount <= 0) { return false; }

            if (_inventoryController == null)
            {
                Debug.LogError($"PLAYER : No inventory controller to grant loot item {itemId}.", this);
                return false;
            }

            if (_inventoryController.ResolveItemDefinition(itemId) == null)
            {
                Debug.LogError($"PLAYER : Loot item {itemId} has no ItemDefinition in the resource item registry - nothing granted.", this);
                return false;
            }

            if (!_inventoryController.TryAddItem(itemId, amount))
            {
                Debug.LogWarning($"PLAYER : Not enough inventory space for {amount} x {itemId} - loot lost.", this);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Take `gameItem.Amount` of its resource type off the player; fails if they
        /// can't afford it. Deducts only (raising has its own pickup path).
        /// </summary>
        protected bool SpendResource(GameEntityItem gameItem)
        {
            return SpendResource(gameItem.ResourceTypeEnum, gameItem.Amount);
        }

        /// <summary>
        /// Broadcast a change via the global static OnResourceChange event.
        /// </summary>
        protected override void OnResourceChanged(
            ResourceTypeEnum resourceType, int previousAmount, int currentAmount)
        {
            // Static event: it fires for every PlayerInstance, and subscribers cannot tell which
            // player sent it.
            OnResourceChange?.Invoke(
                new PlayerResourceChangeEvent(resourceType, previousAmount, currentAmount));
        }

    }
}
