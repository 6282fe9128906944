/*
 * Supplies the base panel controller with slot views already placed in the scene under one
 * container, instead of spawning them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UI.Inventory
{
    public class FixedSlotInventoryController : InventoryPanelControllerBase
    {
        [SerializeField]
        private RectTransform _slotAreaContainer;

        protected override IReadOnlyList<InventorySlotController> AcquireSlotViews()
        {
            // A missing container logs a warning and yields an empty list rather than null.
            if (_slotAreaContainer == null)
            {
                Debug.LogWarning("FixedSlotInventoryController is missing a _slotAreaContainer reference.", this);
                return System.Array.Empty<InventorySlotController>();
            }
            // Passing true also collects slot views on inactive objects.
            return _slotAreaContainer.GetComponentsInChildren<InventorySlotController>(true);
        }
    }
}
