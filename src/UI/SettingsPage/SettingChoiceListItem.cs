/*
 * Shows one choice as a label, marks whether it is the current one and forwards clicks to the
 * given action. Setup records the label's authored style before calling SetCurrent, which applies
 * the bold and marker state and can be called again later to move the current mark.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI.SettingsPage
{
    // One selectable line of a SettingChoiceListView, cloned per choice at open time.
    public class SettingChoiceListItem : MonoBehaviour
    {
        [SerializeField] private Button _button;
        [SerializeField] private TMP_Text _label;

        [Tooltip("The current choice's label in bold, on top of whatever the marker does.")]
        [SerializeField] private bool _boldWhenCurrent = true;

        [Tooltip("Optional. Active on the current choice only - a highlight behind it, a tick beside it.")]
        [SerializeField] private GameObject _currentMarker;

        /// <summary>
        /// Captured in Setup before any bolding, so SetCurrent can always restore the row's
        /// authored look.
        /// </summary>
        private FontStyles _authoredStyle;

        public void Setup(string label, bool isCurrent, Action onClick)
        {
            if (_label != null)
            {
                // The one the clone was authored with - bold on its bold rows.
                _authoredStyle = _label.fontStyle;
                _label.text = label;
            }

            SetCurrent(isCurrent);

            if (_button != null) _button.onClick.AddListener(() => onClick());
        }

        public void SetCurrent(bool isCurrent)
        {
            if (_label != null && _boldWhenCurrent)
            {
                // Bold is added on top of the authored style, not swapped in. For example, an
                // italic row becomes italic and bold while current, and plain italic again
                // afterwards.
                _label.fontStyle = isCurrent ? _authoredStyle | FontStyles.Bold : _authoredStyle;
            }

            if (_currentMarker != null) _currentMarker.SetActive(isCurrent);
        }
    }
}
