/*
 * Routes a vault slot right-click to one of two handlers by the clicked item's tag flags: artifact
 * items go to the gear handler, mission items to the mission backpack handler. The index is
 * checked against the vault container, and empty slots are ignored before any handler is called.
 * Artifact is tested first, so an item flagged both ways reaches only the gear handler.
 */
using Inventory;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI.Inventory
{
    /// <summary>
    /// Single click dispatcher for the vault side : each slot right-click is routed by item
    /// nature (artifact -> gear equip, mission item -> mission backpack), each handler
    /// keeping its own interaction logic.
    /// </summary>
    public class VaultSlotClickRouter : MonoBehaviour, IInventorySlotClickHandler
    {
        public PointerEventData.InputButton TriggerButton => PointerEventData.InputButton.Right;

        [SerializeField] private InventoryControllerLogic _vaultInventoryController;
        [SerializeField] private GearEquipInteractionController _gearHandler;
        [SerializeField] private MissionBackpackInteractionController _missionHandler;

        public void OnSlotClicked(int slotIndex)
        {
            var container = _vaultInventoryController != null ? _vaultInventoryController.ItemContainer : null;
            // A missing controller or container logs a warning and drops the click.
            if (container == null)
            {
                Debug.LogWarning("VAULT_SLOT_CLICK_ROUTER : No vault inventory controller wired.", this);
                return;
            }

            // Out-of-range indices return silently, so GetSlot only sees a valid index.
            if (slotIndex < 0 || slotIndex >= container.SlotCount)
            {
                return;
            }

            var slot = container.GetSlot(slotIndex);
            if (slot.IsEmpty)
            {
                return;
            }

            var targetTag = slot.Stack.definition.Tags;
            if ((targetTag & Enums.ItemTagEnum.ARTIFACT) != 0)
            {
                // An unwired handler makes the click a silent no-op for that item kind.
                if (_gearHandler != null)
                {
                    _gearHandler.OnSlotClicked(slotIndex);
                }
            }
            else if ((targetTag & Enums.ItemTagEnum.MISSION) != 0)
            {
                if (_missionHandler != null)
                {
                    _missionHandler.OnSlotClicked(slotIndex);
                }
            }
            else
            {
                // Items with neither flag are only logged, never moved.
                Debug.Log($"VAULT_SLOT_CLICK_ROUTER : {slot.Stack.definition.name} is neither an artifact nor a mission item - nothing to move.", this);
            }
        }
    }
}
