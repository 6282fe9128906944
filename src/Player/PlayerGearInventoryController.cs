using System.Collections.Generic;
using Enums;
using GameEntities;
using Guild;
using Inventory;
using Managers;
using Stats;
using Stats.Modifier;
using UI.Inventory;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// The player's equipped artifacts. The gear container's contents belong to the account ('PlayerGear'). Entering a
    /// run checks that gear out to the run, and ending the run banks it again, sending what does not fit to the vault.
    ///
    /// Each equipped artifact is checked out by exactly one run ('GearCheckoutEntry'). Ending or releasing one run only
    /// affects that run's checkouts. Checkouts naming an item the gear record does not hold are dropped on load.
    ///
    /// Artifact bonuses are applied to the player's UnitStats and are counted per equipped stack.
    /// </summary>
    public class PlayerGearInventoryController : Inventory.InventoryControllerLogic, IInventorySlotLockProvider
    {
        /// <summary>
        /// Key for both the save and the load of the gear record; changing it leaves earlier saved
        /// gear unread.
        /// </summary>
        public const string AccountDataKey = "PlayerGear";

        /// <summary>
        /// What makes an item equippable here: the artifact tag. Gear slots accept artifacts only.
        /// </summary>
        public const Enums.ItemTagEnum GearItemTag = Enums.ItemTagEnum.ARTIFACT;

        /// <summary>'DungeonTag' of the run that checked the gear out, or null when no run is carrying it.</summary>
        string _runOwnerTag;
        PlayerInstance _playerInstance;
        /// <summary>
        /// Set only while RestoreFromSave runs, because the base restore can raise slot changes;
        /// reconciling once after the whole restore avoids adding and removing bonuses slot by
        /// slot.
        /// </summary>
        bool _restoring;

        /// <summary>
        /// Equipped stacks mapped to the modifiers their artifacts applied, so modifiers can be removed when a stack leaves.
        /// </summary>
        readonly Dictionary<ItemStack, List<StatsModifier>> _appliedModifiersByStack = new Dictionary<ItemStack, List<StatsModifier>>();

        /// <summary>
        /// What the account gear record says is equipped. Runs are seeded from this rather than from the live container.
        /// </summary>
        List<ItemStackSave> _accountGear = new List<ItemStackSave>();

        /// <summary>
        /// Which artifacts are checked out, and by which run. Loaded from the account and saved back to it.
        /// </summary>
        List<GearCheckoutEntry> _accountCheckouts = new List<GearCheckoutEntry>();

        /// <summary>
        /// An empty tag counts as no run, the same as null.
        /// </summary>
        public bool RunOwnsGear => !string.IsNullOrEmpty(_runOwnerTag);

        public string RunOwnerTag => _runOwnerTag;

        /// <summary>Fires when a slot may have become locked or unlocked - checkout, bank, wipe, swap.</summary>
        public event System.Action OnSlotLockChanged;

        /// <inheritdoc />
        protected override void Awake()
        {
            base.Awake();

            // Bonuses are applied once per stack, not per unit. A stack of 3 artifacts in one slot
            // would grant one set of bonuses, not three, so this container must hold one unit per
            // slot.
            if (_itemContainer != null && (_itemContainer.MaxStackOverride != 1 || _itemContainer.MultiStack))
            {
                Debug.LogWarning("PLAYER_GEAR : the gear container must be configured with max stack 1 and multi stack false - bonuses are counted per equipped stack.", _itemContainer);
            }

            // Subscribed in Awake rather than OnEnable, so load and save are handled even while
            // this component is disabled.
            AccountData.OnLoaded += OnAccountDataLoaded;
            AccountData.OnBeforeSave += OnAccountDataBeforeSave;
        }

        void OnDestroy()
        {
            AccountData.OnLoaded -= OnAccountDataLoaded;
            AccountData.OnBeforeSave -= OnAccountDataBeforeSave;
        }

        // Slot changes are only followed while enabled, and bonuses are reconciled again on enable.
        void OnEnable()
        {
            if (_itemContainer != null)
            {
                _itemContainer.OnSlotChanged += OnSlotChanged;
            }

            ReconcileBonuses();
        }

        void OnDisable()
        {
            if (_itemContainer != null)
            {
                _itemContainer.OnSlotChanged -= OnSlotChanged;
            }
        }

        /// <summary>
        /// Equips one unit of an artifact. Returns false when the item is not an artifact or there is no room.
        /// </summary>
        public bool TryEquip(ItemDefinition itemDefinition, bool boundToRun = false)
        {
            if (itemDefinition == null || _itemContainer == null)
            {
                return false;
            }

            // The tags are flags, so an item carrying the artifact tag along with others still
            // qualifies.
            if ((itemDefinition.Tags & GearItemTag) == 0)
            {
                Debug.Log($"PLAYER_GEAR : {itemDefinition.name} is not an artifact and cannot be equipped.", this);
                return false;
            }

            // One unit only, whatever the stack it left had: max stack is 1 on this container.
            if (!_itemContainer.CanFit(itemDefinition, 1))
            {
                Debug.Log($"PLAYER_GEAR : No room for {itemDefinition.name} - gear is full, or it is already equipped.", this);
                return false;
            }

            // The run-bound flag is passed in by the caller and carried on the new stack.
            var movedStack = new ItemStack(itemDefinition, 1) { boundToRun = boundToRun };
            int notMoved = _itemContainer.AddItem(movedStack);
            if (notMoved > 0)
            {
                // CanFit said it fit, so this is unexpected.
                Debug.LogWarning($"PLAYER_GEAR : Failed to equip {itemDefinition.name} after CanFit reported room.", this);
                return false;
            }

            // The artifact's bonuses are applied through the container's slot change subscription.

            return true;
        }

        /// <summary>
        /// Moves a gear slot's artifact to the given destination controller (backpack, vault, tab...). Returns false when
        /// the artifact is locked by a run, the slot is empty, or the destination has no room - nothing half-moves.
        /// Bonuses are reconciled through the container's own subscription, same as on equip.
        /// </summary>
        public bool TryUnequip(int slotIndex, InventoryControllerLogic destination)
        {
            if (_itemContainer == null || slotIndex < 0 || slotIndex >= _itemContainer.SlotCount)
            {
                return false;
            }

            var source = _itemContainer.GetSlot(slotIndex);
            if (source.IsEmpty)
            {
                return false;
            }

            var itemDefinition = source.Stack.definition;
            if (IsLocked(itemDefinition))
            {
                Debug.Log($"PLAYER_GEAR : {itemDefinition.name} is in use by the run in '{GetCheckoutTag(itemDefinition.Id)}' and cannot be moved until it ends.", this);
                return false;
            }

            var destinationContainer = destination != null ? destination.ItemContainer : null;
            if (destinationContainer == null)
            {
                Debug.LogWarning("PLAYER_GEAR : No destination container to unequip into.", this);
                return false;
            }

            // Preflight the fit against the destination's real capacity, then remove and add directly.
            int requestedQuantity = source.Stack.quantity;
            bool boundToRun = source.Stack.boundToRun;

            // Checked before removal so a destination without room leaves the artifact in gear and
            // moves nothing.
            if (!destinationContainer.CanFit(itemDefinition, requestedQuantity))
            {
                Debug.Log($"PLAYER_GEAR : No room to unequip {itemDefinition.name}.", this);
                return false;
            }

            // The quantity actually removed is what gets added to the destination.
            int removed = _itemContainer.RemoveAt(slotIndex, requestedQuantity);
            if (removed <= 0)
            {
                return false;
            }

            // The run-bound flag travels with the artifact to the destination.
            destinationContainer.AddItem(new ItemStack(itemDefinition, removed) { boundToRun = boundToRun });

            return true;
        }

        /// <summary>
        /// True while no run is being played here and the item is checked out by a run - it cannot be moved out of its
        /// slot until that run ends.
        /// </summary>
        public bool IsLocked(ItemDefinition itemDefinition)
        {
            // During a run the gear belongs to the run being played, so nothing is locked. Outside
            // a run, any artifact checked out by some run stays in its slot.
            return !RunOwnsGear && itemDefinition != null && GetCheckoutTag(itemDefinition.Id) != null;
        }

        /// <summary>Whether this stack may not leave this container right now.</summary>
        public bool IsBoundToRun(ItemStack stack)
        {
            // Only meaningful while a run owns the gear; outside a run the flag on a stack is
            // ignored.
            return RunOwnsGear && stack != null && stack.boundToRun;
        }

        /// <summary>'IInventorySlotLockProvider' - lets the shared slot factory mark run-owned slots.</summary>
        public bool IsSlotLocked(int slotIndex)
        {
            if (_itemContainer == null || slotIndex < 0 || slotIndex >= _itemContainer.SlotCount)
            {
                return false;
            }

            var slot = _itemContainer.GetSlot(slotIndex);
            return !slot.IsEmpty && IsLocked(slot.Stack.definition);
        }

        /// <summary>
        /// Starts a run in the given dungeon: checks the account's artifacts out to it. A run owning the gear under a
        /// different tag is left first. Gear equipped outside a run is committed to the account record beforehand.
        /// </summary>
        public void BeginNewRun(string dungeonTag)
        {
            if (string.IsNullOrEmpty(dungeonTag))
            {
                Debug.LogWarning("PLAYER_GEAR : BeginNewRun called with no dungeon tag - gear ownership unchanged.", this);
                return;
            }

            if (RunOwnsGear && _runOwnerTag != dungeonTag)
            {
                Debug.LogWarning($"PLAYER_GEAR : Starting a run in '{dungeonTag}' while '{_runOwnerTag}' still owned gear.", this);
                LeaveRunCheckedOut();
            }

            // Gear equipped outside a run must reach the account record first, since the checkouts
            // below and the restore are built from that record and not from the container.
            SyncAccountGearFromContainerIfUnowned();

            // Checkouts left by an earlier run of the same dungeon are replaced by this run's.
            _accountCheckouts.RemoveAll(checkout => checkout.RunTag == dungeonTag);
            // Artifacts still checked out by another run stay with that run and are not carried here.
            var runGear = new List<ItemStackSave>();
            foreach (var gearEntry in _accountGear)
            {
                if (GetCheckoutTag(gearEntry.ItemId) != null)
                {
                    continue;
                }

                runGear.Add(gearEntry);
                _accountCheckouts.Add(new GearCheckoutEntry { ItemId = gearEntry.ItemId, RunTag = dungeonTag });
            }

            _runOwnerTag = dungeonTag;
            // The container is rebuilt from the record, so the run starts with exactly the
            // checked-out artifacts.
            RestoreFromSave(runGear);
            // Stamped after the restore, so the flag lands on the restored stacks.
            StampContainer(boundToRun: true);
            ReconcileBonuses();
            RaiseSlotLockChanged();
            Debug.Log($"PLAYER_GEAR : Run '{dungeonTag}' carries {runGear.Count} account artifact(s), locked in place until it ends.", this);
            // Ownership changes are saved at once, so a crash cannot lose a checkout.
            PersistAccountState();
        }

        /// <summary>
        /// Resumes the given run's own gear: only the account artifacts checked out to that run are restored.
        /// </summary>
        public void ResumeRun(string dungeonTag)
        {
            if (string.IsNullOrEmpty(dungeonTag))
            {
                Debug.LogWarning("PLAYER_GEAR : ResumeRun called with no dungeon tag - gear ownership unchanged.", this);
                return;
            }

            if (RunOwnsGear && _runOwnerTag != dungeonTag)
            {
                Debug.LogWarning($"PLAYER_GEAR : Resuming a run in '{dungeonTag}' while '{_runOwnerTag}' still owned gear.", this);
                LeaveRunCheckedOut();
            }

            SyncAccountGearFromContainerIfUnowned();

            _runOwnerTag = dungeonTag;

            // Resume only gear-record entries that are checked out to this run.
            var runGear = new List<ItemStackSave>();
            foreach (var gearEntry in _accountGear)
            {
                // GetCheckoutTag returns the first checkout found for an item. When another run
                // holds that id first, this run does not resume it.
                if (GetCheckoutTag(gearEntry.ItemId) == dungeonTag)
                {
                    runGear.Add(gearEntry);
                }
            }

            RestoreFromSave(runGear);
            StampContainer(boundToRun: true);
            ReconcileBonuses();
            RaiseSlotLockChanged();
            PersistAccountState();
        }

        /// <summary>
        /// Ends the current run with its gear banked: the run's checkouts are released and the account's gear record is
        /// restored. Artifacts the run carried that the record lacks are put back into gear, or into the vault when they
        /// do not fit. Returns those artifacts so the caller can show them to the player.
        /// </summary>
        public IReadOnlyList<ItemStack> BankRunGear()
        {
            if (!RunOwnsGear)
            {
                Debug.Log("PLAYER_GEAR : BankRunGear with no run owning gear - nothing to bank.", this);
                return System.Array.Empty<ItemStack>();
            }

            string runTag = _runOwnerTag;
            // Captured before ownership is cleared, while the container still holds what the run
            // carried.
            var carriedSave = BuildSaveData();

            // Artifacts checked out to this run that are no longer in gear are taken back from the player's inventory.
            var carriedIds = new HashSet<ItemId>();
            foreach (var carriedStack in carriedSave)
            {
                carriedIds.Add(carriedStack.ItemId);
            }

            var routedOnThisRun = new List<ItemStack>();

            // One reclaim per checkout of this run whose artifact left gear. For example, two such
            // checkouts remove up to two units from the player's inventory.
            foreach (var checkout in _accountCheckouts)
            {
                if (checkout.RunTag != runTag || carriedIds.Contains(checkout.ItemId))
                {
                    continue;
                }

                ReclaimFromPlayerInventory(checkout.ItemId);
            }

            // Released only after the loop above, which still reads this run's checkouts.
            _accountCheckouts.RemoveAll(checkout => checkout.RunTag == runTag);
            // Cleared before the restore and the stamping, so the banked gear is treated as
            // account gear and not run gear.
            _runOwnerTag = null;

            RestoreFromSave(_accountGear);

            // Carried artifacts missing from the gear record go back into gear, or to the vault when they do not fit.
            foreach (var gearSave in carriedSave)
            {
                // Matched by item id only, so an artifact already in the record is not routed
                // again, whatever its quantity.
                if (AccountGearContains(gearSave.ItemId))
                {
                    continue;
                }

                ItemDefinition unresolvedDefinition = ResolveItemDefinition(gearSave.ItemId);
                if (unresolvedDefinition == null)
                {
                    Debug.LogWarning($"PLAYER_GEAR : Could not resolve {gearSave.ItemId} while banking run '{runTag}' - it is left in the account gear record untouched.", this);
                    continue;
                }

                // Only positive quantities are reported to the caller. A zero entry adds nothing
                // and routes nothing.
                if (gearSave.Quantity > 0)
                {
                    routedOnThisRun.Add(new ItemStack(unresolvedDefinition, gearSave.Quantity));
                }

                // Placed one unit at a time because each gear slot holds one. With quantity 2 and
                // one free slot, one unit goes to gear and one goes to the vault.
                for (int copy = 0; copy < gearSave.Quantity; copy++)
                {
                    if (_itemContainer != null && _itemContainer.CanFit(unresolvedDefinition, 1))
                    {
                        _itemContainer.AddItem(new ItemStack(unresolvedDefinition, 1));
                    }
                    else
                    {
                        MoveToVault(unresolvedDefinition);
                    }
                }
            }

            // Unbound before capturing, so the new account record and later saves hold unbound
            // stacks.
            StampContainer(boundToRun: false);
            // The banked container, including artifacts routed back into it, becomes the account's
            // gear record.
            CaptureAccountGearFromContainer();
            ReconcileBonuses();
            RaiseSlotLockChanged();
            PersistAccountState();

            return routedOnThisRun;
        }

        /// <summary>
        /// Leaves the current run without banking it: this controller no longer plays that run, the account's gear record
        /// is restored unbound, and the run's checkouts stay in place.
        /// </summary>
        public void LeaveRunCheckedOut()
        {
            if (!RunOwnsGear)
            {
                return;
            }

            _runOwnerTag = null;

            RestoreFromSave(_accountGear);

            StampContainer(boundToRun: false);
            ReconcileBonuses();
            RaiseSlotLockChanged();
            PersistAccountState();
        }

        /// <summary>
        /// Releases the checkouts of a run other than the current one, returning its artifacts to the account.
        /// A no-op for the run currently being played.
        /// </summary>
        public void ReleaseRun(string dungeonTag)
        {
            // The current run's checkouts are never released here; BankRunGear or
            // LeaveRunCheckedOut handle that run.
            if (string.IsNullOrEmpty(dungeonTag) || dungeonTag == _runOwnerTag)
            {
                return;
            }

            int released = _accountCheckouts.RemoveAll(checkout => checkout.RunTag == dungeonTag);
            if (released <= 0)
            {
                return;
            }

            Debug.Log($"PLAYER_GEAR : Run '{dungeonTag}' is gone - {released} artifact(s) returned to the account.", this);
            RefreshAfterRelease();
        }

        /// <summary>
        /// Releases the checkouts of every run other than the current one at once.
        /// </summary>
        public void ReleaseAllRuns()
        {
            // When no run owns the gear, every checkout whose tag is not null is released.
            int released = _accountCheckouts.RemoveAll(checkout => checkout.RunTag != _runOwnerTag);
            if (released <= 0)
            {
                return;
            }

            Debug.Log($"PLAYER_GEAR : All runs wiped - {released} artifact(s) returned to the account.", this);
            RefreshAfterRelease();
        }

        void RefreshAfterRelease()
        {
            // While a run owns the gear, the container holds that run's artifacts and is left
            // alone. Only the lock state and the saved checkouts change.
            if (!RunOwnsGear)
            {
                // The container is captured first, so gear equipped outside a run is kept when it
                // is rebuilt from the record.
                SyncAccountGearFromContainerIfUnowned();
                RestoreFromSave(_accountGear);
                ReconcileBonuses();
            }

            RaiseSlotLockChanged();
            PersistAccountState();
        }

        /// <summary>The tag of the run that has item lent out, or null if it is at rest.</summary>
        string GetCheckoutTag(ItemId itemId)
        {
            foreach (var checkout in _accountCheckouts)
            {
                // Checkouts with an empty tag count as at rest.
                if (checkout.ItemId == itemId && !string.IsNullOrEmpty(checkout.RunTag))
                {
                    return checkout.RunTag;
                }
            }

            return null;
        }

        /// <summary>
        /// Removes one unit of a checked-out artifact from the player's own inventory, where it was put during the run.
        /// No-op if the player's container holds none.
        /// </summary>
        void ReclaimFromPlayerInventory(ItemId itemId)
        {
            PlayerInstance playerInstance = ResolvePlayerInstance();
            ItemContainer playerContainer = playerInstance != null && playerInstance.InventoryController != null
                ? playerInstance.InventoryController.ItemContainer
                : null;

            if (playerContainer == null)
            {
                return;
            }

            ItemDefinition itemDefinition = ResolveItemDefinition(itemId);
            if (itemDefinition == null)
            {
                return;
            }

            // Removes at most one unit. When the player no longer holds the artifact, nothing is
            // reclaimed and banking continues.
            if (playerContainer.RemoveItem(itemDefinition, 1) > 0)
            {
                Debug.Log($"PLAYER_GEAR : {itemDefinition.name} was unequipped during the run and goes back to its gear slot.", this);
            }
        }

        void MoveToVault(ItemDefinition itemDefinition)
        {
            GuildLogic guild = GlobalManager.GuildLogic;
            if (guild == null)
            {
                Debug.LogError($"PLAYER_GEAR : No GuildLogic to bank {itemDefinition.name} into - it has nowhere to go.", this);
                return;
            }

            Debug.Log($"PLAYER_GEAR : {itemDefinition.name} does not fit in gear and goes to the vault.", this);
            // When there is no GuildLogic, the unit reaches neither gear nor the vault.
            guild.AddItem(itemDefinition.Id, 1);
        }

        /// <summary>Records the account-owned artifacts from the container as it currently stands.</summary>
        void CaptureAccountGearFromContainer()
        {
            _accountGear = BuildSaveData();
        }

        /// <summary>
        /// Takes the container's current contents as the account's gear record, but only when no run owns the gear.
        /// </summary>
        void SyncAccountGearFromContainerIfUnowned()
        {
            if (!RunOwnsGear)
            {
                CaptureAccountGearFromContainer();
            }
        }

        void RaiseSlotLockChanged()
        {
            OnSlotLockChanged?.Invoke();
        }

        /// <summary>
        /// Sets the run-bound flag on every stack in the container.
        /// </summary>
        void StampContainer(bool boundToRun)
        {
            if (_itemContainer == null)
            {
                return;
            }

            for (int index = 0; index < _itemContainer.SlotCount; index++)
            {
                var slot = _itemContainer.GetSlot(index);
                if (!slot.IsEmpty)
                {
                    slot.Stack.boundToRun = boundToRun;
                }
            }
        }

        /// <summary>
        /// Adds bonuses for newly equipped artifacts and removes them for stacks that have left, so the modifiers always
        /// match what is held. Runs on every slot change.
        /// </summary>
        public void ReconcileBonuses()
        {
            if (_itemContainer == null || _restoring)
            {
                return;
            }

            var stacksInGear = new HashSet<ItemStack>();
            for (int index = 0; index < _itemContainer.SlotCount; index++)
            {
                var slot = _itemContainer.GetSlot(index);
                if (!slot.IsEmpty)
                {
                    stacksInGear.Add(slot.Stack);
                }
            }

            // Collected first, since the dictionary cannot change while it is being enumerated.
            List<ItemStack> stacksLeaving = null;
            bool anyRemoved = false;
            // The dictionary is read here and only changed in the loop below.
            foreach (var appliedStack in _appliedModifiersByStack.Keys)
            {
                if (!stacksInGear.Contains(appliedStack))
                {
                    (stacksLeaving ??= new List<ItemStack>()).Add(appliedStack);
                }
            }

            if (stacksLeaving != null)
            {
                foreach (var stack in stacksLeaving)
                {
                    // Removes the exact modifier objects that were applied, since each was stored
                    // per stack.
                    RemoveModifiers(_appliedModifiersByStack[stack]);
                    _appliedModifiersByStack.Remove(stack);
                    anyRemoved = true;
                }
            }

            // Only stacks without recorded modifiers get new ones, so reconciling twice never
            // doubles a bonus.
            foreach (var stack in stacksInGear)
            {
                if (!_appliedModifiersByStack.ContainsKey(stack))
                {
                    _appliedModifiersByStack.Add(stack, ApplyBonusesOf(stack.definition));
                }
            }

            // Removing max HP or AP bonuses could leave current values above their new maximums.
            if (anyRemoved)
            {
                ClampCurrentValuesToMax();
            }
        }

        /// <summary>
        /// Sets every held stack's bonus modifiers on the player's UnitStats again.
        /// </summary>
        public void ReapplyAllBonuses()
        {
            UnitStats unitStats = ResolveUnitStats();
            if (unitStats == null)
            {
                return;
            }

            // Re-sets the stored modifier objects rather than new ones, so RemoveModifiers can
            // still find them later.
            foreach (var applied in _appliedModifiersByStack)
            {
                foreach (var modifier in applied.Value)
                {
                    unitStats.SetModifier(modifier);
                }
            }
        }

        List<StatsModifier> ApplyBonusesOf(ItemDefinition itemDefinition)
        {
            var applied = new List<StatsModifier>();

            if (!ItemBonusSet.TryResolve(itemDefinition, out var bonusSet))
            {
                return applied;
            }

            UnitStats unitStats = ResolveUnitStats();

            foreach (var statBonus in bonusSet.Bonuses)
            {
                // Flat additions, not multipliers.
                var modifier = new StatsModifierAdd(statBonus.Stat, statBonus.Value);
                applied.Add(modifier);

                // The modifier is recorded even without UnitStats, so the stack counts as handled
                // and ReapplyAllBonuses can set it later.
                if (unitStats != null)
                {
                    unitStats.SetModifier(modifier);
                }
            }

            return applied;
        }

        void RemoveModifiers(List<StatsModifier> modifiers)
        {
            UnitStats unitStats = ResolveUnitStats();
            if (unitStats == null)
            {
                return;
            }

            foreach (var modifier in modifiers)
            {
                unitStats.RemoveModifier(modifier);
            }
        }

        PlayerInstance ResolvePlayerInstance()
        {
            if (_playerInstance == null)
            {
                _playerInstance = GetComponentInParent<PlayerInstance>();
            }

            if (_playerInstance == null && GlobalManager.GameContext != null)
            {
                _playerInstance = GlobalManager.GameContext.PlayerInstance;
            }

            return _playerInstance;
        }

        UnitStats ResolveUnitStats()
        {
            var playerInstance = ResolvePlayerInstance();
            return playerInstance != null ? playerInstance.UnitStats : null;
        }

        /// <summary>
        /// Lowers current HP and current action points so they do not exceed their maximums. Only current values are touched.
        /// </summary>
        void ClampCurrentValuesToMax()
        {
            UnitStats unitStats = ResolveUnitStats();
            if (unitStats == null)
            {
                return;
            }

            ClampToMax(unitStats, StatID.HP_CURRENT, StatID.HP_MAX);
            // A player instance exists here, since UnitStats was just resolved from it.
            ResolvePlayerInstance().ClampActionPointsToMax();
        }

        static void ClampToMax(UnitStats unitStats, StatID currentStatID, StatID maxStatID)
        {
            // Stats the unit lacks are skipped rather than created.
            if (!unitStats.HasStat(currentStatID) || !unitStats.HasStat(maxStatID))
            {
                return;
            }

            float current = unitStats.GetValue(currentStatID);
            float max = unitStats.GetValue(maxStatID);
            // Only lowered, never raised: a current value below the maximum stays as it is.
            if (current > max)
            {
                unitStats.SetStat(currentStatID, max);
            }
        }

        /// <summary>
        /// Restores the container with bonus reconciliation suppressed during the restore, then reconciles once.
        /// </summary>
        public override void RestoreFromSave(System.Collections.Generic.List<ItemStackSave> data)
        {
            // The flag is cleared in finally, so a failing restore cannot leave reconciliation
            // switched off.
            _restoring = true;
            try
            {
                base.RestoreFromSave(data);
            }
            finally
            {
                _restoring = false;
            }

            ReconcileBonuses();
        }

        void OnSlotChanged(int slotIndex)
        {
            ReconcileBonuses();
        }

        static AccountData ResolveAccountData()
        {
            return GlobalManager.GameContext != null ? GlobalManager.GameContext.AccountData : null;
        }

        /// <summary>
        /// Saves the account right away after gear ownership changes.
        /// </summary>
        void PersistAccountState()
        {
            AccountData accountData = ResolveAccountData();
            if (accountData == null)
            {
                return;
            }

            accountData.Save();
        }

        void OnAccountDataLoaded()
        {
            AccountData accountData = ResolveAccountData();
            if (accountData == null)
            {
                return;
            }

            // Loading fills the container; the flags are reset below because no run owns the gear
            // after a load.
            accountData.LoadInventory(AccountDataKey, this);

            StampContainer(boundToRun: false);
            // The record is taken from the freshly loaded container, after unbinding.
            _accountGear = BuildSaveData();
            _accountCheckouts = accountData.LoadGearCheckouts();

            // No run is being played right after a load; checkouts naming artifacts the gear record lacks are dropped.
            _runOwnerTag = null;
            // Needs the record captured above, since strays are judged against it.
            DropStrayCheckouts();

            ReconcileBonuses();
            RaiseSlotLockChanged();
        }

        /// <summary>
        /// Drops every gear checkout naming an artifact the gear record does not hold. Run at load only.
        /// </summary>
        void DropStrayCheckouts()
        {
            int dropped = _accountCheckouts.RemoveAll(checkout => !AccountGearContains(checkout.ItemId));
            if (dropped > 0)
            {
                Debug.LogWarning($"PLAYER_GEAR : Dropped {dropped} gear checkout(s) naming an artifact that is not in the account gear record.", this);
            }
        }

        bool AccountGearContains(ItemId itemId)
        {
            foreach (var gearEntry in _accountGear)
            {
                if (gearEntry.ItemId == itemId)
                {
                    return true;
                }
            }

            return false;
        }

        void OnAccountDataBeforeSave()
        {
            AccountData accountData = ResolveAccountData();
            if (accountData == null)
            {
                return;
            }

            // With no run in flight, whatever the player has equipped right now is the gear. During a run the record
            // stays as it was when the run started.
            if (!RunOwnsGear)
            {
                // Captured right before writing, so equipping outside a run is saved without an
                // explicit capture.
                CaptureAccountGearFromContainer();
            }

            // The same key is used by OnAccountDataLoaded, so the gear reloads from what is
            // written here.
            accountData.SaveInventory(AccountDataKey, _accountGear);
            accountData.SaveGearCheckouts(_accountCheckouts);
        }
    }
}
