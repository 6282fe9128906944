using UnityEngine;

namespace VersionCheck
{
    /// <summary>
    /// The Version Check configuration: the addresses of two public text files, whether the Editor
    /// checks at all, how long to wait, and whether to log.
    ///
    /// - the first file holds the latest published version, a bare number;
    /// - the second holds the download link the alert shows. Without it the alert is shown with
    ///   no link.
    ///
    /// HTTP is honoured in the Editor and development builds only.
    /// </summary>
    [CreateAssetMenu(menuName = "DcgAssets/Version Check Config")]
    public class VersionCheckConfig : ScriptableObject
    {
        [Tooltip("Address of the public text file holding the latest published version, e.g. 0.7.70.310. " +
                 "Empty: the check is off - no request, no alert. Must be https://, or http:// in the Editor " +
                 "and development builds only.")]
        [SerializeField]
        private string _latestVersionUrl = "https://versions.example/latest.ver";

        [Tooltip("Address of the public text file holding the download link the alert shows. Requested only " +
                 "when an update is found. Empty: the alert is shown without a link.")]
        [SerializeField]
        private string _downloadLinkUrl = "https://versions.example/latest.link";

        [Tooltip("Seconds before a request is given up on. A check that cannot be completed shows nothing.")]
        [SerializeField]
        private int _timeoutSeconds = 5;

        [Tooltip("The Editor does not check unless this is set.")]
        [SerializeField]
        private bool _enableInEditor;

        [Tooltip("Log every step and every failure. Failures are never warnings or errors: an unreachable " +
                 "file is the normal state of every offline launch.")]
        [SerializeField]
        private bool _verboseLog;

        [Tooltip("Editor and development builds only: stands in for the build's own version in the " +
                 "comparison, so an update can be simulated (e.g. 0.1.0). Empty: the real version. A release " +
                 "build ignores it.")]
        [SerializeField]
        private string _debugRunningVersion;

        /// <summary>The file holding the latest version. Empty: no check.</summary>
        public string LatestVersionUrl => _latestVersionUrl;

        /// <summary>The one holding the download link. Empty: the alert is shown without one.</summary>
        public string DownloadLinkUrl => _downloadLinkUrl;

        /// <summary>
        /// Clamped to at least 1, so a 0 or negative value in the asset becomes 1 second.
        /// </summary>
        public int TimeoutSeconds => Mathf.Max(1, _timeoutSeconds);

        public bool EnableInEditor => _enableInEditor;

        public bool VerboseLog => _verboseLog;

        /// <summary>
        /// A usable address: any HTTPS one. HTTP is accepted in the Editor and development
        /// builds only; a release build refuses it.
        /// </summary>
        public static bool UrlIsUsable(string url)
        {
            // Null, empty or whitespace-only gives false; this is how an empty address switches
            // the check off.
            if (string.IsNullOrWhiteSpace(url))
            {
                return false;
            }

            // Only the prefix is tested, in any case. A malformed rest is left to the request,
            // whose failure Fetch logs.
            if (url.StartsWith("https://", System.StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            // Debug.isDebugBuild holds in the Editor and in development builds, so a release build
            // takes https only.
            return (Application.isEditor || Debug.isDebugBuild)
                && url.StartsWith("http://", System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
