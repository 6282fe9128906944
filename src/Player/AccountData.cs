/*
 * Keeps one campaign's persistent account state on a scene object: guild, experience pools,
 * lifetime counters, decks, inventories, unlocks, card levels, market, tab choices and per-entity
 * interaction counts. Load reads the campaign's JSON file, refuses files of another major version,
 * and applies either that snapshot or a fresh default. It then reconciles cards, backfills quest
 * rewards and adds missing default decks, saving again if any of these changed something. Save
 * flattens the fields into an AccountDataSave through ToSave, writes it and updates the campaign
 * index, but only while loaded. Static events let other systems push state before a save, react
 * after a load and follow spendable XP changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Campaigns;
using Cards.Progression;
using Enums;
using Heroes;
using Helpers;
using Telemetry;
using Inventory;
using Managers;
using Quests;
using TMPro;
using UnityEngine;
using Utils;
using Random = UnityEngine.Random;
using Object = System.Object;

namespace Player
{
    public class AccountData : MonoBehaviour
    {
        /// <summary>
        /// Written into every save; only the major version below is checked when loading.
        /// </summary>
        [SerializeField]
        private int _currentMinorVersion = 0;

        /// <summary>
        /// Load compares the saved major version with this value, and any mismatch makes the
        /// campaign Deprecated instead of loading it.
        /// </summary>
        [SerializeField]
        private int _currentMajorVersion = 1;

        private string _campaignId;
        private int _slotIndex;
        private bool _migratedFromLegacy;
        private string _createdUtc;
        /// <summary>
        /// Gates Save, play-time accrual and the quit and pause saves, and makes a second Load call
        /// be refused; Unload clears it without touching any other field.
        /// </summary>
        private bool _isLoaded;

        /// <summary>
        /// A set, so repeated AddHeroPlayed calls for the same hero keep a single entry; ToSave
        /// writes it out as a list.
        /// </summary>
        private readonly HashSet<HeroId> _heroesPlayed = new HashSet<HeroId>();
        private string _guildName = DefaultGuildName;
        private int _guildLevel = 1;
        private int _xp;
        /// <summary>
        /// Kept apart from _xp: AddXp raises both, but spending and refunds move only this pool,
        /// and every write path except RefundSpendableXp clamps it at zero.
        /// </summary>
        private int _spendableXp;
        private int _totalGamesPlayed;
        private int _totalGamesLost;
        private int _totalGamesRetreated;
        private int _totalGoldLooted;
        private int _totalExploredTileCount;
        private int _totalPlacedTileCount;
        private bool _spendableXpSeeded = true;

        private HeroId _selectedHeroId = HeroId.WITCH;

        public const string DefaultDeckName = "default";

        public const string DefaultGuildName = "The Guild";

        public static event Action OnBeforeSave;

        public static event Action OnLoaded;

        public static event Action OnSpendableXpChanged;

        /// <summary>
        /// Counts keyed by entity id together with dungeon tag; the lookup methods below sum over
        /// the keys that match.
        /// </summary>
        private Dictionary<EntityInteractionContext, int> _interactedEntitiesByEntityId = new Dictionary<EntityInteractionContext, int>();
        /// <summary>
        /// Named integer counters; a name that has never been set reads as 0.
        /// </summary>
        private Dictionary<string, int> _propertyLookup = new Dictionary<string, int>();
        private List<PlayerDeck> _playerDecks = new List<PlayerDeck>();
        private List<InventorySave> _inventories = new List<InventorySave>();
        private List<GearCheckoutEntry> _gearCheckouts = new List<GearCheckoutEntry>();
        private Dictionary<string, string> _lastSelectedTabs = new Dictionary<string, string>();
        private List<LibraryShelfId> _unlockedLibraryShelves = new List<LibraryShelfId>();
        private List<CardId> _unlockedCardIds = new List<CardId>();
        private List<CardLevelEntry> _cardLevels = new List<CardLevelEntry>();
        /// <summary>
        /// Unlike the other lists this one starts as null, and ToSave and ApplySave keep null
        /// distinct from an empty list; HasUnlockedRecipes is false in both cases.
        /// </summary>
        private List<RecipeId> _unlockedRecipeIds;
        private MarketSave _market;

        public bool IsLoaded => _isLoaded;
        public int CurrentMajorVersion => _currentMajorVersion;

        public string CampaignId => _campaignId;
        public int SlotIndex => _slotIndex;
        public bool MigratedFromLegacy => _migratedFromLegacy;
        public IReadOnlyCollection<HeroId> HeroesPlayed => _heroesPlayed;

        public void Unload() => _isLoaded = false;

        public void AddHeroPlayed(HeroId heroId) => _heroesPlayed.Add(heroId);
        public string GuildName => _guildName;
        public int GuildLevel => _guildLevel;
        public int Xp => _xp;
        public int SpendableXp => _spendableXp;
        public bool SpendableXpSeeded => _spendableXpSeeded;
        public int TotalGamesPlayed => _totalGamesPlayed;
        public int TotalGamesLost => _totalGamesLost;
        public int TotalGamesRetreated => _totalGamesRetreated;
        /// <summary>
        /// Derived, not stored: 10 played, 3 lost and 2 retreated give 5 won.
        /// </summary>
        public int TotalGamesWon => _totalGamesPlayed - _totalGamesLost - _totalGamesRetreated;
        public int TotalGoldLooted => _totalGoldLooted;
        public int TotalExploredTileCount => _totalExploredTileCount;
        public int TotalPlacedTileCount => _totalPlacedTileCount;
        public HeroId SelectedHeroId => _selectedHeroId;
        public double PlayTimeSeconds => _playTimeSeconds;
        public IReadOnlyList<PlayerDeck> PlayerDecks => _playerDecks;

        public void SetGuildName(string guildName)
        {
            // Ordinal comparison, so renaming to the identical string records no telemetry event,
            // while a change of case does.
            if (string.Equals(guildName, _guildName, StringComparison.Ordinal))
                return;

            _guildName = guildName;
            TelemetryManager.RecordGuildRenamed(guildName);
        }
        public void SetGuildLevel(int amount) => _guildLevel = amount;

        public void AddXp(int amount)
        {
            // The lifetime total moves even when the amount is zero; only the spendable pool and
            // the event are skipped in that case.
            _xp += amount;

            if (amount == 0)
                return;

            // A negative amount lowers both pools, but spendable stops at 0: spendable 5 with
            // amount -8 gives 0 while _xp drops by the full 8.
            _spendableXp = Mathf.Max(0, _spendableXp + amount);
            OnSpendableXpChanged?.Invoke();
        }
        /// <summary>
        /// Touches only the lifetime total; the spendable pool and OnSpendableXpChanged are left
        /// alone.
        /// </summary>
        public void SetXp(int amount) => _xp = amount;

        /// <summary>
        /// Deducts experience from the spendable pool when the account can
        /// afford it; refuses non-positive amounts and amounts above the pool.
        /// </summary>
        /// <param name="amount">The experience to spend.</param>
        /// <returns>True when the experience was deducted.</returns>
        public bool TrySpendSpendableXp(int amount)
        {
            if (amount <= 0 || amount > _spendableXp)
                return false;

            _spendableXp -= amount;
            // The event fires only when the deduction happened.
            OnSpendableXpChanged?.Invoke();
            return true;
        }

        /// <summary>
        /// Returns experience to the spendable pool.
        /// </summary>
        /// <param name="amount">The reclaimed experience.</param>
        /// <returns>True when the amount was positive and has been added.</returns>
        public bool RefundSpendableXp(int amount)
        {
            if (amount <= 0)
                return false;

            // No upper bound is applied, so a refund can raise the pool above what AddXp ever
            // credited.
            _spendableXp += amount;
            OnSpendableXpChanged?.Invoke();
            return true;
        }

        /// <summary>
        /// Sets the spendable XP pool to the given amount (never below zero)
        /// and marks it as seeded.
        /// </summary>
        /// <param name="amount">The amount of experience to credit as spendable.</param>
        public void SeedSpendableXp(int amount)
        {
            _spendableXp = Mathf.Max(0, amount);
            _spendableXpSeeded = true;
            OnSpendableXpChanged?.Invoke();
        }
        /// <summary>
        /// These counters add whatever amount is passed, negative values included, with no
        /// clamping.
        /// </summary>
        public void AddTotalGamesPlayed(int amount = 1) => _totalGamesPlayed += amount;
        public void AddTotalGamesLost(int amount = 1) => _totalGamesLost += amount;
        public void AddTotalGamesRetreated(int amount = 1) => _totalGamesRetreated += amount;
        public void AddTotalGoldLooted(int amount) => _totalGoldLooted += amount;
        public void AddTotalExploredTileCount(int amount) => _totalExploredTileCount += amount;
        public void AddTotalPlacedTileCount(int amount) => _totalPlacedTileCount += amount;
        public void SetSelectedHeroId(HeroId heroId) => _selectedHeroId = heroId;

        public PlayerDeck CreatePlayerDeck(string deckName, HeroId heroId)
        {
            // The stored name is prefixed with the hero, so WITCH and "default" give
            // "WITCH_default". The deck is not added to the account; AddPlayerDeck stores it.
            return new PlayerDeck($"{heroId}_{deckName}", heroId, null);
        }

        public void AddPlayerDeck(PlayerDeck deck, string deckName, HeroId heroId)
        {
            // Overwrites any name already on the deck with the hero-prefixed form. No check for an
            // existing deck of the same name is made, and lookups by name return the first match
            // in list order.
            deck.Name = $"{heroId}_{deckName}";
            _playerDecks.Add(deck);
        }

        public bool RemovePlayerDeck(string deckName, HeroId heroId)
        {
            // Matching on the composed name lets two heroes each own a deck with the same short
            // name.
            var targetDeckName = $"{heroId}_{deckName}";
            var deckToRemove = _playerDecks.FirstOrDefault(d => d.Name == targetDeckName);

            if (deckToRemove == null)
                return false;

            _playerDecks.Remove(deckToRemove);
            return true;
        }

        public PlayerDeck GetPlayerDeck(string deckName, HeroId heroId)
        {
            var targetDeckName = $"{heroId}_{deckName}";
            return _playerDecks.FirstOrDefault(d => d.Name == targetDeckName);
        }

        public IReadOnlyList<PlayerDeck> GetPlayerDecksByHero(HeroId heroId)
        {
            // Filters on the deck's HeroId rather than the name prefix and returns a new list, so
            // callers cannot change the stored list through it.
            return _playerDecks.Where(d => d.HeroId == heroId).ToList();
        }

        public bool RenamePlayerDeck(string currentName, HeroId heroId, string newName)
        {
            var currentDeckName = $"{heroId}_{currentName}";
            // Only the name changes; the deck's HeroId is kept, and the new name is not checked
            // against the other decks.
            var deckToRename = _playerDecks.FirstOrDefault(d => d.Name == currentDeckName);

            if (deckToRename == null)
                return false;

            deckToRename.Name = $"{heroId}_{newName}";
            return true;
        }

        public int InteractedEntitiesByEntityId(GameEntityId entityId, string dungeonTag)
        {
            var key = new EntityInteractionContext(entityId, dungeonTag);
            // Exact lookup on the entity and dungeon pair; a pair never recorded gives 0.
            return _interactedEntitiesByEntityId.TryGetValue(key, out var count) ? count : 0;
        }

        public int InteractedEntitiesByEntityId(GameEntityId entityId)
        {
            // Adds up the counts for this entity across every dungeon tag.
            return _interactedEntitiesByEntityId
                .Where(kvp => kvp.Key.GameEntityId.Equals(entityId))
                .Sum(kvp => kvp.Value);
        }

        public int InteractedEntitiesByFamily(EntityFamilyTypeEnum family, string dungeonTag)
        {
            // Restricts to one dungeon tag by string equality, then to entities that
            // GameEntityHelper places in the family.
            return _interactedEntitiesByEntityId
                .Where(kvp => kvp.Key.DungeonTag == dungeonTag && GameEntityHelper.IsInFamily(kvp.Key.GameEntityId, family))
                .Sum(kvp => kvp.Value);
        }

        public int InteractedEntitiesByFamily(EntityFamilyTypeEnum family)
        {
            return _interactedEntitiesByEntityId
                .Where(kvp => GameEntityHelper.IsInFamily(kvp.Key.GameEntityId, family))
                .Sum(kvp => kvp.Value);
        }

        public void AddInteractedEntities(Dictionary<EntityInteractionContext, int> interactedEntities)
        {
            // Merges counts rather than replacing them: an existing 2 plus an incoming 3 becomes
            // 5, and keys not seen before are inserted as they are.
            foreach (var kvp in interactedEntities)
            {
                if (_interactedEntitiesByEntityId.ContainsKey(kvp.Key))
                    _interactedEntitiesByEntityId[kvp.Key] += kvp.Value;
                else
                    _interactedEntitiesByEntityId[kvp.Key] = kvp.Value;
            }
        }

        /// <summary>
        /// Accumulated by Update using unscaled time, so changes to Time.timeScale do not slow it;
        /// written to the save with the other fields.
        /// </summary>
        private double _playTimeSeconds;

        private void Update()
        {
            // Play time only accrues while a campaign is loaded and the player is
            // actually playing - the root menu pauses the run timer.
            if (_isLoaded && !CampaignSession.IsOnRootMenu)
                _playTimeSeconds += Time.unscaledDeltaTime;
        }

        private void OnApplicationQuit()
        {
            // No save is written while shutdown writes are suppressed.
            if (SystemConsoleState.SuppressShutdownWrites) return;
            // Save also checks the loaded flag; this check just skips the call when no campaign is
            // loaded.
            if (_isLoaded)
                Save();
        }

        private void OnApplicationPause(bool paused)
        {
            // Saves only when the application is being paused, not when it resumes.
            if (paused && _isLoaded)
                Save();
        }

        public bool HasProperty(string propertyName) => _propertyLookup.ContainsKey(propertyName);

        public int GetProperty(string propertyName) =>
            _propertyLookup.TryGetValue(propertyName, out var value) ? value : 0;

        public void IncreaseProperty(string propertyName, int amount = 1)
        {
            // A missing counter starts from zero, so the first IncreaseProperty with the default
            // amount gives 1.
            if (_propertyLookup.ContainsKey(propertyName))
                _propertyLookup[propertyName] += amount;
            else
                _propertyLookup[propertyName] = amount;
        }

        /// <summary>
        /// Overwrites any existing value, unlike IncreaseProperty which adds to it.
        /// </summary>
        public void SetProperty(string propertyName, int value) => _propertyLookup[propertyName] = value;

        /// <summary>
        /// Captures the current contents of an inventory controller under the
        /// given key, replacing any prior save for that key.
        /// </summary>
        public void SaveInventory(string key, InventoryControllerLogic controller)
            => SaveInventory(key, controller.BuildSaveData());

        /// <summary>
        /// Stores an already-built slot list under the key, replacing any prior
        /// save for that key.
        /// </summary>
        public void SaveInventory(string key, List<ItemStackSave> slots)
        {
            // Removing first keeps at most one entry per key, and the replacement goes to the end
            // of the list; a null slot list is stored as an empty one.
            _inventories.RemoveAll(i => i.Key == key);
            _inventories.Add(new InventorySave { Key = key, Slots = slots ?? new List<ItemStackSave>() });
        }

        /// <summary>
        /// Restores a previously saved inventory into the controller if one
        /// exists for the given key; leaves the controller untouched otherwise.
        /// </summary>
        public void LoadInventory(string key, InventoryControllerLogic controller)
        {
            var save = _inventories.FirstOrDefault(i => i.Key == key);
            if (save == null)
                return;

            controller.RestoreFromSave(save.Slots);
        }

        public void SaveGearCheckouts(List<GearCheckoutEntry> checkouts)
        {
            // Each entry is rebuilt from its ItemId and RunTag, so later edits to the caller's
            // list do not reach the stored state; null clears it.
            _gearCheckouts = checkouts == null
                ? new List<GearCheckoutEntry>()
                : checkouts.Select(c => new GearCheckoutEntry { ItemId = c.ItemId, RunTag = c.RunTag }).ToList();
        }

        public List<GearCheckoutEntry> LoadGearCheckouts()
        {
            // Hands out rebuilt entries so callers cannot change the stored list.
            return _gearCheckouts.Select(c => new GearCheckoutEntry { ItemId = c.ItemId, RunTag = c.RunTag }).ToList();
        }

        public bool HasUnlockedRecipes => _unlockedRecipeIds != null && _unlockedRecipeIds.Count > 0;

        public IReadOnlyList<RecipeId> UnlockedRecipeIds => _unlockedRecipeIds;

        public void SetUnlockedRecipeIds(List<RecipeId> recipeIds)
        {
            // Stores a copy, so later changes to the caller's list are not seen here.
            _unlockedRecipeIds = new List<RecipeId>(recipeIds);
        }

        public IReadOnlyList<LibraryShelfId> UnlockedLibraryShelves => _unlockedLibraryShelves;

        public IReadOnlyList<CardId> UnlockedCardIds => _unlockedCardIds;

        public bool IsLibraryShelfUnlocked(LibraryShelfId shelfId)
            => _unlockedLibraryShelves.Contains(shelfId);

        public bool IsCardUnlocked(CardId cardId)
            => _unlockedCardIds.Contains(cardId);

        public bool AddUnlockedLibraryShelf(LibraryShelfId shelfId)
        {
            // Refuses NONE and shelves already present, keeping the list free of duplicates; true
            // means the shelf was newly added.
            if (shelfId == LibraryShelfId.NONE || _unlockedLibraryShelves.Contains(shelfId))
                return false;

            _unlockedLibraryShelves.Add(shelfId);
            return true;
        }

        public bool AddUnlockedCard(CardId cardId)
        {
            // Same rule as shelves: NONE and repeats are refused, and true only when the card was
            // added.
            if (cardId == CardId.NONE || _unlockedCardIds.Contains(cardId))
                return false;

            _unlockedCardIds.Add(cardId);
            return true;
        }

        public int GetCardLevel(CardId cardId)
        {
            // Linear search; a missing entry gives 0, which also stands for level 0, since such
            // entries are never stored.
            foreach (var entry in _cardLevels)
            {
                if (entry.Id == cardId)
                    return entry.Level;
            }

            return 0;
        }

        /// <summary>
        /// Lists only cards with a stored entry, which SetCardLevel and ApplySave keep to levels
        /// above zero.
        /// </summary>
        public List<CardId> GetLeveledCards() => _cardLevels.Select(entry => entry.Id).ToList();

        public bool SetCardLevel(CardId cardId, int level)
        {
            // Refuses NONE, negative levels and no-op changes. Setting 0 on a card at level 3
            // removes its entry and returns true, while setting 0 on a card with no entry returns
            // false, since 0 already equals the lookup default.
            if (cardId == CardId.NONE || level < 0 || GetCardLevel(cardId) == level)
                return false;

            // Replacing by remove then add keeps one entry per card; a level of zero is stored by
            // leaving no entry at all.
            _cardLevels.RemoveAll(entry => entry.Id == cardId);
            if (level > 0)
            {
                _cardLevels.Add(new CardLevelEntry
                {
                    Id = cardId,
                    Level = level
                });
            }

            return true;
        }

        /// <summary>
        /// Returned as the stored reference; SetMarket and ToSave pass the same object along rather
        /// than copying it.
        /// </summary>
        public MarketSave Market => _market;

        /// <summary>
        /// Replaces the account market's persisted state with the one a
        /// campaign just built. The snapshot rides along on the account
        /// document, so it persists through the regular
        /// <see cref="Save"/> path - there is no separate file or key.
        /// </summary>
        public void SetMarket(MarketSave market)
        {
            _market = market;
        }

        public string GetLastSelectedTab(string groupKey)
        {
            // Null or empty keys and unknown keys both give null.
            if (string.IsNullOrEmpty(groupKey))
                return null;

            return _lastSelectedTabs.TryGetValue(groupKey, out var tabId) ? tabId : null;
        }

        public void SetLastSelectedTab(string groupKey, string tabId)
        {
            // Empty keys or tab ids are ignored, so a stored tab cannot be cleared through this
            // method.
            if (string.IsNullOrEmpty(groupKey) || string.IsNullOrEmpty(tabId))
                return;

            _lastSelectedTabs[groupKey] = tabId;
        }

        public void Save()
        {
            if (!_isLoaded)
                return;

            // Listeners run before the snapshot is taken, so anything they write into this account
            // is included in the file.
            OnBeforeSave?.Invoke();

            var save = ToSave();
            // The timestamp is set on the snapshot only; no field of this object holds it.
            save.LastSessionUtc = CampaignIndex.NowUtc();

            // The account file is written before the index is updated, and the summary for the
            // index is built from the same snapshot.
            FileManager.WriteToFile(CampaignIndex.AccountFile(_campaignId), JsonUtility.ToJson(save, true));
            CampaignIndex.Upsert(CampaignSummary.FromSave(save, _campaignId));
            CampaignIndex.Save();
        }

        private AccountDataSave ToSave()
        {
            // Dictionaries are flattened into entry lists because Unity's JsonUtility does not
            // serialize dictionaries. The lists are new, but deck, inventory and market objects
            // are shared with the live state, while card levels are rebuilt entry by entry.
            return new AccountDataSave
            {
                VersionMajor = _currentMajorVersion,
                VersionMinor = _currentMinorVersion,
                CampaignId = _campaignId,
                SlotIndex = _slotIndex,
                MigratedFromLegacy = _migratedFromLegacy,
                CreatedUtc = _createdUtc,

                HeroesPlayed = new List<HeroId>(_heroesPlayed),
                GuildName = _guildName,
                GuildLevel = _guildLevel,
                Xp = _xp,
                SpendableXp = _spendableXp,
                SpendableXpSeeded = _spendableXpSeeded,
                TotalGamesPlayed = _totalGamesPlayed,
                TotalGamesLost = _totalGamesLost,
                TotalGamesRetreated = _totalGamesRetreated,
                TotalGoldLooted = _totalGoldLooted,
                TotalExploredTileCount = _totalExploredTileCount,
                TotalPlacedTileCount = _totalPlacedTileCount,
                SelectedHeroId = _selectedHeroId,
                PlayTimeSeconds = _playTimeSeconds,
                InteractedEntities = _interactedEntitiesByEntityId
                    .Select(kv => new EntityInteraction
                    {
                        EntityId = kv.Key.GameEntityId,
                        DungeonTag = kv.Key.DungeonTag,
                        Value = kv.Value
                    })
                    .ToList(),
                Properties = _propertyLookup
                    .Select(kv => new PropertyEntry { Key = kv.Key, Value = kv.Value })
                    .ToList(),
                PlayerDecks = new List<PlayerDeck>(_playerDecks),
                Inventories = new List<InventorySave>(_inventories),
                GearCheckouts = new List<GearCheckoutEntry>(_gearCheckouts),
                UnlockedRecipeIds = _unlockedRecipeIds == null ? null : new List<RecipeId>(_unlockedRecipeIds),
                Market = _market,
                LastSelectedTabs = _lastSelectedTabs
                    .Select(kv => new TabSelectionEntry { GroupKey = kv.Key, TabId = kv.Value })
                    .ToList(),
                UnlockedLibraryShelves = new List<LibraryShelfId>(_unlockedLibraryShelves),
                UnlockedCardIds = new List<CardId>(_unlockedCardIds),
                CardLevels = _cardLevels.Select(entry => new CardLevelEntry
                {
                    Id = entry.Id,
                    Level = entry.Level
                }).ToList()
            };
        }

        /// <summary>
        /// Loads the campaign at the given id into this (scene-lived) account
        /// data. A scene holds one campaign at a time - if one is already
        /// loaded the call is rejected, since bleeding a second campaign into
        /// these fields is never the intention.
        /// </summary>
        public AccountLoadResult Load(string campaignId, int slotIndex)
        {
            if (_isLoaded)
            {
                // The campaign already loaded stays in place, and the result still reports Loaded
                // even though the requested campaign was not read.
                Debug.LogError(
                    "ACCOUNT_DATA : campaign " + _campaignId +
                    " is already loaded - a scene instance holds one campaign. Load of " +
                    campaignId + " ignored.");
                return AccountLoadResult.Loaded;
            }

            var hasFile = FileManager.LoadFromFile(
                CampaignIndex.AccountFile(campaignId), out var json);

            if (hasFile)
            {
                AccountDataSave save;
                try
                {
                    // A parse failure returns Deprecated before anything is applied, so the
                    // account stays unloaded.
                    save = LoadFromJson(json);
                }
                catch (Exception ex)
                {
                    Debug.LogError(
                        "ACCOUNT_DATA : campaign " + campaignId +
                        " has an unreadable file (" + ex.Message + ") - treated as deprecated.");
                    return AccountLoadResult.Deprecated;
                }

                // Only the major version must match; a file with a different minor version loads
                // normally.
                if (save == null || save.VersionMajor != _currentMajorVersion)
                {
                    Debug.Log($"ACCOUNT_DATA : Save version mismatch (found major {save?.VersionMajor}, expected {_currentMajorVersion}). The campaign is replaced.");
                    return AccountLoadResult.Deprecated;
                }

                ApplySave(save);
            }
            else
            {
                // A new campaign starts from these defaults; every other field takes the save
                // type's default value.
                ApplySave(new AccountDataSave
                {
                    GuildName = DefaultGuildName,
                    GuildLevel = 1,
                    SpendableXpSeeded = true,
                    SelectedHeroId = HeroId.WITCH
                });
                // Needed because ApplySave keeps the larger of the in-memory and saved play time,
                // which would otherwise carry over time from an earlier campaign.
                _playTimeSeconds = 0;
            }

            _campaignId = campaignId;
            // A saved slot of 1 or more is kept; otherwise the caller's slot is used, so a saved 0
            // with a requested 2 gives 2.
            if (!hasFile || _slotIndex < 1)
                _slotIndex = slotIndex;
            // A creation time already in the file is kept; it is stamped only for a new campaign
            // or a file without one.
            if (!hasFile || string.IsNullOrEmpty(_createdUtc))
                _createdUtc = CampaignIndex.NowUtc();

            // Set before the reconciliation steps and the Save below, since Save does nothing
            // while unloaded.
            _isLoaded = true;

            // Each reconciliation step reports whether it changed anything, and those flags decide
            // the save below; the result of ClampLevels is not part of that decision.
            var cardsChanged = CardCollection.Reconcile(this);
            CardCollection.ClampLevels(this);

            var rewardsBackfilled = StoryQuest.BackfillCardRewards();

            var decksModified = EnsureDefaultPlayerDeckForEveryHero();

            // The selected hero reaches the game context before OnLoaded listeners run.
            GlobalManager.GameContext.SelectHeroId(_selectedHeroId);
            OnLoaded?.Invoke();

            // A new campaign is always written once, so its file exists for the next Load.
            if (!hasFile || decksModified || cardsChanged || rewardsBackfilled)
                Save();

            // Created is returned only when no file existed; a rejected or unreadable file has
            // already returned Deprecated above.
            return hasFile ? AccountLoadResult.Loaded : AccountLoadResult.Created;
        }

        static AccountDataSave LoadFromJson(string json)
        {
            return JsonUtility.FromJson<AccountDataSave>(json);
        }

        private void ApplySave(AccountDataSave save)
        {
            // Replaces every field from the snapshot; missing collections become empty, except
            // recipe ids, which stay null.
            _slotIndex = save.SlotIndex;
            _migratedFromLegacy = save.MigratedFromLegacy;
            _createdUtc = save.CreatedUtc;

            _heroesPlayed.Clear();
            if (save.HeroesPlayed != null)
            {
                foreach (var hero in save.HeroesPlayed)
                    _heroesPlayed.Add(hero);
            }

            _guildName = save.GuildName;
            _guildLevel = save.GuildLevel;
            _xp = save.Xp;
            // A negative spendable value in the file is raised to 0.
            _spendableXp = Mathf.Max(0, save.SpendableXp);
            _spendableXpSeeded = save.SpendableXpSeeded;
            _totalGamesPlayed = save.TotalGamesPlayed;
            _totalGamesLost = save.TotalGamesLost;
            _totalGamesRetreated = save.TotalGamesRetreated;
            _totalGoldLooted = save.TotalGoldLooted;
            _totalExploredTileCount = save.TotalExploredTileCount;
            _totalPlacedTileCount = save.TotalPlacedTileCount;
            _selectedHeroId = save.SelectedHeroId;
            // Keeps the larger value: 120 seconds in memory and 100 in the file gives 120.
            _playTimeSeconds = Math.Max(_playTimeSeconds, save.PlayTimeSeconds);

            _interactedEntitiesByEntityId.Clear();
            if (save.InteractedEntities != null)
            {
                foreach (var entry in save.InteractedEntities)
                {
                    var key = new EntityInteractionContext(entry.EntityId, entry.DungeonTag);
                    // A key repeated in the file takes its last value rather than a sum.
                    _interactedEntitiesByEntityId[key] = entry.Value;
                }
            }

            _propertyLookup.Clear();
            if (save.Properties != null)
            {
                foreach (var entry in save.Properties)
                    _propertyLookup[entry.Key] = entry.Value;
            }

            _playerDecks.Clear();
            if (save.PlayerDecks != null)
                _playerDecks.AddRange(save.PlayerDecks);

            _inventories.Clear();
            if (save.Inventories != null)
                _inventories.AddRange(save.Inventories);

            _gearCheckouts.Clear();
            if (save.GearCheckouts != null)
                _gearCheckouts.AddRange(save.GearCheckouts);

            _unlockedRecipeIds = save.UnlockedRecipeIds == null
                ? null
                : new List<RecipeId>(save.UnlockedRecipeIds);

            _market = save.Market;

            _lastSelectedTabs.Clear();
            if (save.LastSelectedTabs != null)
            {
                foreach (var entry in save.LastSelectedTabs)
                {
                    // Null entries and entries with an empty key or tab are dropped, matching what
                    // SetLastSelectedTab accepts.
                    if (entry == null || string.IsNullOrEmpty(entry.GroupKey) || string.IsNullOrEmpty(entry.TabId))
                        continue;
                    _lastSelectedTabs[entry.GroupKey] = entry.TabId;
                }
            }

            _unlockedLibraryShelves.Clear();
            if (save.UnlockedLibraryShelves != null)
            {
                foreach (var shelfId in save.UnlockedLibraryShelves)
                {
                    // NONE and repeated ids are dropped, keeping the list as unique as
                    // AddUnlockedLibraryShelf would.
                    if (shelfId != LibraryShelfId.NONE && !_unlockedLibraryShelves.Contains(shelfId))
                        _unlockedLibraryShelves.Add(shelfId);
                }
            }

            _unlockedCardIds.Clear();
            if (save.UnlockedCardIds != null)
            {
                foreach (var cardId in save.UnlockedCardIds)
                {
                    if (cardId != CardId.NONE && !_unlockedCardIds.Contains(cardId))
                        _unlockedCardIds.Add(cardId);
                }
            }

            _cardLevels.Clear();
            if (save.CardLevels != null)
            {
                foreach (var entry in save.CardLevels)
                {
                    // Entries with NONE or a level of zero or less are skipped, matching how
                    // SetCardLevel stores levels.
                    if (entry == null || entry.Id == CardId.NONE || entry.Level <= 0)
                        continue;

                    // The first entry for a card wins: saved entries A at 2 and then A at 5 leave
                    // A at level 2.
                    if (GetCardLevel(entry.Id) > 0)
                        continue;

                    _cardLevels.Add(new CardLevelEntry
                    {
                        Id = entry.Id,
                        Level = entry.Level
                    });
                }
            }
        }

        private bool EnsureDefaultPlayerDeckForEveryHero()
        {
            // Adds a default deck for each hero definition that lacks one and leaves existing
            // decks untouched; true means at least one deck was added and Load should save.
            var heroDefinitions = HeroManager.GetHeroDefinitions();
            if (heroDefinitions == null || heroDefinitions.Count == 0)
            {
                // Without definitions nothing can be checked, so this is logged and reported as no
                // change.
                Debug.LogWarning("ACCOUNT_DATA : No hero definitions available while validating player decks");
                return false;
            }

            var deckModified = false;

            foreach (var heroDefinition in heroDefinitions.Values)
            {
                if (heroDefinition == null)
                    continue;

                // Matched by the name "default" under the hero, so a deck renamed away from it is
                // treated as missing and a new default is created.
                if (GetPlayerDeck(DefaultDeckName, heroDefinition.HeroId) != null)
                    continue;

                _playerDecks.Add(CreateDefaultPlayerDeck(heroDefinition));
                deckModified = true;
            }

            return deckModified;
        }

        private static PlayerDeck CreateDefaultPlayerDeck(HeroDefinition heroDefinition)
        {
            var sizeLimits = DeckSizeLimits.Resolve(heroDefinition.HeroId);

            // Starts from an empty card list and lets the auto-completion logic fill it from the
            // hero's available cards up to the minimum size, within the hero's minimum and maximum
            // limits.
            var deckCards = PlayerDeckAutoCompletionLogic.CompleteToMinDeckSize(
                new List<CardId>(),
                CardCollection.GetAvailableCards(heroDefinition.HeroId),
                sizeLimits.Min,
                sizeLimits.Max);

            return new PlayerDeck($"{heroDefinition.HeroId}_{DefaultDeckName}", heroDefinition.HeroId, deckCards);
        }
    }
}
