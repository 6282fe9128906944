using System;
using Dungeon;
using Game;
using Managers;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace UI.Dialogs
{
    // Generic single-line text prompt, layered over whatever is open. While open it takes
    // the game's interaction lock and the dungeon board's movement lock, and gives them
    // back when it closes, is disabled or is destroyed.
    public class TextInputDialogController : MonoBehaviour
    {
        // ============================================================
        // CONFIGURATION
        // ============================================================
        private const string DEFAULT_CONFIRM_LABEL = "ui_confirm";
        private const string DEFAULT_CANCEL_LABEL = "ui_cancel";

        // ============================================================
        // REFERENCES
        // ============================================================
        [Tooltip(
            "Root of the dialog: stretched full-screen and carrying the transparent raycast " +
            "blocker, so activating it is what makes the dialog modal and deactivating it can " +
            "never leave the blocker behind.")]
        [SerializeField] private GameObject _dialogRoot;

        [Tooltip("The panel inside the blocker. This is what Open repositions - the blocker itself has to stay full-screen.")]
        [SerializeField] private RectTransform _panelRect;

        [SerializeField] private TMP_Text _titleText;
        [SerializeField] private TMP_InputField _inputField;
        [SerializeField] private Button _confirmButton;
        [SerializeField] private TMP_Text _confirmLabel;
        [SerializeField] private Button _cancelButton;
        [SerializeField] private TMP_Text _cancelLabel;

        [Tooltip("Optional. Greyed-out hint inside the field while it is empty.")]
        [SerializeField] private TMP_Text _placeholderText;

        // ============================================================
        // RUNTIME
        // ============================================================
        private Vector2 _defaultAnchoredPosition;

        // The field's own limit, read once in Awake before Open ever writes characterLimit,
        // so a request with MaxLength <= 0 restores it.
        private int _authoredCharacterLimit;

        private Action<string> _onConfirm;
        private Action _onCancel;
        private string _pendingTitleKey;
        private bool _isOpen;

        // The interaction and board-movement locks THIS dialog took while open, held as
        // references so each take is balanced by exactly one release.
        private GameContext _heldInteraction;
        private DungeonBoardMovement _heldBoardMovement;

        // Check each candidate answer gets before it may be confirmed; null when the caller
        // asked none.
        private Func<string, bool> _accepts;

        /// <summary>
        /// -1 never equals Time.frameCount, so ConsumedCancelThisFrame stays false until the first
        /// cancel.
        /// </summary>
        private int _cancelConsumedFrame = -1;

        /// <summary>
        /// True while the dialog is on screen. A second Open while this is true is refused
        /// rather than stacked: there is one input field, so there can only ever be one answer
        /// to give.
        /// </summary>
        public bool IsOpen => _isOpen;

        /// <summary>
        /// True when Cancel closed the dialog during the current frame.
        /// </summary>
        public bool ConsumedCancelThisFrame => _cancelConsumedFrame == Time.frameCount;

        /// <summary>
        /// Early return on a missing reference leaves the root active and no listeners wired, so
        /// Open would show a dialog with dead buttons.
        /// </summary>
        private void Awake()
        {
            if (_dialogRoot == null
                || _panelRect == null
                || _titleText == null
                || _inputField == null
                || _confirmButton == null
                || _confirmLabel == null
                || _cancelButton == null
                || _cancelLabel == null)
            {
                Debug.LogError(
                    "TEXT INPUT DIALOG : Missing references on " + name,
                    this);
                return;
            }

            _defaultAnchoredPosition = _panelRect.anchoredPosition;
            _authoredCharacterLimit = _inputField.characterLimit;

            // Re-checks the answer on every keystroke, so confirm is only ever clickable while the
            // current text passes HasAnswer.
            _inputField.onValueChanged.AddListener(_ => RefreshConfirmAvailability());
            // Enter goes through the same check as the button state; an empty or rejected answer
            // leaves the dialog open instead of confirming.
            _inputField.onSubmit.AddListener(_ => { if (HasAnswer()) Close(true); });
            _confirmButton.onClick.AddListener(() => Close(true));
            _cancelButton.onClick.AddListener(() => Close(false));

            // The dialog only covers the screen while it is on screen.
            _dialogRoot.SetActive(false);
        }

        /// <summary>
        /// Shows the dialog. <paramref name="anchoredPosition"/> moves the panel, not the
        /// blocker; without it the panel returns to its authored position.
        /// </summary>
        public void Open(
            TextInputDialogRequest request,
            Vector2? anchoredPosition = null)
        {
            if (request == null)
            {
                Debug.LogWarning(
                    "TEXT INPUT DIALOG : Refused a null request",
                    this);
                return;
            }

            // One request at a time: the first caller's callbacks are kept and the second request
            // is dropped, not queued.
            if (_isOpen)
            {
                Debug.LogWarning(
                    "TEXT INPUT DIALOG : Refused '" + request.TitleKey
                    + "', still waiting on an answer for '" + _pendingTitleKey + "'",
                    this);
                return;
            }

            _onConfirm = request.OnConfirm;
            _onCancel = request.OnCancel;
            _pendingTitleKey = request.TitleKey;
            _accepts = request.Accepts;

            // Reset every open, so a position from an earlier caller never carries over to one
            // that passes none.
            _panelRect.anchoredPosition = anchoredPosition ?? _defaultAnchoredPosition;

            _titleText.text = Localize(request.TitleKey);
            _confirmLabel.text = Localize(request.ConfirmLabelKey ?? DEFAULT_CONFIRM_LABEL);
            _cancelLabel.text = Localize(request.CancelLabelKey ?? DEFAULT_CANCEL_LABEL);

            if (_placeholderText != null)
                _placeholderText.text = request.PlaceholderKey == null
                    ? string.Empty
                    : Localize(request.PlaceholderKey);

            // Example: MaxLength 12 caps the field at 12; MaxLength 0 puts back the limit read in
            // Awake.
            _inputField.characterLimit = request.MaxLength > 0
                ? request.MaxLength
                : _authoredCharacterLimit;

            // A missing initial value clears the field: it is one instance and lives across opens.
            _inputField.text = request.InitialValue ?? string.Empty;

            _isOpen = true;
            // Taken only after every early return above, so a refused Open never takes a lock it
            // would not release.
            TakeGameLock();

            // Last, so the blocker rides on top of any already-open overlay underneath.
            _dialogRoot.transform.SetAsLastSibling();
            _dialogRoot.SetActive(true);

            RefreshConfirmAvailability();

            // Focus follows Open so the player can type without reaching for the mouse.
            _inputField.Select();
            _inputField.ActivateInputField();
        }

        /// <summary>
        /// PlayerInput cancel action: closes the dialog without confirming.
        /// </summary>
        public void OnCancel(InputAction.CallbackContext context)
        {
            // Only the started phase counts, so one press closes once; performed and canceled
            // phases of the same press are ignored.
            if (!context.started || !_isOpen)
                return;

            // Stamped before Close so other cancel handlers in this frame can see the press was
            // used and not act on it again.
            _cancelConsumedFrame = Time.frameCount;
            Close(false);
        }

        private bool HasAnswer()
        {
            // Whitespace-only text is never an answer, and Accepts sees the trimmed text, matching
            // the value OnConfirm will receive.
            return !string.IsNullOrWhiteSpace(_inputField.text)
                && (_accepts == null || _accepts(_inputField.text.Trim()));
        }

        private void RefreshConfirmAvailability()
        {
            _confirmButton.interactable = HasAnswer();
        }

        private void Close(bool confirmed)
        {
            // Capture, then clear BEFORE invoking, so a callback that opens the dialog again
            // finds it idle.
            string value = confirmed ? _inputField.text.Trim() : null;
            Action<string> onConfirm = _onConfirm;
            Action onCancel = _onCancel;

            _onConfirm = null;
            _onCancel = null;
            _accepts = null;
            _pendingTitleKey = null;
            _isOpen = false;

            // Released before the callbacks run, so a callback that reopens the dialog takes fresh
            // locks instead of finding them still held.
            ReleaseGameLock();

            // Drops focus so later key presses stop going into a hidden field.
            _inputField.DeactivateInputField(false);
            _inputField.text = string.Empty;

            _dialogRoot.SetActive(false);

            if (confirmed)
                onConfirm?.Invoke(value);
            else
                onCancel?.Invoke();
        }

        private void OnDisable()
        {
            // Disabling while open releases the locks but leaves _isOpen true and the callbacks
            // set.
            ReleaseGameLock();
        }

        private void OnDestroy()
        {
            // A destroyed dialog must not leave the game locked down for the rest of the scene.
            ReleaseGameLock();
        }

        private void TakeGameLock()
        {
            if (GlobalManager.Instance == null)
                return;

            GameContext gameContext = GlobalManager.GameContext;
            // Never takes the same lock twice; one take pairs with the one release in
            // ReleaseGameLock.
            if (gameContext != null && _heldInteraction == null)
            {
                gameContext.DisableInteraction();
                _heldInteraction = gameContext;
            }

            // Both locks: this dialog sits on top of the board as well as of any overlays.
            DungeonBoardMovement boardMovement = GlobalManager.DungeonBoardMovement;
            if (boardMovement != null && _heldBoardMovement == null)
            {
                boardMovement.DisableMovement();
                _heldBoardMovement = boardMovement;
            }
        }

        private void ReleaseGameLock()
        {
            // Whichever locks THIS dialog actually took: one balanced release each.
            if (_heldInteraction != null)
                _heldInteraction.EnableInteraction();
            if (_heldBoardMovement != null)
                _heldBoardMovement.EnableMovement();

            // Cleared after releasing so repeat calls from Close, OnDisable and OnDestroy release
            // nothing a second time.
            _heldInteraction = null;
            _heldBoardMovement = null;
        }

        private static string Localize(string key)
        {
            return GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(key);
        }
    }
}
