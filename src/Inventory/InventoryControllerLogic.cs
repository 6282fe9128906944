/*
 * Wraps an ItemContainer with id-based operations. Items are looked up through an ItemRegistry by
 * ItemId, GameEntityId or resource type, then counted, spent, added or synced to a target amount
 * in the container. Save and restore use the same container: BuildSaveData records each occupied
 * slot by index, and RestoreFromSave empties every slot, places the saved stacks back, then raises
 * change events for all slots. When no container is assigned, Awake and OnValidate take one from
 * the same GameObject. Most operations return 0, false or an empty list when the container or the
 * definition is missing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Inventory
{
    public abstract class InventoryControllerLogic : MonoBehaviour
    {
        [Header("References")]
        [SerializeField] protected ItemContainer _itemContainer;
        /// <summary>
        /// FormerlySerializedAs lets Unity load values stored under _resourceItemRegistry into this
        /// field; every Resolve and GetAvailableQuantity call looks items up here.
        /// </summary>
        [FormerlySerializedAs("_resourceItemRegistry")] [SerializeField] protected ItemRegistry _itemRegistry;

        public ItemContainer ItemContainer => _itemContainer;

        /// <summary>
        /// Falls back to an ItemContainer on the same GameObject only when none was assigned in the
        /// inspector; if none exists the field stays null and the null checks in the methods below
        /// take over.
        /// </summary>
        protected virtual void Awake()
        {
            if (_itemContainer == null)
            {
                TryGetComponent(out _itemContainer);
            }
        }

        /// <summary>
        /// Repeats the Awake fallback in the editor so the field is filled as soon as the component
        /// is edited.
        /// </summary>
        protected virtual void OnValidate()
        {
            if (_itemContainer == null) TryGetComponent(out _itemContainer);
        }

        /// <summary>
        /// Produces one entry per occupied slot and keeps its index so RestoreFromSave can put it
        /// back in the same place; empty slots are skipped, so an empty container yields an empty
        /// list.
        /// </summary>
        public List<ItemStackSave> BuildSaveData()
        {
            if (_itemContainer == null)
            {
                Debug.LogWarning("INVENTORY_CONTROLLER : Cannot build save data, ItemContainer is missing.", this);
                return new List<ItemStackSave>();
            }

            var stacks = new List<ItemStackSave>();
            for (var i = 0; i < _itemContainer.SlotCount; i++)
            {
                ItemSlot slot = _itemContainer.GetSlot(i);
                if (slot.IsEmpty)
                {
                    continue;
                }

                // Only id, quantity and boundToRun are kept; on restore the definition is rebuilt
                // from ItemId through the registry.
                stacks.Add(new ItemStackSave
                {
                    SlotIndex = i,
                    ItemId = slot.Stack.definition.Id,
                    Quantity = slot.Stack.quantity,
                    BoundToRun = slot.Stack.boundToRun
                });
            }

            return stacks;
        }

        /// <summary>
        /// Each saved ItemId must be mapped by the registry, or that entry is skipped with a
        /// warning. A null list leaves the container untouched, while any non-null list, even an
        /// empty one, first clears every slot.
        /// </summary>
        public virtual void RestoreFromSave(List<ItemStackSave> data)
        {
            if (_itemContainer == null)
            {
                Debug.LogWarning("INVENTORY_CONTROLLER : Cannot restore save data, ItemContainer is missing.", this);
                return;
            }

            if (data == null) return;

            // Clears slots with Take, which raises no events; the single NotifyAllSlotsChanged at
            // the end refreshes listeners for cleared and refilled slots alike.
            for (var i = 0; i < _itemContainer.SlotCount; i++)
            {
                ItemSlot slot = _itemContainer.GetSlot(i);
                if (!slot.IsEmpty) slot.Take();
            }

            foreach (ItemStackSave entry in data)
            {
                // Entries whose slot does not exist are dropped silently, for example index 8 in a
                // 6-slot container.
                if (entry.SlotIndex < 0 || entry.SlotIndex >= _itemContainer.SlotCount) continue;

                ItemDefinition definition = ResolveItemDefinition(entry.ItemId);
                
                if (definition == null)
                {
                    Debug.LogWarning(
                        $"INVENTORY_CONTROLLER : Could not resolve ItemId {entry.ItemId} during restore on {name}.", this);
                    continue;
                }

                // ItemStack raises a saved quantity of 0 or less to 1. PlaceAt logs and drops
                // whatever does not fit, such as a second entry for a slot that is already filled
                // or a stack larger than the slot capacity.
                _itemContainer.PlaceAt(entry.SlotIndex, new ItemStack(definition, entry.Quantity) { boundToRun = entry.BoundToRun });
            }

            _itemContainer.NotifyAllSlotsChanged();
        }

        /// <summary>
        /// Returns null rather than throwing when the registry is unassigned or has no entry for
        /// the id; callers treat null as an unknown item.
        /// </summary>
        public ItemDefinition ResolveItemDefinition(Enums.ItemId itemId)
        {
            return _itemRegistry != null && _itemRegistry.TryGetItemDefinition(itemId, out ItemDefinition itemDefinition)
                ? itemDefinition
                : null;
        }

        public ItemDefinition ResolveItemDefinition(Enums.GameEntityId gameEntityId)
        {
            return _itemRegistry != null && _itemRegistry.TryGetItemDefinition(gameEntityId, out ItemDefinition itemDefinition)
                ? itemDefinition
                : null;
        }

        /// <summary>
        /// Maps the entity to its definition, then counts by that definition's ItemId; an unmapped
        /// entity counts as 0 and the registry logs a warning.
        /// </summary>
        public int GetAvailableQuantity(Enums.GameEntityId gameEntityId)
        {
            return !_itemRegistry.TryGetItemDefinition(gameEntityId, out ItemDefinition itemDefinition)
                ? 0
                : GetAvailableQuantity(itemDefinition.Id);
        }

        /// <summary>
        /// Counts the item the registry holds for this resource type, which is the first
        /// RESOURCE-tagged definition with that ResourceId.
        /// </summary>
        public int GetAvailableQuantity(Enums.ResourceTypeEnum resourceType)
        {
            return !_itemRegistry.TryGetItemDefinition(resourceType, out ItemDefinition itemDefinition)
                ? 0
                : GetAvailableQuantity(itemDefinition.Id);
        }

        /// <summary>
        /// Sums quantity across all slots holding the resolved definition, so stacks of 10, 10 and
        /// 4 report 24.
        /// </summary>
        public int GetAvailableQuantity(Enums.ItemId itemId)
        {
            ItemDefinition itemDefinition = ResolveItemDefinition(itemId);
            return itemDefinition == null || _itemContainer == null
                ? 0
                : GetItemQuantity(itemDefinition);
        }

        /// <summary>
        /// A zero or negative amount is always satisfied, because the count is never negative.
        /// </summary>
        public bool HasQuantity(Enums.ItemId itemId, int amount)
        {
            return GetAvailableQuantity(itemId) >= amount;
        }

        /// <summary>
        /// All-or-nothing: nothing is removed unless the full amount is present, so spending 5 with
        /// 4 held returns false and keeps all 4.
        /// </summary>
        public bool TrySpend(Enums.ItemId itemId, int amount)
        {
            // Zero or negative amounts succeed without touching the container or checking that the
            // item exists.
            if (amount <= 0)
            {
                return true;
            }

            ItemDefinition itemDefinition = ResolveItemDefinition(itemId);
            if (itemDefinition == null || _itemContainer == null || !_itemContainer.HasItem(itemDefinition, amount))
            {
                return false;
            }

            // RemoveItem takes from the earliest slots first and then compacts the container, so
            // slot indices can shift after a spend.
            _itemContainer.RemoveItem(itemDefinition, amount);
            return true;
        }

        /// <summary>
        /// Unlike TryAddItem, this does not check space first. It returns true once the item and
        /// container resolve, even if SyncItemQuantity runs out of room and only logs a warning.
        /// </summary>
        public bool AddQuantity(Enums.ItemId itemId, int amount)
        {
            if (amount <= 0)
            {
                return true;
            }

            ItemDefinition itemDefinition = ResolveItemDefinition(itemId);
            if (itemDefinition == null || _itemContainer == null)
            {
                return false;
            }

            // Expressed as a target total so the add path of SyncItemQuantity is reused: with 7
            // held and an amount of 5, the target is 12.
            SyncItemQuantity(itemDefinition, GetItemQuantity(itemDefinition) + amount);
            return true;
        }

        /// <summary>
        /// Checks CanFit first so the add is all-or-nothing: on success every unit is placed, and
        /// on failure the container is unchanged.
        /// </summary>
        public bool TryAddItem(Enums.ItemId itemId, int amount)
        {
            if (amount <= 0)
            {
                return true;
            }

            ItemDefinition itemDefinition = ResolveItemDefinition(itemId);
            if (itemDefinition == null || _itemContainer == null)
            {
                return false;
            }

            if (!_itemContainer.CanFit(itemDefinition, amount))
            {
                return false;
            }

            // Feeds AddItem in chunks no larger than one stack, and AddItem tops up existing
            // stacks before it opens new ones. Example with max stack 10 and amount 25: chunks of
            // 10, 10 and 5.
            var remaining = amount;
            int effectiveMaxStack = _itemContainer.GetEffectiveMaxStack(itemDefinition);
            while (remaining > 0)
            {
                int chunk = Mathf.Min(remaining, effectiveMaxStack);
                _itemContainer.AddItem(new ItemStack(itemDefinition, chunk));
                remaining -= chunk;
            }

            return true;
        }

        /// <summary>
        /// True only for a RESOURCE-tagged definition whose ResourceId is set and which is also the
        /// registry's entry for that resource, so a second definition sharing the same ResourceId
        /// returns false. resourceType is set even when the result is false.
        /// </summary>
        public bool TryGetMirroredResource(ItemDefinition definition, out Enums.ResourceTypeEnum resourceType)
        {
            resourceType = definition != null ? definition.ResourceId : Enums.ResourceTypeEnum.NONE;
            if (definition == null || (definition.Tags & Enums.ItemTagEnum.RESOURCE) == 0 || resourceType == Enums.ResourceTypeEnum.NONE)
            {
                return false;
            }

            return _itemRegistry != null
                   && _itemRegistry.TryGetItemDefinition(resourceType, out ItemDefinition canonicalDefinition)
                   && canonicalDefinition == definition;
        }

        /// <summary>
        /// Converts the entity to its ItemId and defers to the id overload, so the same space check
        /// applies; an unmapped entity returns false.
        /// </summary>
        public bool TryAddItem(Enums.GameEntityId gameEntityId, int amount)
        {
            return _itemRegistry.TryGetItemDefinition(gameEntityId, out ItemDefinition itemDefinition)
                   && TryAddItem(itemDefinition.Id, amount);
        }

        /// <summary>
        /// Adds or removes units until the container holds targetQuantity of the definition; a
        /// target of 0 or less removes every unit.
        /// </summary>
        protected void SyncItemQuantity(ItemDefinition itemDefinition, int targetQuantity)
        {
            if (_itemContainer == null)
            {
                Debug.LogWarning("INVENTORY_CONTROLLER : ItemContainer reference is missing.", this);
                return;
            }

            if (itemDefinition == null)
            {
                return;
            }

            int currentQuantity = GetItemQuantity(itemDefinition);
            if (currentQuantity == targetQuantity)
            {
                return;
            }

            if (targetQuantity <= 0)
            {
                _itemContainer.RemoveItem(itemDefinition, currentQuantity);
                return;
            }

            if (currentQuantity > targetQuantity)
            {
                _itemContainer.RemoveItem(itemDefinition, currentQuantity - targetQuantity);
                return;
            }

            // Adds the difference in stack-sized chunks. Example: 3 held, target 10, max stack 5
            // gives remaining 7; the first chunk of 5 tops the 3 up to 5 and opens a stack of 3,
            // then a chunk of 2 follows.
            var remaining = targetQuantity - currentQuantity;
            int effectiveMaxStack = _itemContainer.GetEffectiveMaxStack(itemDefinition);
            while (remaining > 0)
            {
                int chunk = Mathf.Min(remaining, effectiveMaxStack);
                // AddItem returns the units it could not place. Any leftover means the container
                // is full, so the loop stops instead of retrying the same chunk forever.
                var preAdd = _itemContainer.AddItem(new ItemStack(itemDefinition, chunk));
                var added = chunk - preAdd;
                remaining -= added;

                if (preAdd > 0)
                {
                    Debug.LogWarning($"INVENTORY_CONTROLLER : Not enough inventory space to sync {itemDefinition.name} to {targetQuantity}.", this);
                    return;
                }
            }
        }

        /// <summary>
        /// Requires a non-null _itemContainer; each caller in this class checks it first.
        /// </summary>
        protected int GetItemQuantity(ItemDefinition itemDefinition)
        {
            var quantity = 0;
            for (var i = 0; i < _itemContainer.SlotCount; i++)
            {
                ItemSlot slot = _itemContainer.GetSlot(i);
                if (!slot.IsEmpty && slot.Stack.definition == itemDefinition) quantity += slot.Stack.quantity;
            }

            return quantity;
        }
    }
}
