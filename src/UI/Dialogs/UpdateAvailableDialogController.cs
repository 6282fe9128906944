using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Debug = UnityEngine.Debug;

namespace UI.Dialogs
{
    // The "a newer build exists" notice: what is out, what is running, and where to get
    // it - offered, never forced. Download only OPENS the page; nothing here downloads,
    // replaces or restarts anything.
    public class UpdateAvailableDialogController : MonoBehaviour
    {
        // ============================================================
        // CONFIGURATION - localization labels
        // ============================================================
        private const string TITLE_LABEL = "ui_update_title";

        private const string TEXT_LABEL = "ui_update_text";
        private const string LATEST_VERSION_LABEL = "ui_update_latest_version";
        private const string CURRENT_VERSION_LABEL = "ui_update_current_version";
        private const string DOWNLOAD_LABEL = "ui_update_download";
        private const string LATER_LABEL = "ui_update_later";

        // ============================================================
        // REFERENCES
        // ============================================================
        [Tooltip(
            "Root of the dialog. Stretched full-screen and carrying the transparent raycast " +
            "blocker.")]
        [SerializeField] private GameObject _dialogRoot;

        [SerializeField] private TMP_Text _titleText;

        [SerializeField] private TMP_Text _bodyText;

        [SerializeField] private TMP_Text _latestVersionText;
        [SerializeField] private TMP_Text _currentVersionText;

        [Tooltip("Shows the download address as text. Only used when Show Link Text is on.")]
        [SerializeField] private TMP_Text _linkText;

        [Tooltip(
            "Off: the address is not written out - the download button is the only sign of the " +
            "link. On: the address is also shown as text above the buttons.")]
        [SerializeField] private bool _showLinkText;

        [SerializeField] private Button _downloadButton;
        [SerializeField] private TMP_Text _downloadLabel;
        [SerializeField] private Button _laterButton;
        [SerializeField] private TMP_Text _laterLabel;

        // ============================================================
        // RUNTIME
        // ============================================================
        private string _link;
        private bool _isOpen;
        private int _cancelConsumedFrame = -1;

        /// <summary>True while the dialog is on screen.</summary>
        public bool IsOpen => _isOpen;

        /// <summary>
        /// True when OnCancel closed the dialog during the current frame.
        /// </summary>
        public bool ConsumedCancelThisFrame => _cancelConsumedFrame == Time.frameCount;

        private void Awake()
        {
            // _titleText and _linkText are not checked here; Open writes them through null-guarded
            // paths.
            if (_dialogRoot == null
                || _bodyText == null
                || _latestVersionText == null
                || _currentVersionText == null
                || _downloadButton == null
                || _downloadLabel == null
                || _laterButton == null
                || _laterLabel == null)
            {
                Debug.LogError(
                    "UPDATE AVAILABLE DIALOG : Missing references on " + name,
                    this);
                return;
            }

            _downloadButton.onClick.AddListener(Download);
            _laterButton.onClick.AddListener(Close);

            _dialogRoot.SetActive(false);
        }

        /// <summary>
        /// Shows the dialog. Without a <paramref name="link"/> the Download button is hidden.
        /// Returns false when the dialog could not be opened.
        /// </summary>
        public bool Open(string latestVersion, string currentVersion, string link)
        {
            // Covers a missing root only; the other required references are not rechecked, so a
            // failed Awake still opens with unwired buttons.
            if (_dialogRoot == null)
                return false;

            if (_isOpen)
            {
                Debug.LogWarning("UPDATE AVAILABLE DIALOG : Refused to open, already open", this);
                return false;
            }

            _link = link;
            // Empty and null are both treated as no link.
            bool hasLink = !string.IsNullOrEmpty(link);

            SetText(_titleText, TITLE_LABEL);
            SetText(_bodyText, TEXT_LABEL);
            SetText(_downloadLabel, DOWNLOAD_LABEL);
            SetText(_laterLabel, LATER_LABEL);

            // The version strings are appended as given, after a space; they are not localized.
            _latestVersionText.text = Localize(LATEST_VERSION_LABEL) + " " + latestVersion;
            _currentVersionText.text = Localize(CURRENT_VERSION_LABEL) + " " + currentVersion;

            if (_linkText != null)
            {
                // The address is shown only when there is one and the inspector switch is on;
                // otherwise the text object is hidden too.
                bool showLink = hasLink && _showLinkText;
                _linkText.text = showLink ? link : string.Empty;
                _linkText.gameObject.SetActive(showLink);
            }

            // With no link there is nothing Download could act on: hide the button rather
            // than inviting a dead click.
            _downloadButton.gameObject.SetActive(hasLink);

            _isOpen = true;

            // Last, so this dialog outranks anything already open under the shared overlay.
            _dialogRoot.transform.SetAsLastSibling();
            _dialogRoot.SetActive(true);

            return true;
        }

        /// <summary>PlayerInput cancel action - the decline path.</summary>
        public void OnCancel(InputAction.CallbackContext context)
        {
            if (!context.started || !_isOpen)
                return;

            _cancelConsumedFrame = Time.frameCount;
            // Cancel and Later do the same thing: close without opening anything.
            Close();
        }

        private void Download()
        {
            // Captured first: Close clears the field.
            string link = _link;
            Close();

            // Close has already run, so the dialog is gone before the browser or page opens.
            if (!string.IsNullOrEmpty(link))
                Application.OpenURL(link);
        }

        private void Close()
        {
            _link = null;
            _isOpen = false;
            _dialogRoot.SetActive(false);
        }

        private static void SetText(TMP_Text target, string label)
        {
            if (target != null)
                target.text = Localize(label);
        }

        private static string Localize(string label)
        {
            return Managers.GlobalManager.LocalizationManager
                .GetLocalizedStringOrDefault(label);
        }
    }
}
