using Inventory;
using TMPro;
using UI.Tooltip;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI.Inventory
{
    /// <summary>
    /// UI view for one inventory slot. Reads its ItemSlot data from the existing inventory
    /// hierarchy, owns no item state, and routes clicks through an IInventorySlotClickHandler.
    /// The slot can either present an inventory item (Bind + Refresh) or show custom
    /// content carrying its own icon and tooltip (ShowCustom), which stays until
    /// explicitly changed.
    /// </summary>
    public class InventorySlotController : MonoBehaviour, IPointerClickHandler
    {
        [SerializeField] private Image _iconImage;
        [SerializeField] private TMP_Text _quantityText;
        [SerializeField] private TMP_Text _priceText;
        [SerializeField] private Color _lockedIconColor = new(1f, 1f, 1f, 0.35f);
        [SerializeField] private GameObject _lockedMarker;
        [SerializeField] private GameObject _explorationBoundMarker;

        private ItemSlot _itemSlot;
        private int _slotIndex = -1;
        private IInventorySlotClickHandler _clickHandler;
        private bool _isLocked;
        private bool _isRunBound;
        private bool _alwaysShowQuantity;
        private Color _unlockedIconColor = Color.white;
        private bool _unlockedIconColorCaptured;
        private TooltipTrigger _tooltipTrigger;
        private bool _tooltipTriggerResolved;
        private bool _hasCustomContent;
        private string _customTooltipName;
        private string _customTooltipText;

        /// <summary>
        /// True when the slot shows explicit custom content instead of a bound inventory item.
        /// </summary>
        public bool HasCustomContent => _hasCustomContent;

        /// <summary>
        /// Tooltip title of the custom content.
        /// </summary>
        public string CustomTooltipName => _customTooltipName;

        /// <summary>
        /// Tooltip description of the custom content.
        /// </summary>
        public string CustomTooltipText => _customTooltipText;

        /// <summary>
        /// Sprite displayed by the icon while the slot shows custom content, null otherwise.
        /// </summary>
        public Sprite CustomIcon => _hasCustomContent && _iconImage != null ? _iconImage.sprite : null;

        /// <summary>
        /// The inventory slot backing this view. Null for custom content.
        /// </summary>
        public ItemSlot InventoryItem => _itemSlot;

        /// <summary>
        /// The container slot index backing this view, or -1 for custom content.
        /// </summary>
        public int SlotIndex => _slotIndex;

        /// <summary>
        /// Whether the slot renders as locked.
        /// </summary>
        public bool IsLocked => _isLocked;

        /// <summary>
        /// Whether the slot carries the run mark.
        /// </summary>
        public bool IsRunBound => _isRunBound;

        /// <summary>
        /// The index and click handler are fixed here; later Refresh calls keep them and only
        /// update content and state.
        /// </summary>
        public void Bind(ItemSlot slot, int slotIndex, IInventorySlotClickHandler clickHandler, bool isLocked = false, bool isRunBound = false)
        {
            _slotIndex = slotIndex;
            _clickHandler = clickHandler;
            Refresh(slot, isLocked, isRunBound);
        }

        public void Refresh(ItemSlot slot, bool isLocked = false, bool isRunBound = false)
        {
            _itemSlot = slot;
            // Any Refresh ends custom content, since the slot again reflects a container slot.
            _hasCustomContent = false;

            var isOccupied = slot != null && !slot.IsEmpty;
            // Lock and run marks are dropped on empty slots so markers never show on an empty
            // cell.
            _isLocked = isLocked && isOccupied;
            _isRunBound = isRunBound && isOccupied;
            // Runs before the empty check so markers and tint also reset when the slot becomes
            // empty.
            RefreshStatePresentation();

            if (slot == null || slot.IsEmpty)
            {
                _iconImage.enabled = false;
                _quantityText.enabled = false;
                SetUnitPrice(null);
                RefreshTooltip();
                return;
            }

            _iconImage.sprite = slot.Stack.definition.GameEntityReference.InventoryIconIllustration;
            _iconImage.enabled = _iconImage.sprite != null;
            // Without the override, the label shows only for stackable items whose count is not 1,
            // so a count of 0 on a stackable item still shows.
            var shouldShowQuantity = _alwaysShowQuantity
                ? true
                : slot.IsStackable && slot.Stack.quantity != 1;
            // The text is always updated even when hidden, so enabling the label later shows the
            // current count.
            _quantityText.text = slot.Stack.quantity.ToString();
            _quantityText.enabled = shouldShowQuantity;
            RefreshTooltip();
        }

        /// <summary>
        /// Shows custom content : a fixed icon, a quantity, and a tooltip. No inventory item
        /// is bound, so the slot dispatches no clicks. The content stays until the next Bind,
        /// Refresh, or ShowCustom.
        /// </summary>
        public void ShowCustom(Sprite icon, int quantity, string tooltipName, string tooltipText)
        {
            _itemSlot = null;
            _slotIndex = -1;
            _clickHandler = null;
            _isLocked = false;
            _isRunBound = false;

            _hasCustomContent = true;
            _customTooltipName = tooltipName;
            _customTooltipText = tooltipText;

            RefreshStatePresentation();

            _iconImage.sprite = icon;
            _iconImage.enabled = icon != null;
            _quantityText.text = quantity.ToString();
            // Unlike bound items there is no stackable check here; any quantity other than 1 is
            // shown.
            _quantityText.enabled = _alwaysShowQuantity || quantity != 1;
            SetUnitPrice(null);
            RefreshTooltip();
        }

        public void SetAlwaysShowQuantity(bool alwaysShowQuantity)
        {
            _alwaysShowQuantity = alwaysShowQuantity;
        }

        /// <summary>
        /// Displays the unit price in the slot's price label ; null hides it.
        /// </summary>
        public void SetUnitPrice(int? unitPrice)
        {
            if (_priceText == null)
            {
                return;
            }

            if (unitPrice.HasValue)
            {
                _priceText.text = unitPrice.Value.ToString();
                _priceText.enabled = true;
            }
            else
            {
                _priceText.enabled = false;
            }
        }

        private void RefreshStatePresentation()
        {
            if (_iconImage != null)
            {
                // The icon's first colour is captured once as the unlocked tint, so repeated lock
                // toggles do not compound the locked colour.
                if (!_unlockedIconColorCaptured)
                {
                    _unlockedIconColor = _iconImage.color;
                    _unlockedIconColorCaptured = true;
                }

                _iconImage.color = _isLocked ? _lockedIconColor : _unlockedIconColor;
            }

            if (_lockedMarker != null)
            {
                _lockedMarker.SetActive(_isLocked);
            }

            if (_explorationBoundMarker != null)
            {
                _explorationBoundMarker.SetActive(_isRunBound);
            }
        }

        private void RefreshTooltip()
        {
            // Looked up once, including inactive children, and cached even when none exists.
            if (!_tooltipTriggerResolved)
            {
                _tooltipTrigger = GetComponentInChildren<TooltipTrigger>(true);
                _tooltipTriggerResolved = true;
            }

            if (_tooltipTrigger != null)
            {
                _tooltipTrigger.RefreshContent();
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Only the handler's own button triggers; a slot with no handler, such as custom
            // content, ignores all clicks.
            if (_clickHandler == null || eventData.button != _clickHandler.TriggerButton)
            {
                return;
            }

            // Clicks on empty or custom slots are never forwarded, so handlers always receive an
            // index of an occupied bound slot.
            if (_slotIndex < 0 || _itemSlot == null || _itemSlot.IsEmpty)
            {
                return;
            }

            _clickHandler.OnSlotClicked(_slotIndex);
        }
    }
}
