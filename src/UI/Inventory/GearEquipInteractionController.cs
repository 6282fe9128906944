/*
 * Handles right-clicks on inventory slots to move gear between a source inventory and the player's
 * gear inventory. Each instance is set in the inspector to one side. On the gear side, a click
 * asks the gear controller to unequip that slot into the source inventory. On the source side, it
 * equips the clicked item and removes one unit from the source slot only when equipping succeeds.
 * Both references are checked on every click, so a half-wired instance logs a warning and does
 * nothing.
 */
using Inventory;
using Player;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI.Inventory
{
    public class GearEquipInteractionController : MonoBehaviour, IInventorySlotClickHandler
    {
        public enum SideEnum
        {
            SOURCE,
            GEAR
        }

        [SerializeField]
        private SideEnum _side;

        [SerializeField]
        private InventoryControllerLogic _sourceInventoryController;

        [SerializeField]
        private PlayerGearInventoryController _gearInventoryController;

        public PointerEventData.InputButton TriggerButton => PointerEventData.InputButton.Right;

        public void OnSlotClicked(int slotIndex)
        {
            if (!ReferencesAreResolved())
            {
                return;
            }
            if (_side == SideEnum.GEAR)
            {
                _gearInventoryController.TryUnequip(slotIndex, _sourceInventoryController);
            }
            else
            {
                EquipFromSource(slotIndex);
            }
        }

        private void EquipFromSource(int slotIndex)
        {
            ItemContainer itemContainer = _sourceInventoryController.ItemContainer;
            // Out-of-range indices and empty slots are ignored silently, unlike missing
            // references, which log.
            if (slotIndex >= 0 && slotIndex < itemContainer.SlotCount)
            {
                ItemSlot slot = itemContainer.GetSlot(slotIndex);
                if (!slot.IsEmpty)
                {
                    ItemDefinition definition = slot.Stack.definition;
                    if (_gearInventoryController.TryEquip(definition, slot.Stack.boundToRun))
                    {
                        // Removal happens only after a successful equip, so a failed equip leaves
                        // the stack untouched; exactly one unit is removed whatever the stack
                        // size.
                        itemContainer.RemoveAt(slotIndex, 1);
                    }
                }
            }
        }

        private bool ReferencesAreResolved()
        {
            if (_sourceInventoryController == null || _sourceInventoryController.ItemContainer == null)
            {
                Debug.LogWarning("GEAR_EQUIP_INTERACTION : No source inventory controller wired.", this);
                return false;
            }
            if (_gearInventoryController == null)
            {
                Debug.LogWarning("GEAR_EQUIP_INTERACTION : No gear inventory controller wired.", this);
                return false;
            }
            return true;
        }
    }
}
