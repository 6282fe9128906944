/*
 * A two-mode popup for telemetry consent. OpenNotice and OpenQuestion both pass through TryBegin,
 * fill their texts from localization keys, show or hide the decline button, privacy button and
 * status line, and then call Show. _isNotice decides how a close resolves. On the notice both
 * stored callbacks are the acknowledgement, so every close runs it. On the question Agree and
 * Decline run their own callbacks, while Cancel goes to Dismiss and runs neither. Every closing
 * path clears the callbacks and _isOpen before anything is invoked.
 */
using System;

using Managers;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace UI.Dialogs
{
    // The telemetry popup: an install notice with a single acknowledgement, and a question with agree
    // and decline, an optional privacy link and a status line showing the current choice.
    public class TelemetryConsentDialogController: MonoBehaviour
    {
        /// <summary>
        /// Localization keys, passed through SetText. They are never shown raw unless the
        /// localization manager returns the key as its default.
        /// </summary>
        private const string TITLE_LABEL = "ui_telemetry_title";
        private const string NOTICE_TEXT_LABEL = "ui_telemetry_notice_text";
        private const string QUESTION_TEXT_LABEL = "ui_telemetry_question_text";
        private const string OK_LABEL = "ui_telemetry_ok";
        private const string AGREE_LABEL = "ui_telemetry_agree";
        private const string DECLINE_LABEL = "ui_telemetry_decline";
        private const string PRIVACY_LABEL = "ui_telemetry_privacy_link";
        private const string STATUS_ON_LABEL = "ui_telemetry_status_on";
        private const string STATUS_OFF_LABEL = "ui_telemetry_status_off";

        [Tooltip("Root of the dialog. Stretched full-screen and carrying the transparent raycast blocker.")]
        [SerializeField] private GameObject _dialogRoot = null;
        /// <summary>
        /// Not required by Awake. SetText skips a null target, as it does for the status text and
        /// privacy label.
        /// </summary>
        [SerializeField] private TMPro.TMP_Text _titleText = null;
        [SerializeField] private TMPro.TMP_Text _bodyText = null;
        [Tooltip("Shows the current choice when the question is reopened. Hidden on the first ask.")]
        [SerializeField] private TMPro.TMP_Text _statusText = null;
        /// <summary>
        /// Optional. When it is absent, the privacy link simply can't be offered.
        /// </summary>
        [SerializeField] private Button _privacyButton = null;
        [SerializeField] private TMPro.TMP_Text _privacyLabel = null;
        [SerializeField] private Button _agreeButton = null;
        [SerializeField] private TMPro.TMP_Text _agreeLabel = null;
        [SerializeField] private Button _declineButton = null;
        [SerializeField] private TMPro.TMP_Text _declineLabel = null;

        public bool IsOpen => _isOpen;

        // See QuantityDialogController.
        public bool ConsumedCancelThisFrame => _cancelConsumedFrame == Time.frameCount;
        private int _cancelConsumedFrame = -1;

        private Action _onAgree;
        private Action _onDecline;
        /// <summary>
        /// Only set by OpenQuestion. OpenNotice clears it so a URL from an earlier question can't
        /// be opened.
        /// </summary>
        private string _privacyUrl;
        /// <summary>
        /// Decides both which callback Close picks and what Cancel does.
        /// </summary>
        private bool _isNotice;
        private bool _isOpen;

        private void Awake()
        {
            // Only the references every mode needs are checked here. On failure the listeners stay
            // unwired, but _dialogRoot may still be set, so TryBegin does not refuse on that
            // basis.
            if (_dialogRoot == null || _bodyText == null || _agreeButton == null || _agreeLabel == null || _declineButton == null || _declineLabel == null)
            {
                Debug.LogError($"TELEMETRY CONSENT DIALOG : Missing references on {name}", this);
                return;
            }

            _agreeButton.onClick.AddListener(() => Close(agreed: true));
            _declineButton.onClick.AddListener(() => Close(agreed: false));

            if (_privacyButton != null)
                _privacyButton.onClick.AddListener(OpenPrivacyNote);

            // Hidden until one of the Open methods calls Show.
            _dialogRoot.SetActive(false);
        }

        // The install notice: a single OK button and no status line. Cancel acknowledges it too, so
        // either way the acknowledgement callback runs.
        public bool OpenNotice(Action onAcknowledged)
        {
            // The false return tells the caller nothing was shown and the acknowledgement callback
            // will not run.
            if (!TryBegin())
                return false;

            _isNotice = true;
            _onAgree = onAcknowledged;
            // Storing the same callback in both slots means Cancel, OK or any other close runs the
            // acknowledgement.
            _onDecline = onAcknowledged;
            _privacyUrl = null;

            SetText(_titleText, TITLE_LABEL);
            SetText(_bodyText, NOTICE_TEXT_LABEL);
            SetText(_agreeLabel, OK_LABEL);

            // The agree button doubles as OK here, and the decline button is hidden. OpenQuestion
            // turns it back on.
            _declineButton.gameObject.SetActive(false);
            SetActive(_privacyButton, false);
            SetActive(_statusText, false);

            Show();
            return true;
        }

        // The consent question. currentChoice is null when no choice has been recorded; the status
        // line is then hidden.
        public bool OpenQuestion(bool? currentChoice, string privacyUrl, Action onAgree, Action onDecline)
        {
            if (!TryBegin())
                return false;

            _isNotice = false;
            _onAgree = onAgree;
            _onDecline = onDecline;
            // Kept for OpenPrivacyNote. A null or empty URL also hides the privacy button below.
            _privacyUrl = privacyUrl;

            SetText(_titleText, TITLE_LABEL);
            SetText(_bodyText, QUESTION_TEXT_LABEL);
            SetText(_agreeLabel, AGREE_LABEL);
            SetText(_declineLabel, DECLINE_LABEL);
            SetText(_privacyLabel, PRIVACY_LABEL);

            _declineButton.gameObject.SetActive(true);
            SetActive(_privacyButton, !string.IsNullOrEmpty(privacyUrl));
            // On a first ask currentChoice is null, so the status line stays hidden and no status
            // key is looked up.
            SetActive(_statusText, currentChoice.HasValue);
            if (currentChoice.HasValue)
                SetText(_statusText, currentChoice.Value ? STATUS_ON_LABEL : STATUS_OFF_LABEL);

            Show();
            return true;
        }

        // Bound to the UI scheme's Cancel action. On the notice, Cancel acknowledges; on the question it
        // dismisses, leaving the choice untouched.
        public void OnCancel(InputAction.CallbackContext context)
        {
            // Only the started phase of an open dialog is handled, so one press acts once. While
            // the dialog is closed, the frame is left unmarked.
            if (!context.started || !_isOpen)
                return;

            _cancelConsumedFrame = Time.frameCount;

            // On the notice, Cancel goes through Close so the acknowledgement still runs. On the
            // question it goes to Dismiss, which drops both callbacks.
            if (_isNotice)
                Close(agreed: true);
            else
                Dismiss();
        }

        // Closes without invoking either callback.
        private void Dismiss()
        {
            _onAgree = null;
            _onDecline = null;
            _isOpen = false;

            _dialogRoot.SetActive(false);
        }

        // A repeat open is refused rather than replacing the answers the dialog on screen is still
        // holding.
        private bool TryBegin()
        {
            // Only null when the reference was never assigned, in which case Awake has already
            // logged the error.
            if (_dialogRoot == null)
                return false;

            if (_isOpen)
            {
                Debug.LogWarning($"TELEMETRY CONSENT DIALOG : Refused to open, still waiting on an answer", this);
                return false;
            }

            return true;
        }

        private void Show()
        {
            _isOpen = true;
            // On top of whatever else the canvas is showing.
            _dialogRoot.transform.SetAsLastSibling();
            _dialogRoot.SetActive(true);
        }

        private void Close(bool agreed)
        {
            // The || is evaluated before the ?:. On the notice, _onAgree is picked whatever agreed
            // is, and it is the same callback as _onDecline anyway.
            Action toInvoke = agreed || _isNotice ? _onAgree : _onDecline;

            _onAgree = null;
            _onDecline = null;
            _isOpen = false;

            _dialogRoot.SetActive(false);

            // Invoked after the state is cleared, so the callback may open the dialog again.
            toInvoke?.Invoke();
        }

        private void OpenPrivacyNote()
        {
            // Does nothing without a URL, though the button is hidden in that case anyway.
            if (!string.IsNullOrEmpty(_privacyUrl))
                Application.OpenURL(_privacyUrl);
        }

        private static void SetText(TMPro.TMP_Text target, string label)
        {
            if (target != null)
                target.text = GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(label);
        }

        private static void SetActive(Component target, bool active)
        {
            // Null targets are skipped, which lets optional references be toggled without checks
            // at each call.
            if (target != null)
                target.gameObject.SetActive(active);
        }
    }
}
