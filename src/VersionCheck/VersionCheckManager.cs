using System;
using System.Collections;
using Events;
using Game;
using Helpers;
using Managers;
using UI.Dialogs;
using UI.GuildLibrary;
using UI.SettingsPage;
using UnityEngine;
using UnityEngine.Networking;

namespace VersionCheck
{
    /// <summary>
    /// Version check for Dungeon Crawler Gold: retrieves two public files and reports where this
    /// build of the game stands.
    ///
    /// - the latest version, a bare number (0.7.70.310), compared with this build's own;
    /// - the download link, a text file of one web address, 512 characters at most, shown by the
    ///   update alert. Without the file the alert is shown with no link.
    /// </summary>
    public class VersionCheckManager : MonoBehaviour
    {
        /// <summary>
        /// The most bytes taken from a response.
        /// </summary>
        private const int MaxResponseBytes = 4096;

        /// <summary>The most characters a link may have.</summary>
        private const int MaxLinkLength = 512;

        [SerializeField]
        private VersionCheckConfig _config;

        [SerializeField]
        private UpdateAvailableDialogController _dialog;

        /// <summary>
        /// Set before the check starts, so any later raise of the event starts no second check,
        /// even when StartCheck returned early.
        /// </summary>
        private bool _started;

        private bool IsEnabledForThisBuild
        {
            get
            {
                if (_config == null)
                {
                    return false;
                }

                if (Application.isEditor && !_config.EnableInEditor)
                {
                    return false;
                }

                return VersionCheckConfig.UrlIsUsable(_config.LatestVersionUrl);
            }
        }

        private void Awake()
        {
            // Still subscribes when not wired; IsEnabledForThisBuild and StartCheck then return
            // early, so nothing is requested.
            if (_config == null || _dialog == null)
            {
                Debug.LogWarning("VERSION CHECK : Not wired on " + name + " (config: " + (_config != null)
                                     + ", dialog: " + (_dialog != null) + ") - "
                                     + "run Tools/Claude/Version Check/Rebuild Scene Objects. No check will be made.", this);
            }

            // Paired with the removal in OnDestroy, so the static event never calls a destroyed
            // manager.
            GameEventDispatcher.OnLocalizationLoaded += OnLocalizationLoaded;
        }

        private void OnDestroy()
        {
            GameEventDispatcher.OnLocalizationLoaded -= OnLocalizationLoaded;
        }

        /// <summary>
        /// Starts the check once, the first time the localization has loaded.
        /// </summary>
        private void OnLocalizationLoaded(LocalizationLoadedEvent eventData)
        {
            if (_started)
            {
                return;
            }

            _started = true;
            StartCheck();
        }

        private void StartCheck()
        {
            // A coroutine cannot start on an inactive object. Since _started is already set, an
            // inactive manager makes no check this session.
            if (!IsEnabledForThisBuild || _dialog == null || !isActiveAndEnabled)
            {
                return;
            }

            StartCoroutine(Check());
        }

        private IEnumerator Check()
        {
            // A class holder, because an iterator cannot take out or ref parameters.
            var versionFile = new TextFile();
            // Unity runs the nested iterator to its end before going on.
            yield return Fetch(_config.LatestVersionUrl, versionFile);

            // An unreachable file is the normal state of an offline launch.
            if (!versionFile.Retrieved)
            {
                yield break;
            }

            GameVersion latest;
            if (!GameVersion.TryParse(versionFile.Text, out latest))
            {
                Log("the version file does not hold a version - nothing to compare");
                yield break;
            }

            string runningText = RunningVersionText();
            GameVersion running;
            if (!GameVersion.TryParse(runningText, out running))
            {
                Log("this build's own version '" + runningText + "' is not readable - nothing to compare");
                yield break;
            }

            if (latest.CompareTo(running) <= 0)
            {
                Log("up to date (running " + running + ", published " + latest + ")");
                yield break;
            }

            Log("update found (running " + running + ", published " + latest + ")");

            // Null means the dialog opens without a link; TryReadLink also leaves it null on
            // failure.
            string link = null;
            if (VersionCheckConfig.UrlIsUsable(_config.DownloadLinkUrl))
            {
                var linkFile = new TextFile();
                yield return Fetch(_config.DownloadLinkUrl, linkFile);

                // A missing link file says nothing more; one holding something else is logged.
                if (linkFile.Retrieved && !TryReadLink(linkFile.Text, out link))
                {
                    Log("the link file does not hold a web address - the alert is shown without a link");
                }
            }
            else
            {
                Log("no usable link address is configured - the alert is shown without a link");
            }

            // The alert waits until no run is on screen and no dialog is open.
            if (!CanShowAlert())
            {
                Log("holding the alert until no run is on screen and no dialog is open");
            }

            // Polled once a frame with no time limit. If the manager is destroyed, the coroutine
            // ends with it and no alert is shown.
            while (!CanShowAlert())
            {
                yield return null;
            }

            // Both are the parsed versions' text, not the raw file or Application.version.
            _dialog.Open(latest.ToString(), running.ToString(), link);
        }

        /// <summary>
        /// The version the comparison parses: Application.version.
        /// </summary>
        private string RunningVersionText()
        {
            return Application.version;
        }

        /// <summary>
        /// False while a run is on screen or any dialog or panel the player is using is open.
        /// </summary>
        private static bool CanShowAlert()
        {
            // Before GlobalManager exists, the alert keeps waiting.
            if (GlobalManager.Instance == null)
            {
                return false;
            }

            GameManager gameManager = GlobalManager.GameManager;
            if (gameManager != null && gameManager.RunIsOnScreen)
            {
                return false;
            }

            ConfirmationDialogController confirmationDialog = GlobalManager.ConfirmationDialogController;
            if (confirmationDialog != null && confirmationDialog.IsOpen)
            {
                return false;
            }

            QuantityDialogController quantityDialog = GlobalManager.QuantityDialogController;
            if (quantityDialog != null && quantityDialog.IsOpen)
            {
                return false;
            }

            TextInputDialogController textInputDialog = GlobalManager.TextInputDialogController;
            if (textInputDialog != null && textInputDialog.IsOpen)
            {
                return false;
            }

            TestSnapshotListDialogController snapshotListDialog = GlobalManager.TestSnapshotListDialogController;
            if (snapshotListDialog != null && snapshotListDialog.IsOpen)
            {
                return false;
            }

            LibraryCardDiscoveredDialogController discoveredDialog = GlobalManager.LibraryCardDiscoveredDialogController;
            if (discoveredDialog != null && discoveredDialog.IsOpen)
            {
                return false;
            }

            TelemetryConsentDialogController consentDialog = GlobalManager.TelemetryConsentDialogController;
            if (consentDialog != null && consentDialog.IsOpen)
            {
                return false;
            }

            // The developer console and the settings page's option picker are panels, not dialogs,
            // and hold the alert back too.
            if (SystemConsoleState.IsOpen)
            {
                return false;
            }

            if (SettingChoiceList.IsOpen)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// The first line of the link file, when it is an absolute http or https web address.
        /// </summary>
        public static bool TryReadLink(string text, out string link)
        {
            link = null;

            string first = GameVersion.FirstLine(text);
            // The length is bounded before Uri parsing, so an oversized file is refused at once.
            if (first.Length == 0 || first.Length > MaxLinkLength)
            {
                return false;
            }

            Uri uri;
            if (!Uri.TryCreate(first, UriKind.Absolute, out uri))
            {
                return false;
            }

            // Uri.TryCreate accepts any scheme, file or mailto among them; only web addresses
            // pass.
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            {
                return false;
            }

            // AbsoluteUri is the normalized form, so the link shown may differ in case or escaping
            // from the file text.
            link = uri.AbsoluteUri;
            return true;
        }

        /// <summary>
        /// Retrieves the file, leaving the text on the result when it succeeded and logging the
        /// reason when it did not.
        /// </summary>
        private IEnumerator Fetch(string url, TextFile file)
        {
            UnityWebRequest request = null;

            // UnityWebRequest.Get can throw on a malformed address. Building the request inside
            // the try lets a part-built one be disposed.
            try
            {
                request = UnityWebRequest.Get(url);
                request.timeout = _config.TimeoutSeconds;
                request.SetRequestHeader("Cache-Control", "no-cache");
            }
            catch (Exception exception)
            {
                Log("could not build the request for " + url + " (" + exception.Message + ")");
                request?.Dispose();
                request = null;
            }

            if (request == null)
            {
                yield break;
            }

            // Disposes the request on every way out of this block, the early yield breaks
            // included.
            using (request)
            {
                UnityWebRequestAsyncOperation operation = null;

                try
                {
                    operation = request.SendWebRequest();
                }
                catch (Exception exception)
                {
                    Log("could not start the request for " + url + " (" + exception.Message + ")");
                }

                if (operation == null)
                {
                    yield break;
                }

                yield return operation;

                // Only a successful result with a 2xx status counts. Anything else leaves
                // Retrieved false, which Check treats as an unreachable file.
                if (request.result != UnityWebRequest.Result.Success
                    || request.responseCode < 200 || request.responseCode >= 300)
                {
                    Log("could not retrieve " + url + " ("
                        + request.result + ", " + request.responseCode + ")");
                    yield break;
                }

                // Checked after the whole response is downloaded: 5000 bytes is rejected outright,
                // not cut to 4096.
                if (request.downloadedBytes > MaxResponseBytes)
                {
                    Log("" + url + " answered with " + request.downloadedBytes + " bytes - not the file expected");
                    yield break;
                }

                file.Text = request.downloadHandler.text;
                file.Retrieved = true;
                Log("retrieved " + url);
            }
        }

        private void Log(string message)
        {
            // Without VerboseLog every step and failure is silent.
            if (_config != null && _config.VerboseLog)
            {
                Debug.Log("VERSION CHECK : " + message);
            }
        }

        /// <summary>
        /// Filled in by Fetch; Text is meaningful only when Retrieved is true.
        /// </summary>
        private sealed class TextFile
        {
            public bool Retrieved;
            public string Text;
        }
    }
}
