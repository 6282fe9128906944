using Managers;
using Telemetry;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// The options menu's entry into the telemetry choice. The entry is shown only while the telemetry manager
    /// offers the consent choice.
    /// </summary>
    public class TelemetryMenuEntryController : MonoBehaviour
    {
        [SerializeField]
        private GameObject _entry;

        private void OnEnable()
        {
            Refresh();
        }

        /// <summary>
        /// OnEnable may run before the manager exists, so Start refreshes a second time.
        /// </summary>
        private void Start()
        {
            // Covers a menu that was already active when the manager spawned.
            Refresh();
        }

        private void Refresh()
        {
            if (_entry == null)
            {
                return;
            }

            // Checked on GlobalManager.Instance first, before the static TelemetryManager is read.
            TelemetryManager telemetry = GlobalManager.Instance != null ? GlobalManager.TelemetryManager : null;
            _entry.SetActive(telemetry != null && telemetry.OffersConsentChoice);
        }

        /// <summary>The entry button wires straight here.</summary>
        public void OpenChoice()
        {
            TelemetryManager telemetry = GlobalManager.Instance != null ? GlobalManager.TelemetryManager : null;
            if (telemetry != null)
            {
                telemetry.OpenConsentChoice();
            }
        }
    }
}
