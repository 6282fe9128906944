/*
 * Runs the root menu screen. Awake adds each button's handler once. OnEnable subscribes to
 * quest-completion and language-change events and refreshes, and OnDisable unsubscribes. Refresh
 * shows either the welcome or the entries, and chooses which entries to show from the campaign
 * index and the main menu config. Continue reopens the last used campaign behind a fade. New
 * Campaign opens a free slot, after a confirmation when the shared dialog exists, and otherwise
 * opens the campaign list in Replace mode. Load Campaign opens the same list in Load mode.
 */
using Campaigns;
using Events;
using Quests;
using TMPro;
using UI.Dialogs;
using UnityEngine;
using UnityEngine.UI;

namespace UI.RootMenu
{
    /// <summary>
    /// The root main menu: the first-launch welcome and the entries Continue · New Campaign · Load Campaign ·
    /// Settings · Credits · Exit · Discord · Guild Roll. New Campaign is a free-slot confirmation when empty slots remain and the slot-cover page when a
    /// campaign must be replaced (<see cref="CampaignListController"/>).
    /// </summary>
    public class RootMenuController : MonoBehaviour
    {
        /// <summary>Localization key of the confirmation shown before a fresh campaign opens into a free slot.</summary>
        public const string NewCampaignQuestionKey = "ui_new_campaign_question";

        /// <summary>Localization key of the New Campaign confirmation button.</summary>
        public const string NewCampaignConfirmKey = "ui_new_campaign_confirm";

        /// <summary>
        /// Menu stack that the settings and credits pages are pushed onto; without it those buttons
        /// do nothing.
        /// </summary>
        [SerializeField] private MenuController _menuController;

        [Header("Entries")]
        [SerializeField] private GameObject _entries;
        [SerializeField] private Button _continueButton;
        [SerializeField] private TMP_Text _continueSummary;
        [SerializeField] private Button _newCampaignButton;
        [SerializeField] private Button _loadCampaignButton;
        [SerializeField] private Button _settingsButton;
        [SerializeField] private Button _creditsButton;
        [SerializeField] private Button _exitButton;
        [SerializeField] private Button _discordButton;
        [SerializeField] private Button _guildRollButton;

        [Header("Pages")]
        [SerializeField] private CampaignListController _campaignList;
        [SerializeField] private Page _settingsPage;
        [SerializeField] private Page _creditsPage;

        [Header("Welcome")]
        [Tooltip("The account-wide quest the root menu shows at first launch, before any campaign exists.")]
        [SerializeField] private StoryQuest _welcomeQuest;

        /// <summary>
        /// Optional; when unassigned, OnExit falls back to Application.Quit.
        /// </summary>
        [SerializeField] private CommandGameExitToDesktop _exitCommand;

        private void Awake()
        {
            Bind(_continueButton, OnContinue);
            Bind(_newCampaignButton, OnNewCampaign);
            Bind(_loadCampaignButton, OnLoadCampaign);
            Bind(_settingsButton, () => Push(_settingsPage));
            Bind(_creditsButton, () => Push(_creditsPage));
            Bind(_exitButton, OnExit);
            // Config is read at click time, and the null-conditional passes null when no bootstrap
            // exists.
            Bind(_discordButton, () => OpenLink(Config?.DiscordUrl));
            Bind(_guildRollButton, () => OpenLink(Config?.GuildRollUrl));
        }

        private void OnEnable()
        {
            // Completing the welcome quest or changing the language re-runs Refresh, so the switch
            // from the welcome to the entries and the localized summary update while the menu is
            // open.
            GameEventDispatcher.OnQuestCompleted += OnQuestCompleted;
            GameEventDispatcher.OnLanguageChanged += OnLanguageChanged;
            Refresh();
        }

        private void OnDisable()
        {
            GameEventDispatcher.OnQuestCompleted -= OnQuestCompleted;
            GameEventDispatcher.OnLanguageChanged -= OnLanguageChanged;
        }

        private void OnQuestCompleted(QuestCompletedEvent eventData)
        {
            Refresh();
        }

        private void OnLanguageChanged(LanguageChangedEvent eventData)
        {
            Refresh();
        }

        private static MainMenuConfig Config => CampaignBootstrap.Instance != null ? CampaignBootstrap.Instance.MainMenuConfig : null;

        /// <summary>Shows either the welcome or the entries, and the entries whose data is present.</summary>
        public void Refresh()
        {
            // With no welcome quest assigned the entries are always shown. The buttons below are
            // updated even while welcoming, so they are already correct when the entries appear.
            bool welcoming = _welcomeQuest != null && !_welcomeQuest.IsCompleted();
            if (_entries != null)
            {
                _entries.SetActive(!welcoming);
            }

            bool hasCampaigns = CampaignIndex.HasCampaigns;
            CampaignIndexEntry last = CampaignIndex.LastUsed;

            // Continue needs both a campaign and a last used entry; Load needs only a campaign.
            SetShown(_continueButton, hasCampaigns && last != null);
            SetShown(_loadCampaignButton, hasCampaigns);

            if (_continueSummary != null)
            {
                // Joins guild, prestige and play time. An entry with 7500 seconds of play gives a
                // time of "2h 05min" after the guild name and the prestige label with its level.
                _continueSummary.text = last == null
                    ? string.Empty
                    : CampaignTexts.GuildLabel(last) + " · " + CampaignTexts.Prestige(last) + " · " + CampaignTexts.PlayTime(last);
            }

            MainMenuConfig config = Config;
            // The link entries need a config with ShowAlphaEntries on, and each link must also
            // pass IsOpenableLink.
            bool hasConfig = config != null && config.ShowAlphaEntries;
            SetShown(_discordButton, hasConfig && MainMenuConfig.IsOpenableLink(config.DiscordUrl));
            SetShown(_guildRollButton, hasConfig && MainMenuConfig.IsOpenableLink(config.GuildRollUrl));
        }

        private void OnContinue()
        {
            // Read again at click time instead of reusing what Refresh saw, because the index may
            // have changed since.
            CampaignIndexEntry last = CampaignIndex.LastUsed;
            if (last == null)
            {
                return;
            }

            // The fade callback captures only the id string read here.
            string campaignId = last.CampaignId;
            CampaignEntryFade.Play(() => CampaignSession.Open(campaignId));
        }

        private void OnNewCampaign()
        {
            // Five slots are assumed when no bootstrap exists.
            int slotCount = CampaignBootstrap.Instance != null ? CampaignBootstrap.Instance.SlotCount : 5;
            // A result above zero takes the free-slot path; any other result opens the list for
            // choosing a campaign to replace.
            if (CampaignIndex.LowestFreeSlot(slotCount) > 0)
            {
                // Through the shared confirmation popup.
                ConfirmationDialogController confirmationDialog = Managers.GlobalManager.Instance != null ? Managers.GlobalManager.ConfirmationDialogController : null;
                if (confirmationDialog == null)
                {
                    // Dialog-less host: open straight away.
                    CampaignEntryFade.Play(() => CampaignSession.CreateInFreeSlot(slotCount));
                }
                else if (!confirmationDialog.IsOpen)
                {
                    // A click while the dialog is already open is ignored. Confirming runs the
                    // fade, then creates the campaign in the free slot.
                    confirmationDialog.Open(NewCampaignQuestionKey, () => CampaignEntryFade.Play(() => CampaignSession.CreateInFreeSlot(slotCount)), null, null, NewCampaignConfirmKey);
                }
                // Returns even when the click was ignored, so the replace list never opens while a
                // free slot exists.
                return;
            }

            if (_campaignList != null)
            {
                // In Replace mode the rows show the replace label and no delete button.
                _campaignList.Show(CampaignListMode.Replace);
            }
        }

        private void OnLoadCampaign()
        {
            if (_campaignList != null)
            {
                _campaignList.Show(CampaignListMode.Load);
            }
        }

        private void OnExit()
        {
            if (_exitCommand != null)
            {
                // Returns so that Application.Quit is not also called.
                _exitCommand.ExitToDesktop();
                return;
            }

            Application.Quit();
        }

        private void Push(Page page)
        {
            if (page != null && _menuController != null)
            {
                _menuController.PushPage(page);
            }
        }

        private static void OpenLink(string address)
        {
            if (MainMenuConfig.IsOpenableLink(address))
            {
                // The address is validated as given and trimmed only when opened.
                Application.OpenURL(address.Trim());
            }
        }

        private static void Bind(Button button, UnityEngine.Events.UnityAction action)
        {
            if (button != null)
            {
                // Unassigned buttons are skipped, so any entry can be left out of the scene.
                button.onClick.AddListener(action);
            }
        }

        private static void SetShown(Button button, bool shown)
        {
            if (button != null)
            {
                // Toggles the whole button object, so a hidden entry takes no space in a layout
                // group.
                button.gameObject.SetActive(shown);
            }
        }
    }
}
