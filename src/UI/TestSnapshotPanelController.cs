using Events;
using Game.Save;
using Managers;
using TMPro;
using UI.Dialogs;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace UI
{
    /// <summary>
    /// The test-snapshot buttons inside the PAUSE MENU.
    /// </summary>
    /// <remarks>
    /// The buttons are usable only while the run can be paused. The panel starts inactive; a parent turns it on,
    /// and only then does it refresh the buttons.
    /// </remarks>
    public class TestSnapshotPanelController : MonoBehaviour
    {
        private const string SAVE_TITLE_LABEL = "ui_save_test_snapshot";

        private const string OVERWRITE_CONFIRM_LABEL = "ui_overwrite_test_snapshot_confirm";

        private const int MAX_NAME_LENGTH = 48;

        [SerializeField]
        private Button _saveButton;

        [SerializeField]
        private Button _loadButton;

        [Tooltip("The list dialog on the Dialogs canvas. Left empty, GlobalManager's is used.")]
        [SerializeField]
        private TestSnapshotListDialogController _listDialog;

        /// <summary>
        /// Dim the button labels along with the buttons: 'Menu_Button' tints only its background image, so a
        /// disabled button would otherwise keep its text fully visible.
        /// </summary>
        [Tooltip("Dim the labels along with the buttons. Menu_Button tints only its background image, so the text alone stays bright and a disabled button still reads as enabled.")]
        [SerializeField]
        private bool _dimLabelWhenDisabled = true;

        /// <summary>
        /// Alpha multiplier applied (on top of the label's own colour) while its button cannot act.
        /// </summary>
        [Range(0f, 1f)]
        [SerializeField]
        private float _disabledLabelAlpha = 0.45f;

        private TMP_Text _saveLabel;

        private TMP_Text _loadLabel;

        private Color _saveLabelColorWhenEnabled;

        private Color _loadLabelColorWhenEnabled;

        private bool _resolved;

        // The last availability applied, so the buttons and labels are only rewritten when it changes.
        private bool? _lastKnownCanAct;

        private void Awake()
        {
            // The buttons start hidden and the behaviour stays disabled until something enables it.
            if (_saveButton != null)
            {
                // Hidden in Awake. This script never shows the buttons again, so that is left to
                // whatever enables the panel.
                _saveButton.gameObject.SetActive(false);
            }

            if (_loadButton != null)
            {
                _loadButton.gameObject.SetActive(false);
            }

            // Disabled here, so OnEnable and Update only run once a parent enables the behaviour.
            enabled = false;
        }

        // Every (re)activation re-derives the availability, so reopening the menu picks up whatever changed
        // while it was shut.
        private void OnEnable()
        {
            // Clears the cached state, so the next refresh always rewrites the buttons and labels.
            _lastKnownCanAct = null;
            RefreshAvailability();
        }

        // No events cover the preconditions, so the availability is re-read every frame.
        private void Update()
        {
            RefreshAvailability();
        }

        /// <summary>
        /// Renews both buttons and their labels.
        /// </summary>
        public void RefreshAvailability()
        {
            bool canAct = CanActNow();

            // On the first call the nullable is null and never equals a bool, so the state is
            // always applied then.
            if (_lastKnownCanAct == canAct)
            {
                return;
            }

            _lastKnownCanAct = canAct;

            // Labels are resolved on the first renewal rather than in Awake.
            Resolve();

            if (_saveButton != null)
            {
                _saveButton.interactable = canAct;
            }

            if (_loadButton != null)
            {
                _loadButton.interactable = canAct;
            }

            // The labels dim together with the buttons.
            ApplyLabelTint(_saveLabel, _saveLabelColorWhenEnabled, canAct);
            ApplyLabelTint(_loadLabel, _loadLabelColorWhenEnabled, canAct);
        }

        /// <summary>
        /// The buttons can act while the run can be paused.
        /// </summary>
        private static bool CanActNow()
        {
            return GlobalManager.Instance != null
                && GlobalManager.GameManager != null
                && GlobalManager.GameContext != null
                && GlobalManager.GameManager.CanPauseRun();
        }

        public void RequestSave()
        {
            TextInputDialogController input = GlobalManager.TextInputDialogController;
            if (!CanActNow() || input == null)
            {
                return;
            }

            input.Open(new TextInputDialogRequest { TitleKey = SAVE_TITLE_LABEL, MaxLength = MAX_NAME_LENGTH, OnConfirm = SaveNamed });
        }

        public void RequestLoad()
        {
            TestSnapshotListDialogController listDialog = _listDialog != null ? _listDialog : GlobalManager.TestSnapshotListDialogController;
            if (CanActNow() && listDialog != null)
            {
                listDialog.Open();
            }
        }

        // A name already saved for this dungeon is only overwritten once the player confirms it.
        private static void SaveNamed(string snapshotName)
        {
            string fileName = RunSnapshotService.TestSnapshotFileName(GlobalManager.GameManager.CurrentGameSetupData.DungeonSetupTag, snapshotName);
            if (FileManager.Exists(fileName))
            {
                GlobalManager.ConfirmationDialogController.Open(OVERWRITE_CONFIRM_LABEL, () => WriteSnapshot(fileName, snapshotName));
                return;
            }

            WriteSnapshot(fileName, snapshotName);
        }

        private static void WriteSnapshot(string fileName, string snapshotName)
        {
            RunSnapshot snapshot = RunSnapshotCapture.Capture(true);
            if (snapshot == null)
            {
                return;
            }

            snapshot.VersionMajor = GlobalManager.RunSnapshotService.CurrentMajorVersion;
            snapshot.TestSnapshotName = snapshotName;
            snapshot.CapturedAtUnixSeconds = System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            FileManager.WriteToFile(fileName, JsonUtility.ToJson(snapshot, true));
            Debug.Log($"TEST SNAPSHOT PANEL : Saved '{snapshotName}' as {fileName}");
        }

        private void Resolve()
        {
            if (_resolved)
            {
                return;
            }

            _resolved = true;

            if (_saveButton != null)
            {
                // Includes inactive children, since the buttons may be hidden when this runs.
                _saveLabel = _saveButton.GetComponentInChildren<TMP_Text>(true);
                if (_saveLabel != null)
                {
                    // The enabled colour is captured once and reused, so repeated dimming never
                    // compounds.
                    _saveLabelColorWhenEnabled = _saveLabel.color;
                }
            }

            if (_loadButton != null)
            {
                _loadLabel = _loadButton.GetComponentInChildren<TMP_Text>(true);
                if (_loadLabel != null)
                {
                    _loadLabelColorWhenEnabled = _loadLabel.color;
                }
            }
        }

        private void ApplyLabelTint(TMP_Text label, Color enabledColor, bool canAct)
        {
            // With dimming off, the labels are never touched, even to restore them.
            if (!_dimLabelWhenDisabled || label == null)
            {
                return;
            }

            Color color = enabledColor;

            if (!canAct)
            {
                // Scales alpha only. For example, an alpha of 1 becomes 0.45 at the default
                // multiplier.
                color.a *= _disabledLabelAlpha;
            }

            label.color = color;
        }
    }
}
