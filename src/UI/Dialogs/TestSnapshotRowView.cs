using System;

using UnityEngine;
using UnityEngine.UI;

namespace UI.Dialogs
{
    // One line of the snapshot list: its name, the capture time and the two actions. Without a
    // dedicated load button, the Button on the row itself is used.
    public class TestSnapshotRowView: MonoBehaviour
    {
        [SerializeField] private TMPro.TMP_Text _nameText = null;
        [SerializeField] private TMPro.TMP_Text _capturedAtText = null;
        [Tooltip("Selects this snapshot. Left empty, the Button on this same object is used.")]
        [SerializeField] private Button _loadButton = null;
        [SerializeField] private Button _deleteButton = null;

        public void Bind(string displayName, string capturedAt, Action onLoad, Action onDelete)
        {
            if (_nameText != null)
                _nameText.text = displayName;
            if (_capturedAtText != null)
                _capturedAtText.text = capturedAt;

            // A row without a dedicated load button uses the Button on its own object. With
            // neither, load is not wired.
            Button loadButton = _loadButton != null ? _loadButton : GetComponent<Button>();
            if (loadButton != null)
            {
                // Clearing first means a rebound row runs only the latest handlers. This also
                // drops any listeners authored on the button.
                loadButton.onClick.RemoveAllListeners();
                // The wrapper makes a null callback a no-op.
                loadButton.onClick.AddListener(() => onLoad?.Invoke());
            }

            if (_deleteButton != null)
            {
                _deleteButton.onClick.RemoveAllListeners();
                _deleteButton.onClick.AddListener(() => onDelete?.Invoke());
            }
        }
    }
}
