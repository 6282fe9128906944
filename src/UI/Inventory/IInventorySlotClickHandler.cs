using UnityEngine.EventSystems;

namespace UI.Inventory
{
    /// <summary>
    /// Extension point for inventory slots, typically used to open item-specific dialogs
    /// in inventory-like interfaces.
    /// </summary>
    public interface IInventorySlotClickHandler
    {
        /// <summary>
        /// Mouse button whose release triggers OnSlotClicked. Returns UnityEngine.EventSystems.PointerEventData.InputButton.Left for the default left click.
        /// </summary>
        PointerEventData.InputButton TriggerButton { get; }

        /// <summary>
        /// Invoked when the trigger click lands on a slot, before this slot's own
        /// handling. May mark the slot as handled to stop the click from propagating
        /// further.
        /// </summary>
        void OnSlotClicked(int slotIndex);
    }
}
