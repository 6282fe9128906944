using Managers;
using UnityEngine;
using UnityEngine.UI;

namespace UI.SettingsPage
{
    /// <summary>
    /// The telemetry consent section of the Privacy page: a toggle for the player's answer,
    /// shown only while the telemetry manager offers a consent choice, and hidden while there
    /// is no manager to ask.
    /// </summary>
    public class TelemetryConsentRow : MonoBehaviour
    {
        [SerializeField] private GameObject _content;
        [SerializeField] private Toggle _toggle;

        private void Awake()
        {
            if (_toggle != null)
                _toggle.onValueChanged.AddListener(OnToggled);
        }

        private void OnEnable()
        {
            Refresh();
        }

        private void Refresh()
        {
            Telemetry.TelemetryManager manager = GetManager();

            // The content is shown only when a manager exists and it offers a choice. The toggle
            // is synced only when it is shown.
            bool visible = manager != null && manager.OffersConsentChoice;
            if (_content != null)
                _content.SetActive(visible);

            if (visible && _toggle != null)
                _toggle.SetIsOnWithoutNotify(manager.Consent == Telemetry.TelemetryConsent.Granted);
        }

        private void OnToggled(bool isOn)
        {
            Telemetry.TelemetryManager manager = GetManager();
            if (manager == null)
                return;

            if (isOn)
                manager.AnswerOptIn();
            else
                manager.AnswerOptOut();

            // Shows the toggle at what is now in force.
            Refresh();
        }

        private static Telemetry.TelemetryManager GetManager()
        {
            return GlobalManager.Instance != null ? GlobalManager.TelemetryManager : null;
        }
    }
}
