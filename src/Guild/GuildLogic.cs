using System;
using System.Collections.Generic;
using Enums;
using Events;
using Inventory;
using Managers;
using Player;
using Telemetry;
using UnityEngine;

namespace Guild
{
    public class GuildLogic : MonoBehaviour
    {
        public const string VaultInventoryKey = "GuildVault";
        
        [SerializeField]
        GuildExperienceTable _xpTable;

        // Vault container inventory controller
        [SerializeField]
        GuildVaultInventoryController _vaultInventoryController;

        // Guild portal container inventory controller
        [SerializeField] 
        GuildPortalInventoryController _portalInventoryController;

        /// <summary>
        /// The persistent backpack loaded before a run and handed to the run when it starts.
        /// </summary>
        [SerializeField]
        GuildMissionBackpackInventoryController _missionBackpackInventoryController;

        /// <summary>
        /// Only gold and crystals map to vault items; any other resource type is logged and refused
        /// by the resource API.
        /// </summary>
        private static readonly Dictionary<GuildResourceTypeEnum, ItemId> ResourceItemIds = new()
        {
            { GuildResourceTypeEnum.GOLD, ItemId.ITEM_GOLD_COIN },
            { GuildResourceTypeEnum.CRYSTALS, ItemId.ITEM_RED_CRYSTALS },
        };
        
        /// <summary>
        /// Lifetime XP is measured from this level, so the cumulative total at level 1 is
        /// subtracted out.
        /// </summary>
        private const int StartingGuildLevel = 1;

        public GuildExperienceTable GuildExperienceTable => _xpTable;
        public ItemContainer VaultItemContainer => _vaultInventoryController.ItemContainer;
        public GuildMissionBackpackInventoryController MissionBackpack => _missionBackpackInventoryController;

        /// <summary>
        /// Subscriptions are made in Awake and removed in OnDestroy so a destroyed instance never
        /// receives account or localization events.
        /// </summary>
        void Awake()
        {
            GameEventDispatcher.OnLocalizationLoaded += OnLocalizationLoaded;
            AccountData.OnLoaded += OnAccountDataLoaded;
            AccountData.OnBeforeSave += OnAccountDataBeforeSave;
        }

        void OnDestroy()
        {
            GameEventDispatcher.OnLocalizationLoaded -= OnLocalizationLoaded;
            AccountData.OnLoaded -= OnAccountDataLoaded;
            AccountData.OnBeforeSave -= OnAccountDataBeforeSave;
        }

        private void OnAccountDataLoaded()
        {
            AccountData accountData = GlobalManager.GameContext.AccountData;

            if (_vaultInventoryController != null)
            {
                accountData.LoadInventory(VaultInventoryKey, _vaultInventoryController);
            }

            if (_portalInventoryController != null)
            {
                accountData.LoadInventory("GuildPortal", _portalInventoryController);
            }

            if (_missionBackpackInventoryController != null)
            {
                accountData.LoadInventory(GuildMissionBackpackInventoryController.AccountDataKey,
                    _missionBackpackInventoryController);
            }

            // A profile without a seeded spendable XP balance starts with one equal to the
            // account's lifetime XP, so existing players keep everything they once earned.
            SeedSpendableXp(accountData);

            // The localizer loads independently from AccountData, so it may not be ready yet -
            // e.g. on the very first account creation. In that case OnLocalizationLoaded refreshes
            // the guild level/XP once the tables arrive.
            if (GlobalManager.LocalizationManager != null && GlobalManager.LocalizationManager.TablesLoaded)
            {
                // Levelling runs only once localization tables are ready; otherwise
                // OnLocalizationLoaded performs it later. Both paths check the other's readiness,
                // so at least one of them applies it.
                UpdateGuildLevelState();
            }
        }

        // Runs once per account, and only on the global guild logic.
        private void SeedSpendableXp(AccountData accountData)
        {
            // The seeded flag makes this one-time per account, and the GlobalManager check stops
            // any second GuildLogic instance from seeding.
            if (accountData.SpendableXpSeeded || GlobalManager.GuildLogic != this)
            {
                return;
            }

            // Read before SeedSpendableXp so the balance equals level progress plus current XP at
            // load time.
            int lifetimeXp = LifetimeExperience;
            accountData.SeedSpendableXp(lifetimeXp);
            TelemetryManager.RecordPxSeeded(lifetimeXp);
            Debug.Log($"[GuildLogic] Seeded the spendable XP balance with the account's lifetime XP: {lifetimeXp}");
        }

        /// <summary>
        /// Lifetime XP = total XP of the current level above the starting level, plus the XP on the way to the next one.
        /// </summary>
        public int LifetimeExperience
        {
            get
            {
                AccountData accountData = GlobalManager.GameContext.AccountData;
                if (accountData == null || _xpTable == null)
                {
                    return 0;
                }

                // e.g. at guild level 5 the totals are level5 - level1: the XP needed to climb
                // from the starting level to the current one.
                int levelXp = _xpTable.TotalExperienceForLevel(accountData.GuildLevel)
                              - _xpTable.TotalExperienceForLevel(StartingGuildLevel);
                // Clamped so a level below the starting one never yields negative lifetime XP.
                // Example: totals 250 at level 5 and 0 at level 1 with 40 current XP gives 290.
                return Mathf.Max(0, levelXp) + accountData.Xp;
            }
        }

        /// <summary>
        /// Mirrors OnAccountDataLoaded key for key; a renamed key would orphan saved data.
        /// </summary>
        private void OnAccountDataBeforeSave()
        {
            AccountData accountData = GlobalManager.GameContext.AccountData;

            if (_vaultInventoryController != null)
            {
                accountData.SaveInventory(VaultInventoryKey, _vaultInventoryController);
            }

            if (_portalInventoryController != null)
            {
                accountData.SaveInventory("GuildPortal", _portalInventoryController);
            }

            if (_missionBackpackInventoryController != null)
            {
                accountData.SaveInventory(GuildMissionBackpackInventoryController.AccountDataKey,
                    _missionBackpackInventoryController);
            }
        }

        private void OnLocalizationLoaded(LocalizationLoadedEvent eventData)
        {
            if (GlobalManager.GameContext.AccountData.IsLoaded)
            {
                UpdateGuildLevelState();
            }
        }

        public void UpdateGuildLevelState()
        {
            AccountData accountData = GlobalManager.GameContext.AccountData;
            int previousLevel = accountData.GuildLevel;

            // Re-runs levelling on the stored level and XP, so XP accumulated in AccountData is
            // converted into levels here.
            GuildState updatedState = AddExperience(previousLevel, accountData.Xp);
            Debug.Log($"[GuildLogic] UpdateGuildLevelState: Level {previousLevel} -> {updatedState.Level}, Xp: {accountData.Xp} -> {updatedState.CurrentXp}");

            accountData.SetGuildLevel(updatedState.Level);
            accountData.SetXp(updatedState.CurrentXp);

            // Announce only when the level actually went up
            if (previousLevel < updatedState.Level)
            {
                GameEventDispatcher.InvokeOnGuildLevelUp(new GuildLevelUpEvent(updatedState.Level));
            }
        }

        // ---- Resource convenience API (routed through the vault) ----

        public int GetResourceAmount(GuildResourceTypeEnum resourceType)
        {
            if (!ResourceItemIds.TryGetValue(resourceType, out ItemId itemId))
            {
                Debug.LogError($"[GuildLogic] GetResourceAmount: Unsupported resource type {resourceType}");
                return 0;
            }

            return _vaultInventoryController.GetAvailableQuantity(itemId);
        }

        public bool SpendResource(GuildResourceTypeEnum resourceType, int amount)
        {
            if (!ResourceItemIds.TryGetValue(resourceType, out ItemId itemId))
            {
                Debug.LogError($"[GuildLogic] SpendResource: Unsupported resource type {resourceType}");
                return false;
            }

            return _vaultInventoryController.TrySpend(itemId, amount);
        }

        public bool AddResource(GuildResourceTypeEnum resourceType, int amount)
        {
            if (!ResourceItemIds.TryGetValue(resourceType, out ItemId itemId))
            {
                Debug.LogError($"[GuildLogic] AddResource: Unsupported resource type {resourceType}");
                return false;
            }

            return _vaultInventoryController.AddQuantity(itemId, amount);
        }

        public bool SpendGold(int amount)
        {
            return SpendResource(GuildResourceTypeEnum.GOLD, amount);
        }

        public bool AddGold(int amount)
        {
            return AddResource(GuildResourceTypeEnum.GOLD, amount);
        }

        // ---- Item convenience API ----

        /// <summary>
        /// True when the vault holds at least <paramref name="amount"/> of <paramref name="itemId"/>.
        ///
        /// ITEM_PRESTIGE_XP is the exception: it has no stack in any container - it is the account's
        /// spendable XP balance.
        /// </summary>
        public bool HasItem(ItemId itemId, int amount)
        {
            if (itemId == ItemId.ITEM_PRESTIGE_XP)
            {
                // Prestige XP has no vault stack; every read, spend and refund path for it goes to
                // AccountData instead.
                return GlobalManager.GameContext.AccountData.SpendableXp >= amount;
            }
            return _vaultInventoryController.HasQuantity(itemId, amount);
        }

        /// <summary>
        /// Spends from the vault. Spending ITEM_PRESTIGE_XP reduces the spendable balance only.
        /// </summary>
        public bool SpendItem(ItemId itemId, int amount)
        {
            if (itemId == ItemId.ITEM_PRESTIGE_XP)
            {
                return GlobalManager.GameContext.AccountData.TrySpendSpendableXp(amount);
            }
            return _vaultInventoryController.TrySpend(itemId, amount);
        }

        /// <summary>
        /// Gains an item into the vault. ITEM_PRESTIGE_XP is rejected: guild XP enters through
        /// AccountData.AddXp, never as an item stack.
        /// </summary>
        public bool AddItem(ItemId itemId, int amount)
        {
            if (itemId == ItemId.ITEM_PRESTIGE_XP)
            {
                // Rejected so XP cannot appear as a vault stack alongside the spendable balance.
                Debug.LogError($"[GuildLogic] AddItem: {amount} x {itemId} refused - XP is gained through AccountData.AddXp, never added as an item.");
                return false;
            }
            return _vaultInventoryController.AddQuantity(itemId, amount);
        }

        /// <summary>
        /// Gives a payment back after a failed transaction - XP included, back into the spendable balance.
        /// </summary>
        public bool RefundItem(ItemId itemId, int amount)
        {
            if (itemId == ItemId.ITEM_PRESTIGE_XP)
            {
                return GlobalManager.GameContext.AccountData.RefundSpendableXp(amount);
            }
            return _vaultInventoryController.AddQuantity(itemId, amount);
        }

        /// <summary>
        /// The vault's available quantity of <paramref name="itemId"/>; XP reads the spendable balance.
        /// </summary>
        public int GetItemQuantity(ItemId itemId)
        {
            if (itemId == ItemId.ITEM_PRESTIGE_XP)
            {
                return GlobalManager.GameContext.AccountData.SpendableXp;
            }
            return _vaultInventoryController.GetAvailableQuantity(itemId);
        }

        /// <summary>
        /// The vault's available quantity of <paramref name="gameEntityId"/>; XP reads the spendable balance.
        /// </summary>
        public int GetItemQuantity(GameEntityId gameEntityId)
        {
            if (gameEntityId == GameEntityId.PRESTIGE_XP)
            {
                return GlobalManager.GameContext.AccountData.SpendableXp;
            }
            return _vaultInventoryController.GetAvailableQuantity(gameEntityId);
        }

        /// <summary>
        /// The item definition the vault resolves for <paramref name="itemId"/>.
        /// </summary>
        public ItemDefinition ResolveItemDefinition(ItemId itemId)
        {
            return _vaultInventoryController.ResolveItemDefinition(itemId);
        }

        /// <summary>
        /// True when the vault can hold every entry at once.
        /// </summary>
        public bool CanVaultFitAll(IReadOnlyList<(ItemDefinition Definition, int Amount)> entries)
        {
            return VaultItemContainer != null && VaultItemContainer.CanFitAll(entries);
        }

        /// <summary>
        /// Grants every entry into the vault, all-or-nothing: when the whole batch does not fit,
        /// nothing is added. Rollbacks remove exactly what was added.
        /// </summary>
        public bool TryAddItemsToVault(IReadOnlyList<(ItemDefinition Definition, int Amount)> entries)
        {
            // An empty or null batch counts as a successful grant.
            if (entries == null || entries.Count == 0)
            {
                return true;
            }
            if (!CanVaultFitAll(entries))
            {
                return false;
            }

            List<(ItemDefinition Definition, int Amount)> addedSoFar = new List<(ItemDefinition, int)>();
            foreach ((ItemDefinition definition, int amount) in entries)
            {
                // Null definitions and non-positive amounts are skipped, not treated as failures.
                if (definition == null || amount <= 0)
                {
                    continue;
                }

                if (_vaultInventoryController.TryAddItem(definition.Id, amount))
                {
                    addedSoFar.Add((definition, amount));
                    continue;
                }

                Debug.LogError($"[GuildLogic] TryAddItemsToVault: {amount} x {definition.name} did not fit after the capacity check passed. Rolling back.");
                // Only entries already added are removed, restoring the vault to its state before
                // the call.
                foreach ((ItemDefinition rolledBack, int rolledBackAmount) in addedSoFar)
                {
                    VaultItemContainer.RemoveItem(rolledBack, rolledBackAmount);
                }
                return false;
            }

            return true;
        }

        public IReadOnlyList<ItemStack> MoveItemsToVault(ItemContainer source)
        {
            if (source == null)
            {
                Debug.LogError("[GuildLogic] MoveItemsToVault: Source ItemContainer is null.");
                return Array.Empty<ItemStack>();
            }

            // Snapshot first: adding/removing stacks while iterating would invalidate the loop.
            List<ItemStack> movedStacks = new List<ItemStack>();

            // Stacks whose definition lacks MoveToGuildVault stay in the source.
            for (int slotIndex = 0; slotIndex < source.SlotCount; slotIndex++)
            {
                ItemSlot slotInformation = source.GetSlot(slotIndex);
                if (slotInformation.IsEmpty)
                {
                    continue;
                }

                ItemDefinition definition = slotInformation.Stack.definition;
                if (!definition.MoveToGuildVault)
                {
                    continue;
                }

                movedStacks.Add(new ItemStack(definition, slotInformation.Stack.quantity));
            }

            List<ItemStack> actuallyMoved = new List<ItemStack>();
            foreach (ItemStack stack in movedStacks)
            {
                // Only what the vault took leaves the source; the overflow stays there and is not reported.
                int moved = stack.quantity - _vaultInventoryController.ItemContainer.AddItem(new ItemStack(stack.definition, stack.quantity));
                if (moved <= 0)
                {
                    continue;
                }
                source.RemoveItem(stack.definition, moved);
                actuallyMoved.Add(new ItemStack(stack.definition, moved));
            }

            return actuallyMoved;
        }

        public GuildState AddExperience(int currentLevel, int currentXp)
        {
            int newLevel = currentLevel;
            int newXp = currentXp;

            // Can climb several levels in one call. With next-level costs 100 then 150 and 260 XP,
            // the result is two levels up with 10 XP left.
            while (true)
            {
                int xpThresholdForNextLevel = _xpTable.ExperienceForNextLevelFromThis(newLevel);

                // No more levels available, or not enough XP to level up
                if (xpThresholdForNextLevel <= 0 || newXp < xpThresholdForNextLevel)
                {
                    break;
                }

                newXp -= xpThresholdForNextLevel;
                newLevel++;
            }

            return new GuildState
            {
                Level = newLevel,
                CurrentXp = newXp
            };
        }

    }
}
