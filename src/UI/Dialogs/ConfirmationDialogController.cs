using System;
using System.Collections.Generic;
using Guild.Alchemy;
using Managers;
using TMPro;
using UI.Guild;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace UI.Dialogs
{
    /// <summary>
    /// A general-purpose two-button dialog. Clients show a question with Open and get back whether it
    /// was confirmed or cancelled, without assuming anything about who is asking - any caller passes
    /// its own message, cost, position and handlers.
    ///
    /// Cancelling in any way - the cancel button, the input Cancel action, or the countdown running
    /// out - reaches the opening caller's onCancel handler.
    ///
    /// Presentation is overridable per opening: the button captions default to "ui_confirm" /
    /// "ui_cancel", the cost area is shown only when a cost is passed, and the title only when one
    /// is given.
    /// </summary>
    public class ConfirmationDialogController : MonoBehaviour
    {
        private const string DEFAULT_CONFIRM_LABEL = "ui_confirm";
        private const string DEFAULT_CANCEL_LABEL = "ui_cancel";

        [Tooltip("Root of the dialog. Stretched full-screen and carrying the transparent raycast blocker, so activating it is what makes the dialog modal and deactivating it can never leave the blocker behind.")]
        [SerializeField] private GameObject _dialogRoot;
        [Tooltip("The panel inside the blocker. This is what Open repositions - the blocker itself has to stay full-screen.")]
        [SerializeField] private RectTransform _panelRect;
        [Tooltip("Optional title above the message. Shown only for a question that has one; left empty, a title is simply not shown.")]
        [SerializeField] private TMP_Text _titleText;
        [SerializeField] private TMP_Text _dialogText;

        [SerializeField] private Button _confirmButton;
        [SerializeField] private TMP_Text _confirmLabel;
        [SerializeField] private Button _cancelButton;
        [SerializeField] private TMP_Text _cancelLabel;

        [Header("Cost (optional)")]
        [Tooltip("Where a price is shown under the text, one cost widget per item, owned/required as on an Alchemist recipe. Hidden when the question carries no cost. Left empty, a cost is simply not shown.")]
        [SerializeField] private RectTransform _costArea;
        [SerializeField] private CostWidgetController _costWidgetPrefab;

        [Header("Countdown (optional)")]
        [Tooltip("Where the seconds left are shown for a question opened with a timeout. Hidden otherwise. Left empty, a timed question still expires, without showing it.")]
        [SerializeField] private TMP_Text _countdownText;
        [Tooltip("Localization key of the countdown line, with {seconds} where the seconds go. Not a smart string.")]
        [SerializeField] private string _countdownLabel = "ui_confirm_countdown";

        private readonly List<CostWidgetController> _costWidgets = new();
        private Vector2 _defaultAnchoredPosition;

        private Action _onConfirm;
        private Action _onCancel;
        private string _pendingTextLabel;
        private bool _isOpen;
        /// <summary>
        /// Seconds left before the question expires. -1 means no timeout, and Update and
        /// ShowCountdown both skip it.
        /// </summary>
        private float _remainingSeconds = -1f;
        /// <summary>
        /// Last whole second written to the countdown text. -1 forces the first write after each
        /// opening.
        /// </summary>
        private int _shownSeconds = -1;

        /// <summary>
        /// Frame on which the Cancel action closed the dialog. -1 until that first happens.
        /// </summary>
        private int _cancelConsumedFrame = -1;

        public bool IsOpen => _isOpen;

        /// <summary>
        /// True when the input Cancel action closed this dialog on the current frame, so other
        /// listeners of the same press can tell it was already used.
        /// </summary>
        public bool ConsumedCancelThisFrame => _cancelConsumedFrame == Time.frameCount;

        private void Awake()
        {
            // With any required reference missing, Awake stops here: no button listeners are added
            // and the root is not hidden.
            if (_dialogRoot == null || _panelRect == null || _dialogText == null
                || _confirmButton == null || _confirmLabel == null
                || _cancelButton == null  || _cancelLabel == null)
            {
                Debug.LogError("CONFIRMATION DIALOG : Missing references on " + name, this);
                return;
            }

            // Captured once, so an opening without a position returns to the authored spot even
            // after earlier openings moved the panel.
            _defaultAnchoredPosition = _panelRect.anchoredPosition;

            _confirmButton.onClick.AddListener(() => Close(true));
            _cancelButton.onClick.AddListener(() => Close(false));

            _dialogRoot.SetActive(false);
        }

        /// <summary>
        /// Shows the dialog with a message and routes the answer to the matching handler.
        ///
        /// anchoredPosition, when given, moves the dialog's panel so it sits near whatever the caller
        /// is interacting with - for an object-anchored prompt, pass the target element's position
        /// converted into the dialog's own coordinate space. Omitted, the panel returns to the
        /// position it had when the dialog woke up.
        ///
        /// confirmLabel / cancelLabel override the button captions for this one opening and are
        /// resolved through LocalizationManager, which falls back to the key text itself when a key
        /// has no entry (logging one missing-key error) rather than failing - so pass keys that
        /// exist, and expect to see the raw key in the button when one does not. Omitted, the
        /// captions are set from "ui_confirm" / "ui_cancel", resolved the same way.
        ///
        /// Opening while the player is already waiting on an answer is refused: the second caller's
        /// handlers are never invoked, the caller is told (a warning) which label it dropped and why,
        /// and the first question keeps the dialog. Never replaces a pending question silently - two
        /// callers sharing this dialog must not be able to strand each other.
        /// </summary>
        public void Open(string textLabel, Action onConfirm, Action onCancel = null, Vector2? anchoredPosition = null, string confirmLabel = null, string cancelLabel = null)
        {
            Open(textLabel, null, onConfirm, onCancel, anchoredPosition, confirmLabel, cancelLabel);
        }

        /// <summary>
        /// The full form: a <paramref name="titleLabel"/> above the message (shown only when given) and
        /// an item <paramref name="cost"/> under it (shown only when given a non-empty one), each
        /// resolved through LocalizationManager - which falls back to the raw key when one has no entry,
        /// so pass keys that exist.
        ///
        /// confirmEnabled = false leaves the answer off until it can be given: the confirm button is
        /// drawn and locked (interactable false) rather than hidden.
        ///
        /// timeoutSeconds > 0 expires the question by itself after that many seconds, answered as a
        /// cancel - the countdown is shown when the dialog has one. Zero (the default) waits
        /// indefinitely.
        /// </summary>
        public void Open(string textLabel, IReadOnlyList<RecipeIngredient> cost, Action onConfirm, Action onCancel = null, Vector2? anchoredPosition = null, string confirmLabel = null, string cancelLabel = null, string titleLabel = null, bool confirmEnabled = true, float timeoutSeconds = 0f)
        {
            // Refused before anything is assigned, so the pending question's handlers, text and
            // timer stay untouched.
            if (_isOpen)
            {
                Debug.LogWarning($"CONFIRMATION DIALOG : Refused '{textLabel}', still waiting on an answer for '{_pendingTextLabel}'", this);
                return;
            }

            _onConfirm = onConfirm;
            _onCancel = onCancel;
            _pendingTextLabel = textLabel;

            // Only the inner panel moves. The full-screen blocker root keeps its layout.
            _panelRect.anchoredPosition = anchoredPosition ?? _defaultAnchoredPosition;
            _dialogText.text = Localize(textLabel);
            _confirmLabel.text = Localize(confirmLabel ?? DEFAULT_CONFIRM_LABEL);
            _cancelLabel.text = Localize(cancelLabel ?? DEFAULT_CANCEL_LABEL);

            ShowTitle(titleLabel);
            ShowCost(cost);

            _confirmButton.interactable = confirmEnabled;

            // A zero or negative timeout becomes -1, meaning the question waits indefinitely.
            _remainingSeconds = timeoutSeconds > 0f ? timeoutSeconds : -1f;
            _shownSeconds = -1;
            if (_countdownText != null)
            {
                _countdownText.gameObject.SetActive(timeoutSeconds > 0f);
            }
            ShowCountdown();

            _isOpen = true;
            // Moved to the end of its siblings, so it draws above them and its blocker covers
            // them.
            _dialogRoot.transform.SetAsLastSibling();
            _dialogRoot.SetActive(true);
            // Rebuilt immediately, so the panel is already sized to the new text, title and cost
            // on its first frame.
            LayoutRebuilder.ForceRebuildLayoutImmediate(_panelRect);
        }

        private void ShowTitle(string titleLabel)
        {
            bool hasTitle = !string.IsNullOrEmpty(titleLabel);

            if (_titleText == null)
            {
                if (hasTitle)
                {
                    Debug.LogWarning("CONFIRMATION DIALOG : asked to show a title, but the dialog has no title text - run Tools/Claude/Card Library/Rebuild Scene Objects.", this);
                }
                return;
            }

            _titleText.gameObject.SetActive(hasTitle);
            // Without a title, the text is also cleared, so an earlier title cannot reappear
            // later.
            _titleText.text = hasTitle ? Localize(titleLabel) : string.Empty;
        }

        private void ShowCost(IReadOnlyList<RecipeIngredient> cost)
        {
            foreach (CostWidgetController widget in _costWidgets)
            {
                if (widget == null) continue;
                // Destroy is deferred to the end of the frame. Detaching first removes the old
                // widgets from the layout now, so they do not sit beside the new ones during the
                // immediate rebuild.
                widget.transform.SetParent(null, false);
                Destroy(widget.gameObject);
            }
            _costWidgets.Clear();

            bool hasCost = cost != null && cost.Count > 0;

            if (_costArea == null || _costWidgetPrefab == null)
            {
                if (hasCost)
                {
                    Debug.LogWarning("CONFIRMATION DIALOG : asked to show a cost, but the dialog has no cost area or cost widget prefab - run Tools/Claude/Card Library/Rebuild Scene Objects.", this);
                }
                return;
            }

            _costArea.gameObject.SetActive(hasCost);
            if (!hasCost)
            {
                return;
            }

            foreach (RecipeIngredient ingredient in cost)
            {
                // Entries with no item or a quantity of zero or less get no widget. A cost made
                // only of such entries still shows the cost area, but empty.
                if (ingredient.Item == null || ingredient.Quantity <= 0)
                {
                    continue;
                }

                CostWidgetController widget = Instantiate(_costWidgetPrefab, _costArea);
                // Owned counts come from the guild's stock by item id.
                widget.Setup(ingredient, GlobalManager.GuildLogic.GetItemQuantity(ingredient.Item.Id));
                _costWidgets.Add(widget);
            }
        }

        /// <summary>
        /// Bound to the input Cancel action, so that key answers the open dialog. Any press of it
        /// here is a cancel, never a confirm.
        /// </summary>
        public void OnCancel(InputAction.CallbackContext context)
        {
            // Acts only on the started phase, so one press closes at most once, and a press with
            // no question open is left to other listeners.
            if (!context.started || !_isOpen)
            {
                return;
            }

            // Recorded before closing, so listeners of the same press later in this frame can see
            // it was already used.
            _cancelConsumedFrame = Time.frameCount;
            Close(false);
        }

        private void Update()
        {
            if (!_isOpen || _remainingSeconds < 0f)
            {
                return;
            }

            // Unscaled time keeps the countdown running while Time.timeScale is 0.
            _remainingSeconds -= Time.unscaledDeltaTime;
            if (_remainingSeconds <= 0f)
            {
                // Expiry is a cancel: the caller's unanswered prompt is the thing being timed out.
                Close(false);
                return;
            }

            ShowCountdown();
        }

        private void ShowCountdown()
        {
            if (_countdownText == null || _remainingSeconds < 0f)
            {
                return;
            }

            // Rounded up. For example, 2.3 seconds left shows 3, and the text shows 1 until the
            // timer reaches 0 and closes.
            int seconds = Mathf.CeilToInt(_remainingSeconds);
            // The text is rebuilt only when the whole-second value changes, not every frame.
            if (seconds == _shownSeconds)
            {
                return;
            }

            _shownSeconds = seconds;
            _countdownText.text = Localize(_countdownLabel).Replace("{seconds}", seconds.ToString());
        }

        private void Close(bool confirmed)
        {
            // Stops Update from expiring the dialog again after it has been answered.
            _remainingSeconds = -1f;

            // The handler is taken before the fields are cleared, so each opening's handlers run
            // at most once and cannot leak into the next opening.
            Action handler = confirmed ? _onConfirm : _onCancel;
            _onConfirm = null;
            _onCancel = null;
            _pendingTextLabel = null;
            _isOpen = false;

            _dialogRoot.SetActive(false);

            // Invoked last, with the dialog already down, so a handler that asks another question from
            // inside this cannot refuse itself against a dialog still mid-close.
            handler?.Invoke();
        }

        private static string Localize(string key)
        {
            return GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(key);
        }
    }
}
