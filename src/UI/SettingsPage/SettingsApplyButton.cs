using Settings;
using UnityEngine;
using UnityEngine.UI;

namespace UI.SettingsPage
{
    /// <summary>
    /// The Apply button of a Settings tab: applies that tab's pending changes, and is greyed out
    /// while the tab has none.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class SettingsApplyButton : MonoBehaviour
    {
        [SerializeField] private SettingsTab _tab = SettingsTab.VIDEO;

        private Button _button;

        private void Awake()
        {
            _button = GetComponent<Button>();
            // Only this tab's pending changes are applied.
            _button.onClick.AddListener(() => SettingsService.ApplyPending(_tab));
        }

        private void OnEnable()
        {
            SettingsService.OnSettingChanged += OnSettingChanged;
            Refresh();
        }

        private void OnDisable()
        {
            SettingsService.OnSettingChanged -= OnSettingChanged;

            // A change the player walked away from is dropped with the page, not applied.
            SettingsService.DiscardPending(_tab);
        }

        private void OnSettingChanged(string key)
        {
            // Any key may change whether the tab has pending changes, so every change recomputes
            // the button.
            Refresh();
        }

        private void Refresh()
        {
            if (_button != null)
                _button.interactable = SettingsService.HasPendingChanges(_tab);
        }
    }
}
