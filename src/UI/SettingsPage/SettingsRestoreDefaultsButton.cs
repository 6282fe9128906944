using Settings;
using UnityEngine;
using UnityEngine.UI;

namespace UI.SettingsPage
{
    /// <summary>
    /// The Restore defaults button of a Settings tab: puts back that tab's defaults.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class SettingsRestoreDefaultsButton : MonoBehaviour
    {
        [SerializeField] private SettingsTab _tab;

        private void Awake()
        {
            GetComponent<Button>().onClick.AddListener(() => SettingsService.RestoreDefaults(_tab));
        }
    }
}
