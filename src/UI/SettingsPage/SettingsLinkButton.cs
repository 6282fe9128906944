using Settings;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace UI.SettingsPage
{
    /// <summary>
    /// The Settings page's FAQ and BUG REPORT buttons: opens the matching link from the settings
    /// config in the browser, and takes itself away while the link is missing or unset.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class SettingsLinkButton : MonoBehaviour
    {
        public enum LinkTarget
        {
            FAQ,
            BUG_REPORT
        }

        [SerializeField] private LinkTarget _target = LinkTarget.FAQ;

        private string _link;

        private void Awake()
        {
            GetComponent<Button>().onClick.AddListener(Open);
        }

        private void OnEnable()
        {
            // A missing link deactivates the button. Because OnEnable then does not run again on
            // its own, the button stays hidden until something reactivates it.
            gameObject.SetActive(TryResolve(out _link));
        }

        private void Open()
        {
            // The link is resolved again on each click, so the cached value is not the one opened.
            if (TryResolve(out string link))
                Application.OpenURL(link);
        }

        // False when the service or its config is missing, or the link is unset or unreadable.
        private bool TryResolve(out string link)
        {
            link = null;
            SettingsConfig config = SettingsService.Instance != null ? SettingsService.Instance.Config : null;
            if (config == null)
                return false;

            string target = _target == LinkTarget.FAQ ? config.FaqUrl : config.BugReportUrl;
            // A link is opened only when VersionCheckManager.TryReadLink accepts it.
            return !string.IsNullOrWhiteSpace(target) && VersionCheck.VersionCheckManager.TryReadLink(target, out link);
        }
    }
}
