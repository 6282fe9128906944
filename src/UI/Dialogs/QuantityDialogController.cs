/*
 * A single-instance quantity picker. Open takes a QuantityDialogRequest, stores its callbacks,
 * unit price, maximum and optional budget, lays out the panel, and starts at quantity 1. The
 * slider and the minus and plus buttons all go through SetQuantity, which clamps the value,
 * recomputes the total against the budget and refreshes every display, so the controls never
 * disagree. Confirm, the close button, Cancel input and Withdraw all end in Close, which clears
 * the pending state before invoking at most one of the request's callbacks.
 */
using Managers;

using System;

using TMPro;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace UI.Dialogs
{
    public class QuantityDialogController: MonoBehaviour
    {
        // Used when a request doesn't name one, so a caller that predates TotalLabelKey isn't handed a
        // label that fails its lookup.
        private const string DEFAULT_TOTAL_LABEL = "ui_total";

        [Tooltip("Root of the dialog: stretched full-screen and carrying the transparent raycast blocker.")]
        [SerializeField] private GameObject _dialogRoot = null;
        [Tooltip("The panel inside the blocker, which is what is repositioned; the blocker stays full-screen.")]
        [SerializeField] private RectTransform _panelRect = null;
        [SerializeField] private Image _iconImage = null;
        [SerializeField] private TMP_Text _nameText = null;
        [SerializeField] private TMP_Text _quantityText = null;
        [SerializeField] private TMP_Text _totalLabel = null;
        [SerializeField] private TMP_Text _totalText = null;
        /// <summary>
        /// Optional, like the min and max quantity texts: Awake doesn't require them, and Open
        /// null-checks each before use.
        /// </summary>
        [SerializeField] private Image _totalCurrencyIcon = null;
        [Tooltip("The total's colour while it exceeds the request's budget. The affordable colour is whatever the text is authored with.")]
        [SerializeField] private Color _unaffordableTotalColor = new Color(0.85f, 0.20f, 0.20f);
        [SerializeField] private Slider _slider = null;
        [SerializeField] private TMP_Text _minQuantityText = null;
        [SerializeField] private TMP_Text _maxQuantityText = null;
        [SerializeField] private Button _minusButton = null;
        [SerializeField] private Button _plusButton = null;
        [SerializeField] private Button _confirmButton = null;
        [SerializeField] private TMP_Text _confirmLabel = null;
        [SerializeField] private Button _closeButton = null;

        public bool IsOpen => _isOpen;
        public int Quantity => _quantity;

        // The affordable colour comes from the prefab, not from a field here, so whatever the text was
        // authored with is what it shows when the total fits.
        private Vector2 _defaultAnchoredPosition;
        private Color _affordableTotalColor = Color.white;
        /// <summary>
        /// Starts at -1 so ConsumedCancelThisFrame is false until the first handled Cancel, because
        /// Time.frameCount is never negative.
        /// </summary>
        private int _cancelConsumedFrame = -1;

        private Action<int> _onConfirm;
        private Action _onCancel;
        /// <summary>
        /// Only read by the warning that refuses a second request.
        /// </summary>
        private string _pendingName;
        private int _unitPrice;
        private int _max;
        /// <summary>
        /// Null means no budget, and every total counts as affordable.
        /// </summary>
        private int? _budget;
        private int _quantity;
        private bool _isOpen;

        // True when this frame's Cancel press was this dialog's to act on: open, and the press was the
        // action's `started` phase.
        public bool ConsumedCancelThisFrame => _cancelConsumedFrame == Time.frameCount;

        private void Awake()
        {
            // If any required reference is missing, Awake returns before wiring listeners and
            // before hiding the root. The optional currency icon and min/max texts are left out of
            // this check.
            if (_dialogRoot == null || _panelRect == null || _iconImage == null || _nameText == null || _quantityText == null || _totalLabel == null ||
                _totalText == null || _slider == null || _minusButton == null || _plusButton == null || _confirmButton == null || _confirmLabel == null ||
                _closeButton == null)
            {
                Debug.LogError($"QUANTITY DIALOG : Missing references on {name}", this);
                return;
            }

            // Captured once, so an Open without a position puts the panel back here even after an
            // earlier Open moved it.
            _defaultAnchoredPosition = _panelRect.anchoredPosition;
            _affordableTotalColor = _totalText.color;

            // Keeps the slider on integer steps. OnSliderChanged still rounds the value it
            // receives.
            _slider.wholeNumbers = true;
            _slider.onValueChanged.AddListener(OnSliderChanged);

            // The buttons pass unclamped values and SetQuantity clamps them. For example, pressing
            // minus at quantity 1 asks for 0, which is clamped back to 1.
            _minusButton.onClick.AddListener(() => SetQuantity(_quantity - 1));
            _plusButton.onClick.AddListener(() => SetQuantity(_quantity + 1));

            // Confirm is only clickable while the total is affordable, which SetQuantity decides.
            _confirmButton.onClick.AddListener(() => Close(confirmed: true));
            _closeButton.onClick.AddListener(() => Close(confirmed: false));

            _dialogRoot.SetActive(false);
        }

        // Bound to the UI scheme's Cancel action.
        public void OnCancel(InputAction.CallbackContext context)
        {
            // Only the started phase counts, so the later phases of the same press can't close the
            // dialog twice. While closed, the frame isn't marked and other Cancel handlers still
            // act.
            if (!context.started || !_isOpen)
                return;

            // Marked before Close, so a callback run inside Close already sees
            // ConsumedCancelThisFrame as true.
            _cancelConsumedFrame = Time.frameCount;
            Close(confirmed: false);
        }

        public void Open(QuantityDialogRequest request, Vector2? anchoredPosition = null)
        {
            if (request == null)
            {
                Debug.LogWarning("QUANTITY DIALOG : Refused a null request", this);
                return;
            }

            // A maximum below 1 would give a slider whose top is under its minimum of 1.
            if (request.Max < 1)
            {
                Debug.Log($"QUANTITY DIALOG : Refused '{request.ItemName}', maximum {request.Max} offers nothing", this);
                return;
            }

            if (_isOpen)
            {
                // Single-instance: a second request is refused rather than replacing the one still
                // awaiting an answer.
                Debug.LogWarning($"QUANTITY DIALOG : Refused '{request.ItemName}', still waiting on an answer for '{_pendingName}'", this);
                return;
            }

            // Everything SetQuantity reads has to be stored before the SetQuantity(1) call below.
            _onConfirm = request.OnConfirm;
            _onCancel = request.OnCancel;
            _pendingName = request.ItemName;
            _unitPrice = request.UnitPrice;
            _max = request.Max;
            _budget = request.Budget;

            _panelRect.anchoredPosition = anchoredPosition ?? _defaultAnchoredPosition;

            _iconImage.sprite = request.Icon;
            // The Image is hidden when there is no sprite, instead of being drawn without one.
            _iconImage.enabled = request.Icon != null;

            _nameText.text = request.ItemName ?? string.Empty;
            // Localize returns an empty string for a null or empty key, so no lookup happens.
            _confirmLabel.text = Localize(request.ConfirmLabelKey);
            _totalLabel.text = Localize(string.IsNullOrEmpty(request.TotalLabelKey) ? DEFAULT_TOTAL_LABEL : request.TotalLabelKey);

            // The range is always 1 to Max, so a request with Max 1 gets a fixed slider with
            // nothing to choose.
            _slider.minValue = 1f;
            _slider.maxValue = _max;
            _slider.interactable = _max > 1;

            // Worked example: with unit price 25, budget 60 and Max 5, quantity 1 totals 25 and is
            // affordable. Two presses of plus give 3 and a total of 75, which is over 60, so the
            // total turns the unaffordable colour and Confirm is disabled.
            SetQuantity(1);

            // Read back from the slider after its range is set, so these labels match the range
            // exactly.
            if (_minQuantityText != null)
                _minQuantityText.text = ((int)_slider.minValue).ToString();
            if (_maxQuantityText != null)
                _maxQuantityText.text = ((int)_slider.maxValue).ToString();

            if (_totalCurrencyIcon != null)
            {
                _totalCurrencyIcon.sprite = request.CurrencyIcon;
                // The whole object is toggled, not only the Image, so a request without a currency
                // icon leaves no gap.
                _totalCurrencyIcon.gameObject.SetActive(request.CurrencyIcon != null);
            }

            // Only set after every refusal check has passed.
            _isOpen = true;
            _dialogRoot.SetActive(true);
        }

        // Closes as a cancel, for when the holder goes away while the dialog is still open.
        public void Withdraw()
        {
            // When already closed this is a no-op, so a late Withdraw can't fire a stale cancel
            // callback.
            if (!_isOpen)
                return;

            Close(confirmed: false);
        }

        private void OnSliderChanged(float value)
        {
            SetQuantity(Mathf.RoundToInt(value));
        }

        private void SetQuantity(int quantity)
        {
            // Mathf.Max keeps the upper bound at least 1 even before any Open, when _max is still
            // 0.
            _quantity = Mathf.Clamp(quantity, 1, Mathf.Max(1, _max));

            int total = _quantity * _unitPrice;
            // A total equal to the budget counts as affordable. A total of 60 against a budget of
            // 60 can be confirmed.
            bool affordable = !_budget.HasValue || total <= _budget.Value;

            // SetValueWithoutNotify keeps this from triggering OnSliderChanged, which would call
            // SetQuantity again.
            _slider.SetValueWithoutNotify(_quantity);
            _quantityText.text = _quantity.ToString();
            _totalText.text = total.ToString();
            _totalText.color = affordable ? _affordableTotalColor : _unaffordableTotalColor;

            _minusButton.interactable = _quantity > 1;
            _plusButton.interactable = _quantity < _max;
            _confirmButton.interactable = affordable;
        }

        private void Close(bool confirmed)
        {
            // The callbacks and quantity are copied to locals and the fields cleared first. That
            // way a callback that calls Open again finds the dialog closed, and its new request is
            // not wiped afterwards.
            Action<int> onConfirm = _onConfirm;
            Action onCancel = _onCancel;
            var chosenQuantity = _quantity;

            _onConfirm = null;
            _onCancel = null;
            _pendingName = null;
            _isOpen = false;

            _dialogRoot.SetActive(false);

            if (confirmed)
                onConfirm?.Invoke(chosenQuantity);
            else
                onCancel?.Invoke();
        }

        private static string Localize(string key)
        {
            // The key goes to the localization manager, which returns its own default when the key
            // has no entry.
            return string.IsNullOrEmpty(key) ? string.Empty : GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(key);
        }
    }

    // What a caller hands the dialog for one question.
    public class QuantityDialogRequest
    {
        public Sprite Icon;
        public string ItemName;
        /// <summary>
        /// Multiplied by the quantity to give the total that is checked against Budget.
        /// </summary>
        public int UnitPrice;
        /// <summary>
        /// Open refuses any request whose value here is below 1.
        /// </summary>
        public int Max;
        public string ConfirmLabelKey;

        // The label shown ahead of the total. Empty falls back to QuantityDialogController's
        // DEFAULT_TOTAL_LABEL.
        public string TotalLabelKey;

        // Shown alongside the total, Icon being the item's own.
        public Sprite CurrencyIcon;

        // When set, a total above this leaves Confirm disabled rather than sending it through. Null
        // means the quantity is bounded by Max alone.
        public int? Budget;

        /// <summary>
        /// Either callback may be null. Close invokes them with ?.Invoke.
        /// </summary>
        public Action<int> OnConfirm;
        public Action OnCancel;
    }
}
