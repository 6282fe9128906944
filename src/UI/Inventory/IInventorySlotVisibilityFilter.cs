using Inventory;

namespace UI.Inventory
{
    /// <summary>
    /// Decides whether an inventory slot is shown at all. A filtered slot keeps its index,
    /// so the items it holds stay where they are when the filter lifts.
    /// </summary>
    public interface IInventorySlotVisibilityFilter
    {
        /// <summary>
        /// Returning false only hides the slot; its index and contents stay.
        /// </summary>
        bool IsSlotVisible(ItemSlot slot);
    }
}
