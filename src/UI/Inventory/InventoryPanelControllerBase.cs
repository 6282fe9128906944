using System;
using System.Collections.Generic;
using Inventory;
using Managers;
using Player;
using UnityEngine;

namespace UI.Inventory
{
    /// <summary>
    /// Base lifecycle shared by the inventory panels : subscribing to the ItemContainer's
    /// slot-changed event, resolving the slot lock state, and rebinding slot views.
    /// Subclasses supply the slot views.
    /// </summary>
    public abstract class InventoryPanelControllerBase : MonoBehaviour
    {
        /// <summary>
        /// Slot index i of this container maps to slot view i; binding, refresh and change events
        /// all rely on that order.
        /// </summary>
        [SerializeField] protected ItemContainer _itemContainer;
        /// <summary>
        /// Serialized as a MonoBehaviour so any component can be wired; the interface checks happen
        /// at bind time, and the same object may also supply prices and a visibility filter.
        /// </summary>
        [SerializeField] protected MonoBehaviour _slotClickHandlerObject;
        /// <summary>
        /// When true, the quantity label is shown even on slots holding a single unit.
        /// </summary>
        [SerializeField] protected bool _alwaysShowQuantity = false;
        /// <summary>
        /// Optional : the mono that owns the per-slot lock state (must implement
        /// IInventorySlotLockProvider). When unset, the panel falls back to an IInventorySlotLockProvider
        /// component already present on the item container.
        /// </summary>
        [SerializeField] protected MonoBehaviour _slotLockProviderObject;
        private IInventorySlotLockProvider _slotLockProvider;
        private IInventorySlotPriceProvider _slotPriceProvider;

        /// <summary>
        /// Optional visibility filter : when the slot click handler implements
        /// IInventorySlotVisibilityFilter, filtered slots are hidden.
        /// </summary>
        private IInventorySlotVisibilityFilter _slotVisibilityFilter;

        /// <summary>
        /// Gear lock controller, resolved from the player instance.
        /// </summary>
        private PlayerGearInventoryController _gearController;

        /// <summary>
        /// True when the panel subscribed to the gear controller's lock changes in addition to
        /// the lock provider.
        /// </summary>
        private bool _gearControllerSubscribed;

        /// <summary>
        /// Starts empty so a slot-changed or lock event arriving before the first bind refreshes
        /// nothing instead of indexing a null list.
        /// </summary>
        private IReadOnlyList<InventorySlotController> _boundSlots = Array.Empty<InventorySlotController>();

        /// <summary>
        /// The player's run backpack controller, when it uses this panel's item container.
        /// </summary>
        private PlayerInventoryController _runBackpackController;

        /// <summary>
        /// Acquires the slot views to bind. Called once per OnEnable.
        /// </summary>
        protected abstract IReadOnlyList<InventorySlotController> AcquireSlotViews();

        /// <summary>
        /// Warn when the acquired views cover fewer slots than the container holds. When false,
        /// the bind loop simply stops at the available views.
        /// </summary>
        protected virtual bool WarnOnMissingSlotViews => true;

        protected virtual void OnEnable()
        {
            if (_itemContainer == null)
            {
                Debug.LogWarning($"{GetType().Name} is missing an ItemContainer reference.", this);
                return;
            }

            // Subscribed before anything is resolved; OnDisable unsubscribes the same handler, so
            // every open must pair with a close or events are delivered twice.
            _itemContainer.OnSlotChanged += OnSlotChanged;
            _slotLockProvider = ResolveSlotLockProvider();
            if (_slotLockProvider != null)
            {
                _slotLockProvider.OnSlotLockChanged += RefreshAllSlots;
            }

            _gearController = ResolveGearController();
            // When the gear controller is itself the lock provider it is already subscribed above;
            // subscribing again would refresh every slot twice per lock change.
            _gearControllerSubscribed = _gearController != null && !ReferenceEquals(_gearController, _slotLockProvider);
            if (_gearControllerSubscribed)
            {
                _gearController.OnSlotLockChanged += RefreshAllSlots;
            }

            // Resolved before binding because IsSlotRunBound reads it for each slot during
            // BindSlots.
            _runBackpackController = ResolveRunBackpackController();

            // Binding comes last so the lock provider, gear controller and backpack are resolved
            // for the first render.
            BindSlots(AcquireSlotViews());
        }

        protected virtual void OnDisable()
        {
            if (_itemContainer != null)
            {
                _itemContainer.OnSlotChanged -= OnSlotChanged;
            }

            if (_slotLockProvider != null)
            {
                _slotLockProvider.OnSlotLockChanged -= RefreshAllSlots;
            }

            // The flag, not just a non-null reference, decides the unsubscribe, so a gear
            // controller that doubles as the lock provider is not detached twice.
            if (_gearControllerSubscribed && _gearController != null)
            {
                _gearController.OnSlotLockChanged -= RefreshAllSlots;
            }

            // Cleared on every close : the gear controller may not exist at the next open.
            _gearControllerSubscribed = false;
        }

        protected void BindSlots(IReadOnlyList<InventorySlotController> slots)
        {
            _boundSlots = slots;
            // Fewer views than slots is allowed: the extra container slots are never shown. More
            // views than slots leaves the surplus views unbound.
            if (WarnOnMissingSlotViews && slots.Count < _itemContainer.SlotCount)
            {
                Debug.LogWarning(
                    $"{GetType().Name} : found {slots.Count} slot view(s) but ItemContainer has {_itemContainer.SlotCount} slot(s) on {name}.",
                    this);
            }

            var clickHandler = ResolveSlotClickHandler();
            // Price provider and visibility filter are read from the click handler object each
            // bind; a handler that does not implement them turns those features off.
            _slotPriceProvider = _slotClickHandlerObject as IInventorySlotPriceProvider;
            _slotVisibilityFilter = _slotClickHandlerObject as IInventorySlotVisibilityFilter;
            // Example: 12 views over a 10-slot container binds indexes 0 to 9 only.
            var boundCount = Mathf.Min(slots.Count, _itemContainer.SlotCount);
            for (var index = 0; index < boundCount; index++)
            {
                var slotController = slots[index];
                if (slotController == null)
                {
                    // Null entries in the view list are skipped, so a gap in the list leaves that
                    // container slot undisplayed without shifting the others.
                    continue;
                }

                var slot = _itemContainer.GetSlot(index);
                // Set before Bind because Bind renders immediately and reads this flag for the
                // quantity label.
                slotController.SetAlwaysShowQuantity(_alwaysShowQuantity);
                slotController.Bind(slot, index, clickHandler, IsSlotLocked(index), IsSlotRunBound(index));
                ApplyUnitPrice(slotController, slot);
                ApplyVisibility(slotController, slot);
            }
        }

        private void ApplyVisibility(InventorySlotController slotController, ItemSlot slot)
        {
            // Empty slots are always visible, so the filter only ever hides occupied slots and the
            // grid layout keeps its empty cells.
            var isVisible = _slotVisibilityFilter == null || slot == null || slot.IsEmpty || _slotVisibilityFilter.IsSlotVisible(slot);

            // Only toggled on change, avoiding redundant enable and disable callbacks on the slot
            // object.
            if (slotController.gameObject.activeSelf != isVisible)
            {
                slotController.gameObject.SetActive(isVisible);
            }
        }

        /// <summary>
        /// Shows the unit price on the slot when the price provider has one for the item,
        /// otherwise hides it.
        /// </summary>
        private void ApplyUnitPrice(InventorySlotController slotController, ItemSlot slot)
        {
            if (_slotPriceProvider == null || slot == null || slot.IsEmpty
                || !_slotPriceProvider.TryGetUnitPrice(slot.Stack.definition, out var unitPrice))
            {
                slotController.SetUnitPrice(null);
                return;
            }

            slotController.SetUnitPrice(unitPrice);
        }

        /// <summary>
        /// Lock changes carry no slot index, so every bound slot is refreshed.
        /// </summary>
        private void RefreshAllSlots()
        {
            // Clamped the same way as the bind loop so a list longer than the container never
            // reads a missing slot.
            var slotCount = Mathf.Min(_boundSlots.Count, _itemContainer.SlotCount);
            for (var index = 0; index < slotCount; index++)
            {
                RefreshSlot(index);
            }
        }

        private void RefreshSlot(int slotIndex)
        {
            var slotController = _boundSlots[slotIndex];
            if (slotController == null)
            {
                return;
            }

            var slot = _itemContainer.GetSlot(slotIndex);

            slotController.Refresh(slot, IsSlotLocked(slotIndex), IsSlotRunBound(slotIndex));
            ApplyUnitPrice(slotController, slot);
            ApplyVisibility(slotController, slot);
        }

        private bool IsSlotLocked(int slotIndex)
        {
            return _slotLockProvider != null && _slotLockProvider.IsSlotLocked(slotIndex);
        }

        /// <summary>
        /// A slot carries the run mark when the carried item is bound to the run : through the
        /// gear controller, or as a guild item held in the run backpack.
        /// </summary>
        private bool IsSlotRunBound(int slotIndex)
        {
            var slot = _itemContainer.GetSlot(slotIndex);
            if (slot == null || slot.IsEmpty)
            {
                return false;
            }

            // Gear binding is checked first; an item can also carry the mark only through the
            // guild quantity rule below.
            if (_gearController != null && _gearController.IsBoundToRun(slot.Stack))
            {
                return true;
            }

            // Any guild stock of the same item definition marks the slot, regardless of how many
            // units this slot holds.
            return _runBackpackController != null
                && _runBackpackController.ShowsGuildItems
                && _runBackpackController.GetGuildQuantity(slot.Stack.definition) > 0;
        }

        /// <summary>
        /// Resolves the player's run backpack when it uses this panel's item container, null otherwise.
        /// </summary>
        private PlayerInventoryController ResolveRunBackpackController()
        {
            var player = GlobalManager.GameContext != null ? GlobalManager.GameContext.PlayerInstance : null;
            var controller = player != null ? player.InventoryController : null;

            // Only returned when the player's backpack shares this exact container, so the guild
            // mark never appears on unrelated panels.
            return controller != null && controller.ItemContainer == _itemContainer
                ? controller
                : null;
        }

        private IInventorySlotLockProvider ResolveSlotLockProvider()
        {
            if (_slotLockProviderObject != null)
            {
                if (_slotLockProviderObject is IInventorySlotLockProvider serializedProvider)
                {
                    return serializedProvider;
                }

                Debug.LogWarning(
                    $"{GetType().Name} : {_slotLockProviderObject.GetType().Name} is not an {nameof(IInventorySlotLockProvider)} on {name}.",
                    this);
                // A wired object of the wrong type disables locks instead of falling back to the
                // container component.
                return null;
            }

            return _itemContainer != null ? _itemContainer.GetComponent<IInventorySlotLockProvider>() : null;
        }

        /// <summary>
        /// Resolves the player's gear lock controller. It is looked up per open rather than
        /// serialized. Null when there is no player instance.
        /// </summary>
        private static PlayerGearInventoryController ResolveGearController()
        {
            var player = GlobalManager.GameContext != null ? GlobalManager.GameContext.PlayerInstance : null;

            return player != null ? player.GearInventoryController : null;
        }

        private IInventorySlotClickHandler ResolveSlotClickHandler()
        {
            if (_slotClickHandlerObject == null)
            {
                return null;
            }

            if (_slotClickHandlerObject is IInventorySlotClickHandler clickHandler)
            {
                return clickHandler;
            }

            Debug.LogWarning(
                $"{GetType().Name} : {_slotClickHandlerObject.GetType().Name} is not an {nameof(IInventorySlotClickHandler)} on {name}.",
                this);
            return null;
        }

        private void OnSlotChanged(int slotIndex)
        {
            // Indexes outside the bound views are ignored, such as slots beyond the available
            // views or events before any bind.
            if (slotIndex < 0 || slotIndex >= _boundSlots.Count)
            {
                return;
            }

            RefreshSlot(slotIndex);
        }
    }
}
