/*
 * Holds at most one ItemStack and decides what it may hold. The owning container's Awake sets a
 * tag filter and an optional stack-size cap, which govern acceptance and capacity, and Place, Take
 * and TakePartial move stacks in and out without raising any events.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Inventory
{
    [Serializable]
    public class ItemSlot
    {
        [SerializeField] ItemStack _stack;
        /// <summary>
        /// These fields are not serialized, so they fall back to NONE and 0 until the container's
        /// Awake sets them again.
        /// </summary>
        Enums.ItemTagEnum _allowedTags;
        int _maxStackOverride;

        /// <summary>
        /// A stack with a quantity of 0 or less counts as empty even when it is not null.
        /// </summary>
        public bool IsEmpty => _stack == null || _stack.quantity <= 0;
        public ItemStack Stack => _stack;
        /// <summary>
        /// Returns 0 for an empty slot, so IsFull is false there.
        /// </summary>
        public int RemainingSpace => IsEmpty ? 0 : GetCapacity(_stack.definition) - _stack.quantity;
        public bool IsFull => !IsEmpty && RemainingSpace <= 0;
        public bool IsStackable => !IsEmpty && GetCapacity(_stack.definition) > 1;

        public void SetAllowedTags(Enums.ItemTagEnum allowedTags) => _allowedTags = allowedTags;
        public void SetMaxStackOverride(int maxStackOverride) => _maxStackOverride = maxStackOverride;

        public int GetCapacity(ItemDefinition item)
        {
            if (_maxStackOverride > 0) return _maxStackOverride;
            return item != null ? item.EffectiveMaxStackSize : 0;
        } 

        public bool CanAccept(ItemDefinition item)
        {
            if (item == null) return false;
            if (item.IsSpendableXp) return false;
            // NONE means no filter; otherwise the item needs at least one tag in common with the
            // allowed set.
            if (_allowedTags == Enums.ItemTagEnum.NONE) return true;
            return (item.Tags & _allowedTags) != 0;
        }

        /// <summary>
        /// Replaces any stack already present, so callers check IsEmpty first; the given stack's
        /// quantity is clamped to capacity in place.
        /// </summary>
        public bool Place(ItemStack stack)
        {
            if (stack == null || !CanAccept(stack.definition)) return false;

            stack.quantity = Mathf.Min(stack.quantity, GetCapacity(stack.definition));
            _stack = stack;
            return true;
        }

        public ItemStack Take()
        {
            ItemStack taken = _stack;
            _stack = null;
            return taken;
        }

        /// <summary>
        /// Removes up to qty and returns those units as a new stack, so asking for 8 from 5 returns
        /// 5 and empties the slot. Returns null for an empty slot or a zero or negative qty.
        /// </summary>
        public ItemStack TakePartial(int qty)
        {
            if (IsEmpty || qty <= 0) return null;
            qty = Mathf.Min(qty, _stack.quantity);
            _stack.quantity -= qty;

            ItemStack split = _stack.CloneWith(qty);
            if (_stack.quantity <= 0) _stack = null;
            return split;
        }
    }
}
