/*
 * Holds a fixed row of ItemSlots built in Awake and applies add, place, remove, move and compact
 * operations to them, raising OnSlotChanged with the index of each slot it alters. A slot's
 * capacity is the container's stack override when positive, else the definition's stack size, the
 * same value each slot computes after Awake hands it that override and the allowed tags. With
 * _multiStack false, a definition may occupy only one slot, and AddItem, PlaceAt, CanFit and
 * CanFitAll all respect that rule. CanFit and CanFitAll repeat the counting AddItem does without
 * changing anything, so callers can check space before they commit.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Inventory
{
    public class ItemContainer : MonoBehaviour
    {
        /// <summary>
        /// Read only in Awake; SlotCount reports the length of the built array instead.
        /// </summary>
        [SerializeField] private int _slotCount = 6;
        [SerializeField] private bool _multiStack = true;
        /// <summary>
        /// Copied into each slot in Awake; NONE lets slots accept any item except spendable XP.
        /// </summary>
        [SerializeField] private Enums.ItemTagEnum _allowedTags;
        /// <summary>
        /// A positive value caps every slot at this size whatever the definition allows; 0 or less
        /// defers to the definition.
        /// </summary>
        [SerializeField] private int _maxStackOverride;

        /// <summary>
        /// Awake replaces this with a fresh array of empty slots, so any serialized contents are
        /// discarded at startup.
        /// </summary>
        [SerializeField] private ItemSlot[] _slots;
        public int SlotCount => _slots.Length;
        public ItemSlot GetSlot(int index) => _slots[index];

        public int MaxStackOverride => _maxStackOverride;
        public bool MultiStack => _multiStack;

        public event Action<int> OnSlotChanged;

        /// <summary>
        /// Used after bulk changes made directly on slots, since ItemSlot methods raise no events
        /// of their own.
        /// </summary>
        public void NotifyAllSlotsChanged()
        {
            for (var i = 0; i < _slots.Length; i++) OnSlotChanged?.Invoke(i);
        }

        public int GetEffectiveMaxStack(ItemDefinition definition)
        {
            if (_maxStackOverride > 0) return _maxStackOverride;
            return definition != null ? definition.EffectiveMaxStackSize : 0;
        }

        private void Awake()
        {
            _slots = new ItemSlot[_slotCount];
            for (var i = 0; i < _slotCount; i++)
            {
                _slots[i] = new ItemSlot();
                _slots[i].SetAllowedTags(_allowedTags);
                _slots[i].SetMaxStackOverride(_maxStackOverride);
            }
        }

        /// <summary>
        /// Raises OnSlotChanged only for slots that held something.
        /// </summary>
        public void Clear()
        {
            for (var i = 0; i < _slots.Length; i++)
            {
                if (_slots[i].IsEmpty) continue;
                _slots[i].Take();
                OnSlotChanged?.Invoke(i);
            }
        }

        /// <summary>
        /// Returns the units that did not fit, so 0 means everything was placed. Example with max
        /// stack 10, slot 0 holding 7 and 15 incoming: the first pass adds 3 to slot 0, the second
        /// opens a stack of 10 and one of 2, and the result is 0.
        /// </summary>
        public int AddItem(ItemStack incoming)
        {
            if (incoming == null || incoming.definition == null) return 0;

            var remaining = incoming.quantity;
            int effectiveMaxStack = GetEffectiveMaxStack(incoming.definition);
            // Topping up only applies to stackable items; with a capacity of 1 every existing
            // stack is already full.
            if (effectiveMaxStack > 1)
            {
                for (var i = 0; i < _slots.Length && remaining > 0; i++)
                {
                    ItemSlot slot = _slots[i];
                    // Merged units take on the existing stack's boundToRun, because only its
                    // quantity changes.
                    if (slot.IsEmpty || slot.Stack.definition != incoming.definition || slot.IsFull) continue;
                    int space = Mathf.Min(remaining, slot.RemainingSpace);
                    slot.Stack.quantity += space;
                    remaining -= space;
                    OnSlotChanged?.Invoke(i);
                }
            }

            // Without multi-stacking, a new slot is opened only if no slot already holds the
            // definition, and the break below limits it to one slot.
            if (remaining > 0 && (_multiStack || !ContainsDefinition(incoming.definition)))
            {
                for (var i = 0; i < _slots.Length && remaining > 0; i++)
                {
                    ItemSlot slot = _slots[i];
                    if (!slot.IsEmpty || !slot.CanAccept(incoming.definition)) continue;
                    int chunk = Mathf.Min(remaining, effectiveMaxStack);
                    // Clones the stack so that incoming itself is never stored; Place also clamps
                    // the chunk to this slot's capacity.
                    slot.Place(incoming.CloneWith(chunk));
                    remaining -= chunk;
                    OnSlotChanged?.Invoke(i);
                    if (!_multiStack) break;
                }
            }

            return remaining;
        }

        /// <summary>
        /// Places into one chosen slot only. Whatever is returned is logged and lost, not placed
        /// anywhere else.
        /// </summary>
        public int PlaceAt(int index, ItemStack stack)
        {
            if (stack == null || stack.definition == null) return 0;
            var remainder = PlaceAtLogic(index, stack);
            if (remainder > 0)
            {
                Debug.LogWarning($"ITEM_CONTAINER : {remainder} of {stack.definition.name} did not fit in slot {index} and was dropped.", this);    
            }
            return remainder;
        }
        
        private int PlaceAtLogic(int index, ItemStack stack)
        {
            // An out-of-range index, or a slot whose tags refuse the item, rejects the whole
            // stack.
            if (index < 0 || index >= _slots.Length) return stack.quantity;

            ItemSlot slot = _slots[index];
            if (!slot.CanAccept(stack.definition)) return stack.quantity;

            // Keeps the one-slot rule: if the definition sits in another slot, units merge there
            // up to its free space instead of landing at index, and the rest is returned.
            if (!_multiStack)
            {
                int existingIndex = FindSlotIndexOf(stack.definition);
                if (existingIndex >= 0 && existingIndex != index)
                {
                    ItemSlot existing = _slots[existingIndex];
                    int merge = Mathf.Min(stack.quantity, existing.RemainingSpace);
                    if (merge > 0)
                    {
                        existing.Stack.quantity += merge;
                        OnSlotChanged?.Invoke(existingIndex);
                    }
                    return stack.quantity - merge;
                }
            }

            // An occupied target, even one holding the same definition, rejects the whole stack;
            // nothing is merged into it.
            if (!slot.IsEmpty) return stack.quantity;

            // The passed stack is trimmed and stored itself, so the caller must not reuse it.
            // Example: 25 units with capacity 10 places 10 and returns 15.
            int targetCapacity = GetEffectiveMaxStack(stack.definition);
            int chunk = Mathf.Min(stack.quantity, targetCapacity);
            int remainder = stack.quantity - chunk;
            stack.quantity = chunk;
            slot.Place(stack);
            OnSlotChanged?.Invoke(index);
            
            return remainder;
        }

        /// <summary>
        /// Takes from the earliest matching slots first and returns how many units were removed,
        /// which is less than qty when the container holds fewer.
        /// </summary>
        public int RemoveItem(ItemDefinition item, int qty = 1)
        {
            var removed = 0;
            for (var i = 0; i < _slots.Length && removed < qty; i++)
            {
                ItemSlot slot = _slots[i];
                if (slot.IsEmpty || slot.Stack.definition != item) continue;
                int take = Mathf.Min(qty - removed, slot.Stack.quantity);
                slot.TakePartial(take);
                removed += take;
                OnSlotChanged?.Invoke(i);
            }

            // Compacts so that emptied slots leave no gaps; the indices of later stacks can
            // change.
            if (removed > 0) Compact();
            return removed;
        }

        /// <summary>
        /// An invalid index, a zero or negative qty, or an empty slot removes nothing and returns
        /// 0.
        /// </summary>
        public int RemoveAt(int index, int qty = 1)
        {
            if (index < 0 || index >= _slots.Length || qty <= 0) return 0;

            ItemSlot slot = _slots[index];
            if (slot.IsEmpty) return 0;

            int take = Mathf.Min(qty, slot.Stack.quantity);
            slot.TakePartial(take);
            OnSlotChanged?.Invoke(index);
            Compact();
            return take;
        }

        /// <summary>
        /// Shifts stacks toward the front while keeping their order, so [A, empty, B, empty, C]
        /// becomes [A, B, C, empty, empty]. dest only moves forward, so a slot skipped because its
        /// tags refuse one stack is not revisited for later stacks.
        /// </summary>
        public void Compact()
        {
            var dest = 0;
            for (var src = 0; src < _slots.Length; src++)
            {
                ItemSlot slot = _slots[src];
                if (slot.IsEmpty) continue;

                while (dest < src && (!_slots[dest].IsEmpty || !_slots[dest].CanAccept(slot.Stack.definition)))
                {
                    dest++;
                }

                // dest equal to src means the stack already sits in its earliest allowed position.
                if (dest < src)
                {
                    ItemStack moved = slot.Take();
                    _slots[dest].Place(moved);
                    OnSlotChanged?.Invoke(dest);
                    OnSlotChanged?.Invoke(src);
                }

                dest++;
            }
        }

        /// <summary>
        /// Indices are not range-checked here, unlike in RemoveAt, so callers must pass valid ones.
        /// Tries three moves in order: into an empty slot, a merge into a matching stack with room,
        /// then a swap when each slot accepts the other's item.
        /// </summary>
        public bool MoveItem(int fromIndex, int toIndex)
        {
            if (fromIndex == toIndex) return false;

            ItemSlot src = _slots[fromIndex];
            ItemSlot dst = _slots[toIndex];

            if (src.IsEmpty) return false;

            if (dst.IsEmpty)
            {
                if (!dst.CanAccept(src.Stack.definition)) return false;
                dst.Place(src.Take());
                OnSlotChanged?.Invoke(fromIndex);
                OnSlotChanged?.Invoke(toIndex);
                return true;
            }

            // A merge moves only what fits; the rest stays in the source slot and the call still
            // returns true.
            if (src.Stack.definition == dst.Stack.definition && !dst.IsFull)
            {
                int space = Mathf.Min(src.Stack.quantity, dst.RemainingSpace);
                dst.Stack.quantity += space;
                src.TakePartial(space);
                OnSlotChanged?.Invoke(fromIndex);
                OnSlotChanged?.Invoke(toIndex);
                return true;
            }

            // Also reached when both slots hold the same definition but the target is full, in
            // which case the two stacks swap.
            if (dst.CanAccept(src.Stack.definition) && src.CanAccept(dst.Stack.definition))
            {
                ItemStack tmp = src.Take();
                src.Place(dst.Take());
                dst.Place(tmp);
                OnSlotChanged?.Invoke(fromIndex);
                OnSlotChanged?.Invoke(toIndex);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Counts capacity without changing any slot: free space in partial stacks first, then one
        /// full stack for each accepting empty slot, as AddItem places them. A qty of 0 or less
        /// returns true for any non-null item.
        /// </summary>
        public bool CanFit(ItemDefinition item, int qty)
        {
            if (item == null) return false;

            var remaining = qty;
            int effectiveMaxStack = GetEffectiveMaxStack(item);
            bool alreadyPresent = ContainsDefinition(item);

            if (effectiveMaxStack > 1)
            {
                foreach (ItemSlot slot in _slots)
                {
                    if (remaining <= 0) break;
                    if (!slot.IsEmpty && slot.Stack.definition == item && !slot.IsFull)
                    {
                        remaining -= slot.RemainingSpace;
                    }
                }
            }

            if (remaining <= 0) return true;
            // Without multi-stacking, a definition already held can grow only within its existing
            // stack.
            if (!_multiStack && alreadyPresent) return false;

            foreach (ItemSlot slot in _slots)
            {
                if (remaining <= 0) break;
                if (!slot.IsEmpty || !slot.CanAccept(item)) continue;
                remaining -= effectiveMaxStack;
                // Only one new slot may be counted, matching the single placement AddItem makes in
                // this mode.
                if (!_multiStack) break;
            }

            return remaining <= 0;
        }

        /// <summary>
        /// Checks a whole batch at once. Quantities for the same definition are summed, and each
        /// empty slot can be claimed by only one definition, so two items that each need the last
        /// empty slot fail instead of both passing.
        /// </summary>
        public bool CanFitAll(IReadOnlyList<(ItemDefinition item, int qty)> entries)
        {
            if (entries == null || entries.Count == 0) return true;

            var demand = new Dictionary<ItemDefinition, int>();
            foreach ((ItemDefinition item, var qty) in entries)
            {
                if (qty <= 0) continue;
                // A null item with a positive quantity fails the whole batch; entries with zero or
                // negative quantity are ignored even when the item is null.
                if (item == null) return false;
                demand.TryGetValue(item, out var existing);
                demand[item] = existing + qty;
            }

            if (demand.Count == 0) return true;

            var emptyClaimed = new bool[_slots.Length];

            foreach (KeyValuePair<ItemDefinition, int> kv in demand)
            {
                ItemDefinition item = kv.Key;
                var remaining = kv.Value;
                int effectiveMaxStack = GetEffectiveMaxStack(item);
                bool alreadyPresent = ContainsDefinition(item);

                if (effectiveMaxStack > 1)
                {
                    for (var i = 0; i < _slots.Length && remaining > 0; i++)
                    {
                        ItemSlot slot = _slots[i];
                        if (!slot.IsEmpty && slot.Stack.definition == item && !slot.IsFull)
                        {
                            remaining -= slot.RemainingSpace;
                        }
                    }
                }

                if (remaining <= 0) continue;

                if (!_multiStack && alreadyPresent) return false;

                for (var i = 0; i < _slots.Length && remaining > 0; i++)
                {
                    ItemSlot slot = _slots[i];
                    if (emptyClaimed[i] || !slot.IsEmpty || !slot.CanAccept(item)) continue;
                    emptyClaimed[i] = true;
                    remaining -= effectiveMaxStack;
                    if (!_multiStack) break;
                }

                if (remaining > 0) return false;
            }

            return true;
        }

        bool ContainsDefinition(ItemDefinition item) => FindSlotIndexOf(item) >= 0;

        /// <summary>
        /// Returns the first slot that holds the definition, or -1.
        /// </summary>
        int FindSlotIndexOf(ItemDefinition item)
        {
            for (var i = 0; i < _slots.Length; i++)
            {
                if (!_slots[i].IsEmpty && _slots[i].Stack.definition == item)
                {
                    return i;

                }
            }

            return -1;
        }

        /// <summary>
        /// Sums across all slots, so a qty of 0 or less is always satisfied.
        /// </summary>
        public bool HasItem(ItemDefinition item, int qty = 1)
        {
            var total = 0;
            foreach (ItemSlot slot in _slots)
            {
                if (!slot.IsEmpty && slot.Stack.definition == item) total += slot.Stack.quantity;
            }

            return total >= qty;
        }

        /// <summary>
        /// Returns -1 when every slot is occupied.
        /// </summary>
        public int FirstEmptySlot()
        {
            for (var i = 0; i < _slots.Length; i++)
            {
                if (_slots[i].IsEmpty) return i;
            }

            return -1;
        }
    }
}
