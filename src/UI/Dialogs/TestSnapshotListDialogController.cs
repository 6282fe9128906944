/*
 * Lists the saved test snapshots of the current dungeon. Open shows the dialog, and Populate
 * rebuilds the rows from the JSON files in the current campaign folder whose names start with that
 * dungeon's prefix. Each row's buttons capture its file name. Load closes the dialog and validates
 * the file before exiting the running game and continuing from the snapshot. Delete asks through
 * the shared confirmation dialog and rebuilds the list if it is still open. Spawned rows are
 * tracked in _spawnedRows and destroyed on every rebuild and on Close.
 */
using Campaigns;
using Game;
using Game.Save;
using Managers;

using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;
using Utils;

namespace UI.Dialogs
{
    // The list of saved snapshots, with Load and Delete per row.
    public class TestSnapshotListDialogController: MonoBehaviour
    {
        private const string DEFAULT_TITLE_LABEL = "ui_load_test_snapshot";
        private const string DELETE_CONFIRM_LABEL = "ui_delete_test_snapshot_confirm";

        [Tooltip("Root of the dialog: stretched full-screen and carrying the transparent raycast blocker.")]
        [SerializeField] private GameObject _dialogRoot = null;
        [Tooltip("The panel inside the blocker. The blocker itself has to stay full-screen.")]
        [SerializeField] private RectTransform _panelRect = null;
        [SerializeField] private TMPro.TMP_Text _titleText = null;
        [Tooltip("The scroll view's Content object. Rows are spawned under it.")]
        [SerializeField] private RectTransform _rowContainer = null;
        [Tooltip("One row, carrying a TestSnapshotRowView. Kept inactive; each row is a copy of it.")]
        [SerializeField] private TestSnapshotRowView _rowPrefab = null;
        [SerializeField] private Button _closeButton = null;

        public bool IsOpen => _isOpen;

        // True when this frame's Cancel press was this dialog's to act on, so that other Cancel
        // handling can skip it.
        public bool ConsumedCancelThisFrame => _cancelConsumedFrame == Time.frameCount;

        /// <summary>
        /// Holds only the copies this dialog spawned, so ClearRows never destroys the inactive
        /// template.
        /// </summary>
        private readonly List<TestSnapshotRowView> _spawnedRows = new List<TestSnapshotRowView>();
        private int _cancelConsumedFrame = -1;
        private bool _isOpen;

        private void Awake()
        {
            if (_dialogRoot == null || _panelRect == null || _rowContainer == null || _rowPrefab == null || _closeButton == null)
            {
                Debug.LogError($"TEST SNAPSHOT LIST : Missing references on {name}", this);
                return;
            }

            _closeButton.onClick.AddListener(Close);

            // The template stays inactive so it never shows as a row itself. AddRow activates each
            // copy.
            _rowPrefab.gameObject.SetActive(false);
            _dialogRoot.SetActive(false);
        }

        public void Open()
        {
            // A second Open while the dialog is shown is ignored and does not rebuild the list.
            if (_isOpen)
                return;

            if (_titleText != null)
                _titleText.text = Localize(DEFAULT_TITLE_LABEL);

            // _isOpen is set before Populate, matching the check Delete makes before refreshing.
            _isOpen = true;
            // Over whatever else the canvas holds.
            _dialogRoot.transform.SetAsLastSibling();
            _dialogRoot.SetActive(true);

            Populate();
        }

        // Bound to the UI scheme's Cancel action.
        public void OnCancel(InputAction.CallbackContext context)
        {
            if (!context.started || !_isOpen)
                return;

            _cancelConsumedFrame = Time.frameCount;
            Close();
        }

        /// <summary>
        /// Has no _isOpen guard. Calling it while closed just clears any rows and hides the root
        /// again.
        /// </summary>
        public void Close()
        {
            _isOpen = false;

            ClearRows();

            _dialogRoot.SetActive(false);
        }

        private void Populate()
        {
            // Clearing first lets a refresh after a delete rebuild the list without duplicate
            // rows.
            ClearRows();

            // The current dungeon's snapshots, found in the open campaign's folder by their prefix.
            string folder = FileManager.FullPath(CampaignSession.CurrentFolder);
            string prefix = RunSnapshotService.TestSnapshotFilePrefixFor(GlobalManager.GameManager.CurrentGameSetupData.DungeonSetupTag);
            // A missing folder gives an empty list instead of the exception Directory.GetFiles
            // throws for one.
            string[] files = System.IO.Directory.Exists(folder) ? System.IO.Directory.GetFiles(folder, prefix + "*.json") : Array.Empty<string>();
            // Directory.GetFiles does not promise any order. Ordinal sorting keeps the rows in a
            // stable, culture-independent order.
            Array.Sort(files, StringComparer.Ordinal);
            foreach (string path in files)
            {
                // Rebuilds the campaign-relative path, folder then "/" then file name. The same
                // string is later used for loading and deleting.
                string fileName = $"{CampaignSession.CurrentFolder}/{System.IO.Path.GetFileName(path)}";
                // Files that fail to load are skipped and get no row.
                if (FileManager.LoadFromFile(fileName, out string json))
                {
                    RunSnapshot snapshot = JsonUtility.FromJson<RunSnapshot>(json);
                    // The capture time is stored as Unix seconds and shown in local time.
                    AddRow(fileName, snapshot.TestSnapshotName, DateTimeOffset.FromUnixTimeSeconds(snapshot.CapturedAtUnixSeconds).LocalDateTime);
                }
            }
        }

        private void AddRow(string fileName, string displayName, DateTime capturedAt)
        {
            TestSnapshotRowView row = Instantiate(_rowPrefab, _rowContainer);
            // The copy inherits the template's inactive state, so it has to be switched on.
            row.gameObject.SetActive(true);
            // Each lambda captures this row's own fileName and displayName.
            row.Bind(displayName, capturedAt.ToString("yyyy-MM-dd HH:mm"), () => Load(fileName), () => RequestDelete(fileName, displayName));

            _spawnedRows.Add(row);
        }

        // The run on the board is parked as Save and exit parks it, and the snapshot continued as a saved run is.
        private void Load(string fileName)
        {
            // The list closes first, so it is gone whether or not the load succeeds. A failure
            // only logs.
            Close();

            GameSetupData setupData = GlobalManager.GameManager.CurrentGameSetupData;
            // The file is validated before anything else, so an invalid snapshot leaves the
            // current run untouched.
            if (!GlobalManager.RunSnapshotService.TryLoadValidFile(fileName, setupData.DungeonSetupTag, setupData,
                    reason => Debug.LogWarning($"TEST SNAPSHOT LIST : Cannot load '{fileName}' - {reason}", this), out RunSnapshot snapshot))
                return;

            // Order matters: the current run is exited first, then the setup data captured above
            // is handed to the starter, and only then does the run continue from the snapshot.
            GlobalManager.GameManager.PauseAndExitRun();
            GlobalManager.GameStarter.SetGameSetupData(setupData);
            GlobalManager.GameStarter.ContinueRunFrom(snapshot);
        }

        private void RequestDelete(string fileName, string displayName)
        {
            // GlobalManager.Instance is checked before its ConfirmationDialogController is read.
            ConfirmationDialogController confirmationDialog = GlobalManager.Instance == null ? null : GlobalManager.ConfirmationDialogController;
            if (confirmationDialog == null)
            {
                Debug.LogWarning($"TEST SNAPSHOT LIST : No confirmation dialog available - refusing to delete '{displayName}' unconfirmed.", this);
                return;
            }

            // Delete runs only from the confirm callback, so a declined confirmation deletes
            // nothing.
            confirmationDialog.Open(DELETE_CONFIRM_LABEL, () => Delete(fileName));
        }

        private void Delete(string fileName)
        {
            FileManager.Delete(fileName);

            // If the list was closed while the confirmation was up, the file is still deleted but
            // no rows are rebuilt.
            if (_isOpen)
                Populate();
        }

        private void ClearRows()
        {
            foreach (TestSnapshotRowView row in _spawnedRows)
            {
                // A row already destroyed elsewhere compares equal to null under Unity's rules,
                // and is skipped.
                if (row != null)
                    Destroy(row.gameObject);
            }
            _spawnedRows.Clear();
        }

        private static string Localize(string key)
        {
            return GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(key);
        }
    }
}
