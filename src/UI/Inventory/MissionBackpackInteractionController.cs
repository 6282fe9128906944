using Guild;
using Inventory;
using UnityEngine;
using UnityEngine.EventSystems;

namespace UI.Inventory
{
    /// <summary>
    /// Routes a right-click on a slot to the mission backpack inventory controller, based on which side the
    /// view is acting as : the mission side unloads into the vault, the vault side loads into the backpack.
    /// </summary>
    public class MissionBackpackInteractionController : MonoBehaviour, IInventorySlotClickHandler
    {
        public PointerEventData.InputButton TriggerButton => PointerEventData.InputButton.Right;

        public enum SideEnum
        {
            VAULT,
            MISSION
        }

        [SerializeField] private SideEnum _side;
        [SerializeField] private InventoryControllerLogic _vaultInventoryController;
        [SerializeField] private GuildMissionBackpackInventoryController _missionBackpackInventoryController;


        public void OnSlotClicked(int slotIndex)
        {
            if (!ReferencesAreResolved())
            {
                return;
            }

            var vaultContainer = _vaultInventoryController.ItemContainer;

            // The side is fixed by serialization: the same click means unload on the mission panel
            // and load on the vault panel.
            if (_side == SideEnum.MISSION)
            {
                // On the mission side the index refers to the backpack slot; on the vault side it
                // refers to the vault slot.
                _missionBackpackInventoryController.TryUnload(slotIndex, vaultContainer);
            }
            else
            {
                _missionBackpackInventoryController.TryLoad(vaultContainer, slotIndex);
            }
        }


        /// <summary>
        /// Both references are checked per click, so missing wiring logs a warning on each click
        /// rather than failing silently once.
        /// </summary>
        private bool ReferencesAreResolved()
        {
            if (_vaultInventoryController == null || _vaultInventoryController.ItemContainer == null)
            {
                Debug.LogWarning("MISSION_BACKPACK_INTERACTION : No vault inventory controller wired.", this);
                return false;
            }

            if (_missionBackpackInventoryController == null)
            {
                Debug.LogWarning("MISSION_BACKPACK_INTERACTION : No mission backpack controller wired.", this);
                return false;
            }

            return true;
        }
    }
}
