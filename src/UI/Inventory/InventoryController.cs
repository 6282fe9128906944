/*
 * Builds slot views at runtime by instantiating a prefab once per container slot inside a grid,
 * and hands the list to the base panel controller, which matches views to slots by index. On
 * enable it first hooks a resize watcher onto the outer container, then runs the base enable
 * logic, then forces a canvas update and layout rebuild. Each acquisition destroys the previous
 * children, reconfigures the grid from the prefab's size and the inspector settings, and refills
 * the list. Empty slots can be hidden, which leaves null entries in the list, and the base class
 * is told not to warn about them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Inventory
{
    public class InventoryController : InventoryPanelControllerBase
    {
        /// <summary>
        /// Added at runtime to the outer container so its dimension-change callback can be
        /// forwarded to this controller as a plain delegate.
        /// </summary>
        private class SlotAreaResizeWatcher : UIBehaviour
        {
            public System.Action OnDimensionsChanged;

            protected override void OnRectTransformDimensionsChange()
            {
                OnDimensionsChanged?.Invoke();
            }
        }

        [SerializeField]
        private GameObject _slotPrefab;

        [SerializeField]
        private RectTransform _slotArea;

        [SerializeField]
        private RectTransform _slotAreaContainer;

        [SerializeField]
        private TextAnchor _childAlignment;

        [SerializeField]
        private bool _hideEmptySlots;

        [SerializeField]
        private GridLayoutGroup.Constraint _gridConstraint;

        [SerializeField]
        private int _gridConstraintCount = 1;

        private SlotAreaResizeWatcher _resizeWatcher;

        private readonly List<InventorySlotController> _spawnedSlots = new List<InventorySlotController>();

        protected override void OnEnable()
        {
            // With any of these missing, neither the watcher nor the base enable runs, so no slots
            // are built.
            if (_slotPrefab == null || _slotArea == null || _itemContainer == null)
            {
                Debug.LogWarning("InventoryController is missing references.", this);
            }
            else
            {
                SetupResizeWatcher();
                base.OnEnable();
                // Forcing the canvas and layout here sizes the grid right away instead of waiting
                // for the next layout pass.
                Canvas.ForceUpdateCanvases();
                LayoutRebuilder.ForceRebuildLayoutImmediate(_slotArea);
            }
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            if (_resizeWatcher != null)
            {
                // Only the handler is removed; the watcher component stays on the container and is
                // found again by the next enable, which subscribes once more.
                _resizeWatcher.OnDimensionsChanged -= OnSlotAreaResized;
            }
        }

        protected override IReadOnlyList<InventorySlotController> AcquireSlotViews()
        {
            ClearSlotArea();
            ConfigureLayoutFromPrefab();
            for (int i = 0; i < _itemContainer.SlotCount; i++)
            {
                // Views bind to slots by index, so a hidden empty slot keeps its place as a null view.
                if (_hideEmptySlots && _itemContainer.GetSlot(i).IsEmpty)
                {
                    _spawnedSlots.Add(null);
                    continue;
                }
                // If the prefab root lacks InventorySlotController, GetComponent returns null and
                // a null view is stored for this slot.
                InventorySlotController slotView = Object.Instantiate(_slotPrefab, _slotArea).GetComponent<InventorySlotController>();
                _spawnedSlots.Add(slotView);
            }
            return _spawnedSlots;
        }

        /// <summary>
        /// Hidden empty slots are expected nulls, so the missing-view warning is only wanted when
        /// hiding is off.
        /// </summary>
        protected override bool WarnOnMissingSlotViews => !_hideEmptySlots;

        /// <summary>
        /// Runs whenever the container's rect changes size, so both rects are laid out again at
        /// once.
        /// </summary>
        private void OnSlotAreaResized()
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(_slotAreaContainer);
            LayoutRebuilder.ForceRebuildLayoutImmediate(_slotArea);
        }

        private void SetupResizeWatcher()
        {
            if (_slotAreaContainer == null)
            {
                return;
            }
            _resizeWatcher = _slotAreaContainer.GetComponent<SlotAreaResizeWatcher>();
            if (_resizeWatcher == null)
            {
                _resizeWatcher = _slotAreaContainer.gameObject.AddComponent<SlotAreaResizeWatcher>();
            }
            _resizeWatcher.OnDimensionsChanged += OnSlotAreaResized;
        }

        private void ClearSlotArea()
        {
            _spawnedSlots.Clear();
            // Iterates backwards so the remaining child indices stay valid. Unparenting before the
            // deferred Destroy takes the child out of childCount and the grid immediately. Edit
            // mode cannot use Destroy, so DestroyImmediate is used there.
            for (int i = _slotArea.childCount - 1; i >= 0; i--)
            {
                GameObject child = _slotArea.GetChild(i).gameObject;
                if (Application.isPlaying)
                {
                    child.transform.SetParent(null, worldPositionStays: false);
                    Object.Destroy(child);
                }
                else
                {
                    Object.DestroyImmediate(child);
                }
            }
        }

        /// <summary>
        /// Adds a GridLayoutGroup if there is none and sizes its cells to the prefab's rect. The
        /// constraint count is floored at 1, so an inspector value of 0 becomes 1.
        /// </summary>
        private void ConfigureLayoutFromPrefab()
        {
            GridLayoutGroup gridLayoutGroup = _slotArea.GetComponent<GridLayoutGroup>();
            if (gridLayoutGroup == null)
            {
                gridLayoutGroup = _slotArea.gameObject.AddComponent<GridLayoutGroup>();
            }
            if (_slotPrefab.TryGetComponent<RectTransform>(out var prefabRect))
            {
                gridLayoutGroup.cellSize = prefabRect.rect.size;
            }
            gridLayoutGroup.childAlignment = _childAlignment;
            gridLayoutGroup.startCorner = GridLayoutGroup.Corner.UpperLeft;
            gridLayoutGroup.startAxis = GridLayoutGroup.Axis.Horizontal;
            gridLayoutGroup.constraint = _gridConstraint;
            gridLayoutGroup.constraintCount = Mathf.Max(1, _gridConstraintCount);
        }
    }
}
