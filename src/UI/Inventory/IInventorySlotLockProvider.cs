using System;

namespace UI.Inventory
{
    /// <summary>
    /// Locks a single inventory slot so the item inside neither moves nor changes while
    /// it lasts. Unrelated to ItemTagEnum.NOT_SELLABLE, which refuses a sale but still lets
    /// the item be rearranged.
    /// </summary>
    public interface IInventorySlotLockProvider
    {
        /// <summary>
        /// While true, the slot's item neither moves nor changes.
        /// </summary>
        bool IsSlotLocked(int slotIndex);

        /// <summary>Invoked when any slot's lock state changes.</summary>
        event Action OnSlotLockChanged;
    }
}
