/*
 * Ties a Toggle to an on/off option: a click stores the bool through SettingsService, and each
 * refresh sets the toggle back to the shown value.
 */
using Settings;
using UnityEngine;
using UnityEngine.UI;

namespace UI.SettingsPage
{
    /// <summary>
    /// A row for an option that is either on or off.
    /// </summary>
    public class SettingToggleRow : SettingRow
    {
        [SerializeField] private Toggle _toggle;

        private void Awake()
        {
            if (_toggle != null)
                _toggle.onValueChanged.AddListener(OnToggled);
        }

        private void OnToggled(bool isOn)
        {
            if (IsBound)
                SettingsService.SetBool(_key, isOn);
        }

        /// <summary>
        /// Set without notifying, so showing the stored value does not call OnToggled and write the
        /// same value again.
        /// </summary>
        protected override void Refresh(string value)
        {
            if (_toggle != null)
                _toggle.SetIsOnWithoutNotify(SettingDefinition.ParseBool(value));
        }
    }
}
