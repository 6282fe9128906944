/*
 * Runs a market whose stock is rolled from a loot table at the guild level and refreshed on a
 * schedule measured in the account's play time. Time is cut into windows of Interval seconds
 * counted from an anchor; a stock belongs to the window it was rolled in and is stale once the
 * current window differs. EnsureStock rerolls a stale or missing stock when the section opens,
 * Update rerolls it live while the section stays open, and MarkStockSeen may push the anchor
 * forward once per stock. Buying and selling move items between the stock container and the guild
 * vault, undoing every step on failure, and each change is saved.
 */
using System;
using System.Collections.Generic;
using Enums;
using Guild;
using Inventory;
using Loot;
using Managers;
using Player;
using Sound;
using UI.Dialogs;
using UnityEngine;

namespace Market
{
    public class MarketManager : MonoBehaviour
    {
        /// <summary>
        /// Key under which the stock container's slots are saved to and loaded from AccountData.
        /// </summary>
        public const string StockInventoryKey = "MarketStock";

        [Header("References")]
        [SerializeField] private MarketInventoryController _stockInventoryController;
        [SerializeField] private ItemRegistry _itemRegistry;

        [Tooltip("Rolled once per restock with the guild level as its level input. Missing, the stock is empty and an error is logged.")]
        [SerializeField] private LootTable _stockLootTable;

        [Tooltip("Debug only: how many seconds a forced restock leaves on the stock it rolls. 0, or more than the interval, means a whole window. Nothing but Force restock reads this.")]
        [SerializeField] private float _forcedRestockRemainingSeconds;

        [Header("Restock")]
        [Tooltip("Real, running-game seconds between restocks - the length of one restock window. The schedule does not advance while the game is closed, because the account's play clock does not.")]
        [SerializeField] private float _restockIntervalSeconds = 300f;

        [Tooltip("The least time left on a stock the player is seeing for the first time. Below it, the schedule is shifted forward so this much remains - once per stock. Clamped to the interval.")]
        [SerializeField] private float _minimumFirstSightSeconds = 60f;

        [Header("Feedback")]
        [SerializeField] private SoundCue _transactionCompletedCue;

        [Tooltip("What the market's prices are counted in. Shown beside a total in the quantity dialog.")]
        [SerializeField] private Sprite _currencyIcon;

        /// <summary>
        /// Buy and sell prices by item id for every priced registry item, not just the stocked
        /// ones, so vault items can be sold even when the stock never held them. Refilled by
        /// RollPrices on each restock and by OnAccountDataLoaded.
        /// </summary>
        private readonly Dictionary<ItemId, MarketPriceEntry> _prices = new Dictionary<ItemId, MarketPriceEntry>();
        /// <summary>
        /// Set once a stock has been rolled or loaded; while false, RemainingRestockSeconds reports
        /// 0 and EnsureStock always rolls.
        /// </summary>
        private bool _hasStock;

        private double _anchorPlayTime;    //Where the live schedule's clock started.
        /// <summary>
        /// False until a first roll, a forced restock or a save with an anchor; WindowAt and
        /// WindowEnd give no meaningful result until it is set.
        /// </summary>
        private bool _hasAnchor;
        private long _stockWindowIndex;    //The window the current stock was rolled at, against the account anchor.
        /// <summary>
        /// Whether MarkStockSeen has already applied its first-sight hold to this stock; every roll
        /// resets it, and a live roll sets it to true.
        /// </summary>
        private bool _stockSeen;
        /// <summary>
        /// Set by the section controller; Update rerolls live only while this is true.
        /// </summary>
        private bool _sectionIsOpen;

        public ItemContainer StockContainer
        {
            get
            {
                if (_stockInventoryController == null)
                {
                    return null;
                }

                return _stockInventoryController.ItemContainer;
            }
        }

        public bool HasStock => _hasStock;

        public float RestockIntervalSeconds => _restockIntervalSeconds;

        /// <summary>
        /// Time to the end of the window containing now, not of the stock's own window. Example:
        /// anchor 1000, interval 300, play time 1650 gives window 2, which ends at 1900, so 250 is
        /// returned.
        /// </summary>
        public float RemainingRestockSeconds
        {
            get
            {
                if (!_hasStock || !_hasAnchor)
                {
                    return 0f;
                }

                double playTime = PlayTimeNow;
                return (float)Math.Max(0.0, WindowEnd(WindowAt(playTime)) - playTime);
            }
        }

        /// <summary>
        /// Account play time in seconds; 0 when there is no game context or account data, so a
        /// first roll made then anchors at time 0.
        /// </summary>
        private static double PlayTimeNow =>
            GlobalManager.GameContext != null && GlobalManager.GameContext.AccountData != null
                ? GlobalManager.GameContext.AccountData.PlayTimeSeconds
                : 0.0;

        /// <summary>
        /// Floored at 1 second so the division in WindowAt never divides by zero or by a negative
        /// length.
        /// </summary>
        private double Interval => Mathf.Max(1f, _restockIntervalSeconds);

        /// <summary>
        /// Clamped so the hold can never ask for more time than one window holds.
        /// </summary>
        private double MinimumFirstSight => Mathf.Clamp(_minimumFirstSightSeconds, 0f, _restockIntervalSeconds);

        /// <summary>
        /// Math.Floor puts a time before the anchor into a negative window instead of window 0.
        /// </summary>
        private long WindowAt(double playTime)
        {
            return (long)Math.Floor((playTime - _anchorPlayTime) / Interval);
        }

        private double WindowEnd(long window)
        {
            return _anchorPlayTime + (window + 1) * Interval;
        }

        /// <summary>
        /// True once the clock has left the window the stock was rolled in.
        /// </summary>
        private bool StockWindowHasPassed => _hasStock && _hasAnchor && WindowAt(PlayTimeNow) != _stockWindowIndex;

        public Sprite CurrencyIcon => _currencyIcon;

        public event Action OnStockChanged;

        /// <summary>
        /// Subscribes to the static account events so loads and saves reach this manager; OnDestroy
        /// removes both handlers so a destroyed manager is never called.
        /// </summary>
        private void Awake()
        {
            AccountData.OnLoaded += OnAccountDataLoaded;
            AccountData.OnBeforeSave += OnAccountDataBeforeSave;
        }

        private void OnDestroy()
        {
            AccountData.OnLoaded -= OnAccountDataLoaded;
            AccountData.OnBeforeSave -= OnAccountDataBeforeSave;
        }

        /// <summary>
        /// While the section is closed a stale stock is left alone; EnsureStock replaces it the
        /// next time the section opens.
        /// </summary>
        private void Update()
        {
            if (!_sectionIsOpen || !StockWindowHasPassed)
            {
                return;
            }

            RestockLive();
        }

        public void SetSectionOpen(bool isOpen)
        {
            _sectionIsOpen = isOpen;
        }

        /// <summary>
        /// Any open quantity dialog is withdrawn first, since the slot it was opened on is about to
        /// be cleared. The new stock is rolled as already seen, because the player watches it
        /// appear, so it gets no first-sight hold.
        /// </summary>
        private void RestockLive()
        {
            QuantityDialogController quantityDialog = GlobalManager.Instance != null ? GlobalManager.QuantityDialogController : null;
            if (quantityDialog != null)
            {
                quantityDialog.Withdraw();
            }

            Debug.Log("MARKET : Restock window ended with the market open - rerolling now.", this);
            GenerateStock(true);
        }

        /// <summary>
        /// Fails for null, unpriced items and items with no entry in _prices; unitPrice is then 0.
        /// </summary>
        public bool TryGetBuyPrice(ItemDefinition definition, out int unitPrice)
        {
            unitPrice = 0;

            if (definition == null || !definition.IsPriced || !_prices.TryGetValue(definition.Id, out MarketPriceEntry entry))
            {
                return false;
            }

            unitPrice = entry.BuyPrice;
            return true;
        }

        /// <summary>
        /// Same checks as TryGetBuyPrice, returning the sell side of the entry.
        /// </summary>
        public bool TryGetSellPrice(ItemDefinition definition, out int unitPrice)
        {
            unitPrice = 0;

            if (definition == null || !definition.IsPriced || !_prices.TryGetValue(definition.Id, out MarketPriceEntry entry))
            {
                return false;
            }

            unitPrice = entry.SellPrice;
            return true;
        }

        /// <summary>
        /// Calling it again within the same window does nothing; it rolls only when there is no
        /// stock, no anchor, or the stock's window has passed.
        /// </summary>
        public void EnsureStock()
        {
            if (_hasStock && _hasAnchor && !StockWindowHasPassed)
            {
                return;
            }

            GenerateStock();
        }

        /// <summary>
        /// Applied once per stock. Example: interval 300, minimum 60, 20 seconds left: the anchor
        /// moves 40 seconds later, so the window now ends 60 seconds from now; elapsed time drops
        /// from 280 to 240, so the window index and the stock stay the same. Every later window
        /// shifts by 40 seconds too. Saves at once so the hold survives a restart.
        /// </summary>
        public void MarkStockSeen()
        {
            if (!_hasStock || !_hasAnchor || _stockSeen)
            {
                return;
            }

            float remaining = RemainingRestockSeconds;
            double minimumFirstSight = MinimumFirstSight;
            if (remaining < minimumFirstSight)
            {
                _anchorPlayTime += minimumFirstSight - remaining;
                Debug.Log($"MARKET : First sight of this stock with {remaining:0}s left - held to {minimumFirstSight:0}s.", this);
            }

            _stockSeen = true;
            SaveNow();
        }

        /// <summary>
        /// Context-menu restock. With 100 seconds requested and interval 300, the anchor is placed
        /// 200 seconds before now, so the roll lands in window 0 with 100 seconds left. The stock
        /// is rolled unseen, so MarkStockSeen can still extend it.
        /// </summary>
        [ContextMenu("Debug : Force restock")]
        public void ForceRegenerateStock()
        {
            if (!Application.isPlaying)
            {
                Debug.LogWarning("MARKET : Force restock needs play mode - the stock container has no slots until Awake.", this);
                return;
            }

            double remainingSeconds = _forcedRestockRemainingSeconds > 0f
                ? Math.Min(_forcedRestockRemainingSeconds, Interval)
                : Interval;
            _anchorPlayTime = PlayTimeNow - (Interval - remainingSeconds);
            _hasAnchor = true;
            Debug.Log($"MARKET : Forcing a restock, re-anchoring the schedule to leave {remainingSeconds:0}s.", this);
            GenerateStock();
        }

        /// <summary>
        /// Clears the stock, fills it from the loot table, rerolls every price, stamps the current
        /// window and saves; OnStockChanged fires last. The anchor is set here only when none
        /// exists, so a normal restock keeps the schedule's phase and a forced restock keeps the
        /// anchor it just placed.
        /// </summary>
        private void GenerateStock(bool markSeen = false)
        {
            ItemContainer stockContainer = StockContainer;
            if (stockContainer == null)
            {
                Debug.LogError("MARKET : Cannot generate a stock, no stock inventory controller or container wired.", this);
                return;
            }

            AccountData accountData = GlobalManager.GameContext != null ? GlobalManager.GameContext.AccountData : null;
            // Without account data the roll uses guild level 1.
            int guildLevel = accountData != null ? accountData.GuildLevel : 1;

            // Cleared before the roll, so a missing loot table leaves an empty stock rather than
            // the old one.
            stockContainer.Clear();
            List<LootLeafData> leaves = null;
            if (_stockLootTable == null)
            {
                Debug.LogError("MARKET : No stock loot table wired - the stock is empty until one is assigned.", this);
            }
            else
            {
                leaves = _stockLootTable.GetLoot(guildLevel);
            }

            if (leaves != null)
            {
                // Shuffles a local copy, leaving the list GetLoot returned in its order; the
                // shuffled order decides slot order and which leaves are dropped if the container
                // fills.
                leaves = new List<LootLeafData>(leaves);
                Shuffle(leaves);
                foreach (LootLeafData leaf in leaves)
                {
                    if (leaf == null)
                    {
                        continue;
                    }

                    ItemDefinition definition = ResolveLeaf(leaf);
                    if (definition == null)
                    {
                        string named = leaf.IsItem ? leaf.ItemId.ToString() : leaf.ResourceType.ToString();
                        Debug.LogWarning($"MARKET : Stock roll names {named}, which the registry does not know - skipped.", this);
                        continue;
                    }
                    if (!definition.IsPriced)
                    {
                        Debug.LogWarning($"MARKET : Stock roll names {definition.name}, which is not priced - skipped.", this);
                        continue;
                    }

                    // A leaf that rolls zero or less adds nothing.
                    int amount = leaf.CalculateAmount(guildLevel);
                    if (amount <= 0)
                    {
                        continue;
                    }

                    // AddItem returns what did not fit; that part is discarded.
                    int leftover = stockContainer.AddItem(new ItemStack(definition, amount));
                    if (leftover > 0)
                    {
                        Debug.LogWarning($"MARKET : {leftover} of {definition.name} did not fit the stock and was dropped.", this);
                    }
                }
            }

            // Prices are rolled even when the loot roll produced nothing, so selling still works
            // against an empty stock.
            RollPrices();

            double playTime = PlayTimeNow;
            if (!_hasAnchor)
            {
                _anchorPlayTime = playTime;
                _hasAnchor = true;
            }
            // Stamped after the anchor is settled, so the stock belongs to the window holding now.
            _stockWindowIndex = WindowAt(playTime);
            _stockSeen = markSeen;
            _hasStock = true;

            Debug.Log($"MARKET : Stock generated at guild level {guildLevel}, {_prices.Count} priced item(s), restock in {RemainingRestockSeconds:0}s.", this);
            SaveNow();
            OnStockChanged?.Invoke();
        }

        /// <summary>
        /// Fisher-Yates shuffle; the int overload of Random.Range excludes its upper bound, so i +
        /// 1 lets an element stay in place.
        /// </summary>
        private static void Shuffle(List<LootLeafData> leaves)
        {
            for (int i = leaves.Count - 1; i > 0; i--)
            {
                int j = UnityEngine.Random.Range(0, i + 1);
                (leaves[i], leaves[j]) = (leaves[j], leaves[i]);
            }
        }

        /// <summary>
        /// Item leaves and resource leaves use different registry lookups; a miss in either returns
        /// null, which GenerateStock logs and skips.
        /// </summary>
        private ItemDefinition ResolveLeaf(LootLeafData leaf)
        {
            if (_itemRegistry == null)
            {
                Debug.LogError("MARKET : No item registry wired, cannot resolve the stock roll.", this);
                return null;
            }

            return leaf.IsItem
                ? _itemRegistry.TryGetItemDefinition(leaf.ItemId, out ItemDefinition item) ? item : null
                : _itemRegistry.TryGetItemDefinition(leaf.ResourceType, out ItemDefinition resource) ? resource : null;
        }

        /// <summary>
        /// Rolls a fresh buy price for each priced registry item and derives its sell price from
        /// that roll, so both sides move together. A later definition with an id already priced is
        /// skipped, so the first one wins. With no registry the table stays empty and every trade
        /// is refused as unpriced.
        /// </summary>
        private void RollPrices()
        {
            _prices.Clear();

            if (_itemRegistry == null)
            {
                return;
            }

            foreach (ItemDefinition definition in _itemRegistry.Items)
            {
                if (definition == null || !definition.IsPriced || _prices.ContainsKey(definition.Id))
                {
                    continue;
                }

                int buyPrice = MarketPricing.RollBuyPrice(definition);
                _prices.Add(definition.Id, new MarketPriceEntry
                {
                    ItemId = definition.Id,
                    BuyPrice = buyPrice,
                    SellPrice = MarketPricing.SellPriceFor(buyPrice, definition),
                });
            }
        }

        /// <summary>
        /// Checks run before anything moves: slot, quantity, price, gold, vault room. Gold is spent
        /// before the vault check and refunded if the vault cannot fit the items. If the vault
        /// still takes fewer than were removed, the landed part is pulled back out, the whole
        /// amount returns to the stock and the gold is refunded, so a refusal leaves both
        /// containers and the balance as they were.
        /// </summary>
        public MarketTradeResult TryBuy(int stockSlotIndex, int quantity)
        {
            ItemContainer stock = StockContainer;
            GuildLogic guild = GlobalManager.GuildLogic;
            ItemContainer vault = guild != null ? guild.VaultItemContainer : null;
            if (stock == null || vault == null || quantity <= 0 || stockSlotIndex < 0 || stockSlotIndex >= stock.SlotCount)
            {
                // A missing container, a bad index and a non-positive quantity are all reported as
                // an empty slot.
                return Refuse(MarketTradeResult.EMPTY_SLOT, $"buy from stock slot {stockSlotIndex}");
            }

            ItemSlot slot = stock.GetSlot(stockSlotIndex);
            if (slot.IsEmpty)
            {
                return Refuse(MarketTradeResult.EMPTY_SLOT, $"buy from stock slot {stockSlotIndex}");
            }

            ItemDefinition definition = slot.Stack.definition;
            if (slot.Stack.quantity < quantity)
            {
                return Refuse(MarketTradeResult.INSUFFICIENT_QUANTITY, $"buy {quantity} {definition.name}, slot holds {slot.Stack.quantity}");
            }

            if (!TryGetBuyPrice(definition, out int unitPrice))
            {
                return Refuse(MarketTradeResult.UNPRICED_ITEM, $"buy {definition.name}");
            }

            // Example: 3 items at 40 each cost 120.
            int total = unitPrice * quantity;

            // The balance is checked first, and a false result from SpendGold is still treated as
            // too little gold.
            if (guild.GetResourceAmount(GuildResourceTypeEnum.GOLD) < total || !guild.SpendGold(total))
            {
                return Refuse(MarketTradeResult.INSUFFICIENT_GOLD, $"buy {quantity} {definition.name} for {total}");
            }

            if (!vault.CanFit(definition, quantity))
            {
                guild.AddGold(total);
                return Refuse(MarketTradeResult.NO_ROOM_IN_VAULT, $"buy {quantity} {definition.name}");
            }

            int taken = stock.RemoveAt(stockSlotIndex, quantity);
            int leftover = vault.AddItem(new ItemStack(definition, taken));
            if (leftover > 0)
            {
                int landed = taken - leftover;
                if (landed > 0)
                {
                    vault.RemoveItem(definition, landed);
                }
                stock.AddItem(new ItemStack(definition, taken));
                guild.AddGold(total);
                return Refuse(MarketTradeResult.ROLLED_BACK, $"buy {quantity} {definition.name}, {leftover} did not land in the vault");
            }

            Debug.Log($"MARKET : Bought {taken} {definition.name} for {total} gold.", this);
            Telemetry.TelemetryManager.RecordBuy(definition.Id, taken, unitPrice);
            CompleteTransaction();
            return MarketTradeResult.COMPLETED;
        }

        /// <summary>
        /// Gold takes room in the vault here, so the items are removed first and the gold fit is
        /// checked against the freed space. Every later failure puts the removed stack back, a
        /// partial gold credit is spent back, and items reach the stock only after the full credit
        /// has landed; if the stock takes fewer, the landed part and the gold are both taken back.
        /// </summary>
        public MarketTradeResult TrySell(int vaultSlotIndex, int quantity)
        {
            GuildLogic guild = GlobalManager.GuildLogic;
            ItemContainer vault = guild != null ? guild.VaultItemContainer : null;
            if (vault == null || quantity <= 0 || vaultSlotIndex < 0 || vaultSlotIndex >= vault.SlotCount)
            {
                return Refuse(MarketTradeResult.EMPTY_SLOT, $"sell from vault slot {vaultSlotIndex}");
            }

            ItemSlot slot = vault.GetSlot(vaultSlotIndex);
            if (slot.IsEmpty)
            {
                return Refuse(MarketTradeResult.EMPTY_SLOT, $"sell from vault slot {vaultSlotIndex}");
            }

            ItemDefinition definition = slot.Stack.definition;
            if (slot.Stack.quantity < quantity)
            {
                return Refuse(MarketTradeResult.INSUFFICIENT_QUANTITY, $"sell {quantity} {definition.name}, slot holds {slot.Stack.quantity}");
            }

            if (!TryGetSellPrice(definition, out int unitPrice))
            {
                return Refuse(MarketTradeResult.UNPRICED_ITEM, $"sell {definition.name}");
            }

            // Resolved before anything moves, since the gold has to be fitted into the vault as an
            // item.
            ItemDefinition goldDefinition = ResolveGoldDefinition();
            if (goldDefinition == null)
            {
                return Refuse(MarketTradeResult.GOLD_DID_NOT_FIT, $"sell {definition.name}, gold item unknown to the registry");
            }

            int total = unitPrice * quantity;

            ItemContainer stock = StockContainer;
            if (stock == null || !stock.CanFit(definition, quantity))
            {
                return Refuse(MarketTradeResult.NO_ROOM_IN_STOCK, $"sell {quantity} {definition.name}");
            }

            // The bound flag is read before RemoveAt and kept on the stack that returns to the
            // vault on any refusal.
            bool wasBound = slot.Stack.boundToRun;
            int removed = vault.RemoveAt(vaultSlotIndex, quantity);
            ItemStack parked = new ItemStack(definition, removed) { boundToRun = wasBound };

            if (!vault.CanFit(goldDefinition, total))
            {
                vault.AddItem(parked);
                return Refuse(MarketTradeResult.GOLD_DID_NOT_FIT, $"sell {quantity} {definition.name} for {total}");
            }

            // The credit is measured from the balance before and after; anything short of total is
            // spent back before refusing.
            int goldBefore = guild.GetResourceAmount(GuildResourceTypeEnum.GOLD);
            guild.AddGold(total);
            int goldAdded = guild.GetResourceAmount(GuildResourceTypeEnum.GOLD) - goldBefore;
            if (goldAdded != total)
            {
                if (goldAdded > 0)
                {
                    guild.SpendGold(goldAdded);
                }
                vault.AddItem(parked);
                return Refuse(MarketTradeResult.GOLD_DID_NOT_FIT, $"sell {quantity} {definition.name}, {goldAdded} of {total} gold landed");
            }

            int leftover = stock.AddItem(new ItemStack(definition, removed));
            if (leftover > 0)
            {
                int landed = removed - leftover;
                if (landed > 0)
                {
                    stock.RemoveItem(definition, landed);
                }
                guild.SpendGold(total);
                vault.AddItem(parked);
                return Refuse(MarketTradeResult.ROLLED_BACK, $"sell {quantity} {definition.name}, {leftover} did not land in the stock");
            }

            Debug.Log($"MARKET : Sold {removed} {definition.name} for {total} gold, into the stock.", this);
            Telemetry.TelemetryManager.RecordSell(definition.Id, removed, unitPrice);
            CompleteTransaction();
            return MarketTradeResult.COMPLETED;
        }

        private ItemDefinition ResolveGoldDefinition()
        {
            if (_itemRegistry != null && _itemRegistry.TryGetItemDefinition(ItemId.ITEM_GOLD_COIN, out ItemDefinition gold))
            {
                return gold;
            }

            Debug.LogError("MARKET : The item registry has no gold coin definition.", this);
            return null;
        }

        /// <summary>
        /// Logs the refused action and hands the result back, so each refusal path is a single
        /// return.
        /// </summary>
        private MarketTradeResult Refuse(MarketTradeResult result, string what)
        {
            Debug.Log($"MARKET : Refused {what} - {result}.", this);
            return result;
        }

        /// <summary>
        /// Runs only after a completed trade: saves, plays the cue, then notifies listeners so
        /// views redraw the changed stock.
        /// </summary>
        private void CompleteTransaction()
        {
            SaveNow();
            SoundPlayer.Play(_transactionCompletedCue, this);
            OnStockChanged?.Invoke();
        }

        /// <summary>
        /// Restores schedule, prices and stock from the save, treating a missing MarketSave as no
        /// stock. Saved price entries are copied into new objects, and duplicate ids keep the first
        /// entry. The stock inventory is read only when the save says a stock exists; otherwise the
        /// container is cleared so nothing from before the load remains.
        /// </summary>
        private void OnAccountDataLoaded()
        {
            AccountData accountData = GlobalManager.GameContext.AccountData;
            MarketSave saved = accountData.Market;

            _prices.Clear();
            _hasStock = saved != null && saved.HasStock;

            _hasAnchor = saved != null && saved.HasGenerationAnchor;
            _anchorPlayTime = saved != null ? saved.GenerationAnchorPlayTime : 0.0;
            _stockWindowIndex = saved != null ? saved.StockWindowIndex : 0;

            _stockSeen = saved != null && saved.StockSeen;

            // A save with stock but no anchor carries only RemainingSeconds; MigrateLegacyTimer
            // rebuilds the schedule from it.
            if (_hasStock && !_hasAnchor)
            {
                MigrateLegacyTimer(saved);
            }

            if (saved?.Prices != null)
            {
                foreach (MarketPriceEntry entry in saved.Prices)
                {
                    if (entry != null && !_prices.ContainsKey(entry.ItemId))
                    {
                        _prices.Add(entry.ItemId, new MarketPriceEntry { ItemId = entry.ItemId, BuyPrice = entry.BuyPrice, SellPrice = entry.SellPrice });
                    }
                }
            }

            if (_stockInventoryController == null)
            {
                return;
            }

            if (_hasStock)
            {
                accountData.LoadInventory(StockInventoryKey, _stockInventoryController);
            }
            else if (StockContainer != null)
            {
                StockContainer.Clear();
            }
        }

        /// <summary>
        /// Writes the market fields and the stock container into the account just before it is
        /// saved.
        /// </summary>
        private void OnAccountDataBeforeSave()
        {
            AccountData accountData = GlobalManager.GameContext.AccountData;
            accountData.SetMarket(BuildSave());
            if (_stockInventoryController != null)
            {
                accountData.SaveInventory(StockInventoryKey, _stockInventoryController);
            }
        }

        /// <summary>
        /// Builds an anchor that reproduces the saved remaining time. Example: interval 300 and 120
        /// saved seconds put the anchor 180 seconds before now, in window 0, ending 120 seconds
        /// from now. With nothing left, the stock is stamped one window behind, so
        /// StockWindowHasPassed is true and the next EnsureStock rerolls. The stock counts as seen,
        /// so no first-sight hold is added.
        /// </summary>
        private void MigrateLegacyTimer(MarketSave save)
        {
            double playTime = PlayTimeNow;
            float remaining = Mathf.Clamp(save != null ? save.RemainingSeconds : 0f, 0f, _restockIntervalSeconds);
            _hasAnchor = true;
            _stockSeen = true;
            if (remaining <= 0f)
            {
                _anchorPlayTime = playTime;
                _stockWindowIndex = WindowAt(playTime) - 1;
            }
            else
            {
                _anchorPlayTime = playTime - (Interval - remaining);
                _stockWindowIndex = WindowAt(playTime);
            }
            Debug.Log($"MARKET : Migrated a market save written before the restock schedule, {remaining:0}s remaining.", this);
        }

        /// <summary>
        /// Copies each price entry so the save shares no objects with the live table.
        /// RemainingSeconds is the field MigrateLegacyTimer reads when a save has no anchor.
        /// </summary>
        private MarketSave BuildSave()
        {
            List<MarketPriceEntry> prices = new List<MarketPriceEntry>(_prices.Count);
            foreach (MarketPriceEntry entry in _prices.Values)
            {
                prices.Add(new MarketPriceEntry { ItemId = entry.ItemId, BuyPrice = entry.BuyPrice, SellPrice = entry.SellPrice });
            }

            return new MarketSave
            {
                HasStock = _hasStock,
                GenerationAnchorPlayTime = _anchorPlayTime,
                HasGenerationAnchor = _hasAnchor,
                StockWindowIndex = _stockWindowIndex,
                StockSeen = _stockSeen,
                RemainingSeconds = RemainingRestockSeconds,
                Prices = prices
            };
        }

        /// <summary>
        /// Without account data the change stays in memory and a warning is logged.
        /// </summary>
        private void SaveNow()
        {
            AccountData accountData = GlobalManager.GameContext != null ? GlobalManager.GameContext.AccountData : null;
            if (accountData == null)
            {
                Debug.LogWarning("MARKET : No account data to save the market into.", this);
                return;
            }

            accountData.Save();
        }
    }
}
