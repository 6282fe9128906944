using Enums;
using System.Collections.Generic;
using UnityEngine;
using Inventory;
using Events;
using Game.Save;

namespace Player
{
    /// <summary>
    /// Player Inventory controller logic
    /// </summary>
    [RequireComponent(typeof(PlayerInstance))]
    public class PlayerInventoryController : InventoryControllerLogic
    {
        private PlayerInstance _playerInstance;

        // Per-item tracked Guild quantities for the current run, keyed by item definition.
        // Initialised at scene load / restore from the inherited Guild items.
        // Growth comes from the Priming Trash relic visual accumulation path
        // (P3 / WS-130).
        private readonly Dictionary<ItemDefinition, int> _guildQuantities
            = new Dictionary<ItemDefinition, int>();

        [SerializeField]
        private bool _showGuildItemsInBackpack;

        /// <summary>
        /// Whether Guild items are shown as slots in this controller's backpack. The
        /// gear-rack wiring reads this to project the same items read-only when the
        /// player owns the Minimalist Suitcase relic.
        /// </summary>
        public bool ShowsGuildItems => _showGuildItemsInBackpack;

        /// <summary>
        /// The subscription is made in Awake and removed in OnDestroy, so guild tracking keeps
        /// following the container even while this component is disabled.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            _playerInstance = GetComponent<PlayerInstance>();

            // The Guild reconcile and restore flows mutate the item container
            // imperatively (RemoveItem / RestoreItem / RestoreFromSaveData). Subscribe
            // to the container's slot-change event so that any decrement carried by
            // those flows also decrements our guild tracking, without threading a new
            // method through every restore path.
            if (_itemContainer != null)
                _itemContainer.OnSlotChanged += OnSlotChanged;
        }

        private void OnDestroy()
        {
            if (_itemContainer != null)
                _itemContainer.OnSlotChanged -= OnSlotChanged;
        }

        /// <summary>
        /// A resync on enable covers resource changes made while the component was off, since the
        /// event subscription is dropped in OnDisable.
        /// </summary>
        private void OnEnable()
        {
            PlayerInstance.OnResourceChange += OnPlayerResourceChange;
            SyncAllTrackedResources();
        }

        private void OnDisable()
        {
            PlayerInstance.OnResourceChange -= OnPlayerResourceChange;
        }

        private void OnPlayerResourceChange(PlayerResourceChangeEvent eventData)
        {
            // Resource types with no item mapping have no backpack slot, so they are ignored.
            if (!_itemRegistry.TryGetItemDefinition(eventData.ResourceType, out ItemDefinition itemDefinition))
                return;

            SyncItemQuantity(itemDefinition, eventData.CurrentAmount);
        }

        private void SyncAllTrackedResources()
        {
            // Bails out quietly if OnEnable runs before Awake has wired things up.
            if (_playerInstance == null || _itemContainer == null)
                return;

            foreach (KeyValuePair<ResourceTypeEnum, ItemDefinition> mapping in _itemRegistry.ResourceItemMap)
            {
                SyncItemQuantity(mapping.Value, _playerInstance.GetResource(mapping.Key));
            }
        }

        /// <summary>
        /// Effective Guild-marked portion of the current inventory quantity, capped at
        /// the actual quantity. Returns 0 when the item has no Guild marking or is empty.
        /// </summary>
        public int GetGuildQuantity(ItemDefinition itemDefinition)
        {
            // Tracking can briefly sit above the real stock, so the cap keeps the reported guild
            // portion no larger than the items actually held.
            if (itemDefinition == null || _itemContainer == null)
                return 0;

            if (!_guildQuantities.TryGetValue(itemDefinition, out int tracked) || tracked <= 0)
                return 0;

            return Mathf.Min(tracked, GetItemQuantity(itemDefinition));
        }

        /// <summary>
        /// Additive growth - priming visuals path (P3 / WS-130).
        /// </summary>
        public void AddGuildQuantity(ItemDefinition itemDefinition, int quantity)
        {
            if (itemDefinition == null || quantity <= 0)
                return;

            // A missing key leaves existing at 0, so the first add creates the entry.
            _guildQuantities.TryGetValue(itemDefinition, out int existing);
            _guildQuantities[itemDefinition] = existing + quantity;
        }
        public void ClearGuildQuantities()
        {
            _guildQuantities.Clear();
        }

        /// <summary>
        /// Extract the run's current Guild items for carry-over to the next run (the
        /// Weapons Chest's Forge bonus, game concept I.B.2): remove every Guild item
        /// from this inventory and report what was taken, so the caller can duplicate
        /// it on the player's next run. Quantities pushed out of a full target
        /// container are simply lost, as with any overflow. Returns an empty list when
        /// there is nothing to carry over (or no item container).
        /// </summary>
        public List<(ItemDefinition, int)> TakeGuildItems()
        {
            var taken = new List<(ItemDefinition, int)>();
            if (_itemContainer == null)
                return taken;

            // Snapshot first, then clear before removing: RemoveItem notifies listeners
            // (including OnSlotChanged above) mid-enumeration of the tracking dictionary,
            // which must not mutate while iteration is in flight.
            var snapshot = new List<(ItemDefinition Def, int GuildQty)>();
            foreach (KeyValuePair<ItemDefinition, int> tracked in _guildQuantities)
            {
                int guildQty = GetGuildQuantity(tracked.Key);
                if (guildQty > 0)
                    snapshot.Add((tracked.Key, guildQty));
            }
            // Cleared before the removals, so OnSlotChanged sees an empty dictionary and returns
            // at once.
            _guildQuantities.Clear();

            foreach ((ItemDefinition def, int guildQty) in snapshot)
            {
                // The amount actually removed can be less than requested; only what was removed is
                // reported.
                int removed = _itemContainer.RemoveItem(def, guildQty);
                if (removed > 0)
                    taken.Add((def, removed));
            }

            return taken;
        }

        /// <summary>
        /// Snapshot Guild-item quantities for save so a restored run gets them back already
        /// marked Guild (the Guild-marking path runs only at character select, which a
        /// restore bypasses). Only entries with a positive current Guild quantity are emitted.
        /// </summary>
        public List<GuildItemEntry> CaptureGuildItems()
        {
            var entries = new List<GuildItemEntry>();
            foreach (KeyValuePair<ItemDefinition, int> tracked in _guildQuantities)
            {
                int guildQty = GetGuildQuantity(tracked.Key);
                if (guildQty > 0)
                    entries.Add(new GuildItemEntry { ItemId = tracked.Key.Id, Quantity = guildQty });
            }
            return entries;
        }

        /// <summary>
        /// Replace the Guild-item quantity tracking with a previously captured set, resolving
        /// each ItemId through the inventory's item-definition registry, then notify every
        /// slot so the container's listeners pick up the new marking.
        /// </summary>
        public void ApplyGuildItems(List<GuildItemEntry> entries)
        {
            // Replaces rather than merges. Duplicate entries for one item add up through
            // AddGuildQuantity.
            _guildQuantities.Clear();

            if (entries != null)
            {
                foreach (GuildItemEntry entry in entries)
                {
                    ItemDefinition def = ResolveItemDefinition(entry.ItemId);
                    if (def == null)
                    {
                        Debug.LogWarning($"PLAYER_INVENTORY : Could not resolve Guild Item {entry.ItemId} during restore - its count is dropped.", this);
                        continue;
                    }
                    AddGuildQuantity(def, entry.Quantity);
                }
            }

            // Listeners are notified even when the list is null or empty, so guild marking is
            // cleared visually as well.
            if (_itemContainer != null)
                _itemContainer.NotifyAllSlotsChanged();
        }

        // Decrement the tracked Guild quantity for any item type whose actual container
        // total dropped below the tracking record. This fires from every imperative path
        // in the backpack (reconcile loop in GameState.Iterate, SOURCE_LOCATION restore,
        // ItemContainer.RestoreFromSaveData) without needing to thread a hook through
        // each one. VISUALS_ACCUMULATION runs through a different container
        // (the Decrepit Chest), so AddGuildQuantity has to be reachable from the
        // relic/reward path directly (see Game.GameState.AddGuildQuantity).
        private void OnSlotChanged(int slotIndex)
        {
            // Only ever lowers tracking to the real count, or drops the entry at zero; a rise in
            // stock never raises the guild portion. Every item is rescanned, whatever slot
            // changed.
            if (_guildQuantities.Count == 0)
                return;

            // Collect changed keys before mutating the dict (cannot modify during enumeration).
            List<ItemDefinition> changedKeys = null;
            foreach (KeyValuePair<ItemDefinition, int> kvp in _guildQuantities)
            {
                int actualAfter = GetItemQuantity(kvp.Key);
                if (kvp.Value <= actualAfter) continue;
                changedKeys ??= new List<ItemDefinition>();
                changedKeys.Add(kvp.Key);
            }
            if (changedKeys == null) return;

            foreach (ItemDefinition key in changedKeys)
            {
                int actualAfter = GetItemQuantity(key);
                if (actualAfter <= 0) _guildQuantities.Remove(key);
                else                  _guildQuantities[key] = actualAfter;
            }
        }
    }
}
