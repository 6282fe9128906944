using Events;
using Helpers;
using Managers;
using Player;
using UnityEngine;

namespace Campaigns
{
    /// <summary>
    /// The scene's campaign wiring: it hands the configuration set in the inspector to
    /// the campaign services, loads the player profile and the campaign index before
    /// the first frame, and once localization is loaded opens the pending campaign or
    /// shows the title screen.
    ///
    /// It is <c>-1000</c>: no other script may touch a campaign id before it.
    /// </summary>
    [DefaultExecutionOrder(-1000)]
    public class CampaignBootstrap : MonoBehaviour
    {
        [SerializeField]
        private CampaignConfig _campaignConfig;

        [SerializeField]
        private MainMenuConfig _mainMenuConfig;

        /// <summary>The scene's own wiring. Null when no bootstrap is awake.</summary>
        public static CampaignBootstrap Instance { get; private set; }

        public CampaignConfig CampaignConfig => _campaignConfig;

        /// <summary>The title screen's configuration. Null until the inspector is wired.</summary>
        public MainMenuConfig MainMenuConfig => _mainMenuConfig;

        /// <summary>The number of campaign slots - the config's, or the default.</summary>
        public int SlotCount => _campaignConfig != null ? _campaignConfig.SlotCount : CampaignConfig.DefaultSlotCount;

        private void Awake()
        {
            // A second bootstrap stays enabled but wires nothing; its OnDestroy leaves Instance
            // alone.
            if (Instance != null && Instance != this)
            {
                Debug.LogError("CAMPAIGN : more than one CampaignBootstrap - this one is ignored.", this);
                return;
            }

            Instance = this;

            if (_campaignConfig == null)
            {
                Debug.LogWarning("CAMPAIGN : CampaignBootstrap has no CampaignConfig - defaults are used.", this);
            }

            // Before anything reads a campaign id.
            CampaignSession.ResetForNewScene();
            // Set before the index loads, since rebuilding entries reads the act milestones
            // through it.
            CampaignSummary.Config = _campaignConfig;
            // Migration runs before the profile and index are read, so both see the migrated
            // layout.
            CampaignMigration.RunIfNeeded();

            // The profile lives at the account root: read it before the index, which
            // consults it when it summarises a campaign.
            PlayerProfile.LoadCurrent();

            // The pending campaign may not have its account file yet; passing it keeps Reconcile
            // from dropping its entry.
            CampaignIndex.Load(CampaignSession.PendingOpenId);

            // The pending campaign opens, or the title screen shows, once localization
            // is loaded.
            GameEventDispatcher.OnLocalizationLoaded += OnLocalizationLoaded;
        }

        private void OnDestroy()
        {
            GameEventDispatcher.OnLocalizationLoaded -= OnLocalizationLoaded;

            if (Instance == this)
            {
                Instance = null;
            }
        }

        private void OnLocalizationLoaded(LocalizationLoadedEvent eventData)
        {
            // Taken, not peeked, so it is consumed once even if opening fails.
            var pendingOpen = CampaignSession.TakePendingOpen();
            // An id missing from the index, or one that fails to open, falls through to the title
            // screen.
            if (pendingOpen != null && CampaignIndex.Find(pendingOpen) != null && CampaignSession.Open(pendingOpen))
            {
                return;
            }

            // Test-run convenience - see EditorAutoContinue.
            if (TryEditorAutoContinue())
            {
                return;
            }

            // Without the global manager or its menu manager, nothing is shown.
            if (GlobalManager.Instance != null && GlobalManager.MenuManager != null)
            {
                GlobalManager.MenuManager.ShowRootTree();
            }
        }

        private void OnApplicationQuit()
        {
            // When this flag is set the profile is not written on quit.
            if (SystemConsoleState.SuppressShutdownWrites)
            {
                return;
            }

            // Whatever the profile changed since the last save goes to the account root now.
            PlayerProfile.Instance?.SaveIfDirty();
        }

        /// <summary>
        /// Platforms without an application-quit event (iOS, Android) lose the game
        /// on backgrounding, never on <see cref="OnApplicationQuit"/>: persist there.
        /// </summary>
        private void OnApplicationPause(bool paused)
        {
            if (paused)
            {
                PlayerProfile.Instance?.SaveIfDirty();
            }
        }

        /// <summary>
        /// When the config asks for it and no campaign is open, opens the last campaign
        /// played instead of showing the title screen.
        /// </summary>
        private bool TryEditorAutoContinue()
        {
            // EditorAutoContinue always returns false, so this path always returns false.
            if (_campaignConfig == null || !_campaignConfig.EditorAutoContinue || CampaignSession.IsOpen)
            {
                return false;
            }

            var entry = CampaignIndex.LastUsed;
            return entry != null && CampaignSession.Open(entry.CampaignId);
        }
    }
}
