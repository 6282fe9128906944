/*
 * Shows either an unregistered row or the registered guild card, depending on whether the
 * configured quest is completed on a loaded account. The card shows the guild name, the campaign
 * act as a Roman numeral, the guild level as prestige, and gold. OnEnable subscribes to account
 * load, quest completion and reset, guild level-up, language change and vault slot changes, then
 * refreshes at once. OnDisable removes the same subscriptions. Each of these handlers ignores its
 * event data and simply calls Refresh. Unassigned roots and text fields are skipped.
 */
using Cards.Upgrades;
using Campaigns;
using Events;
using Helpers;
using Managers;
using Player;
using TMPro;
using UI.RootMenu;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Guild card on the hub main panel. Hydrates the demo card's static labels and hides the block
    /// until the opening quest's story moment resolves.
    /// </summary>
    public class HubGuildInfo : MonoBehaviour
    {
        /// <summary>
        /// Default for _questId, and public so other code can refer to the same quest id.
        /// </summary>
        public const string GuildRegistrationQuestId = "quest_story_guild_opening";

        [SerializeField] private string _questId = GuildRegistrationQuestId;
        [SerializeField] private GameObject _unregisteredRoot;
        [SerializeField] private GameObject _registeredRoot;
        [SerializeField] private TMP_Text _guildNameText;
        [SerializeField] private TMP_Text _actValueText;
        [SerializeField] private TMP_Text _prestigeValueText;
        // Shows the guild's GOLD amount.
        [SerializeField] private TMP_Text _fundsValueText;

        /// <summary>
        /// Kept so that OnDisable unsubscribes from the same container that OnEnable subscribed to.
        /// </summary>
        private global::Inventory.ItemContainer _watchedVault;

        public string QuestId => _questId;

        private void OnEnable()
        {
            AccountData.OnLoaded += Refresh;
            GameEventDispatcher.OnQuestCompleted += HandleQuestCompleted;
            GameEventDispatcher.OnQuestReset += HandleQuestReset;
            GameEventDispatcher.OnGuildLevelUp += HandleGuildLevelUp;
            GameEventDispatcher.OnLanguageChanged += HandleLanguageChanged;

            // The vault is resolved once per enable. A vault that appears later is not watched
            // until the next enable.
            _watchedVault = ResolveVault();
            if (_watchedVault != null)
            {
                _watchedVault.OnSlotChanged += HandleVaultSlotChanged;
            }

            Refresh();
        }

        private void OnDisable()
        {
            AccountData.OnLoaded -= Refresh;
            GameEventDispatcher.OnQuestCompleted -= HandleQuestCompleted;
            GameEventDispatcher.OnQuestReset -= HandleQuestReset;
            GameEventDispatcher.OnGuildLevelUp -= HandleGuildLevelUp;
            GameEventDispatcher.OnLanguageChanged -= HandleLanguageChanged;

            if (_watchedVault != null)
            {
                _watchedVault.OnSlotChanged -= HandleVaultSlotChanged;
                // Cleared so the next enable resolves the vault again.
                _watchedVault = null;
            }
        }

        /// <summary>
        /// Any quest's completion triggers a refresh, not only the configured quest.
        /// </summary>
        private void HandleQuestCompleted(QuestCompletedEvent eventData)
        {
            Refresh();
        }

        private void HandleQuestReset(QuestResetEvent eventData)
        {
            Refresh();
        }

        private void HandleGuildLevelUp(GuildLevelUpEvent eventData)
        {
            Refresh();
        }

        private void HandleLanguageChanged(LanguageChangedEvent eventData)
        {
            Refresh();
        }

        private void HandleVaultSlotChanged(int slotIndex)
        {
            Refresh();
        }

        private static global::Inventory.ItemContainer ResolveVault()
        {
            if (GlobalManager.Instance == null || GlobalManager.GuildLogic == null)
            {
                return null;
            }

            return GlobalManager.GuildLogic.VaultItemContainer;
        }

        /// <summary>
        /// Returns null unless the global manager, game context and account all exist and the
        /// account is loaded. Before loading, this makes the widget show the unregistered row.
        /// </summary>
        private static AccountData LoadedAccount()
        {
            if (GlobalManager.Instance == null || GlobalManager.GameContext == null)
            {
                return null;
            }

            AccountData account = GlobalManager.GameContext.AccountData;
            return account != null && account.IsLoaded ? account : null;
        }

        public void Refresh()
        {
            AccountData account = LoadedAccount();

            // No account or no registration quest drives the pre-registration row.
            bool isRegistered = account != null && AccountDataHelper.IsQuestCompleted(_questId);

            if (_unregisteredRoot != null)
            {
                _unregisteredRoot.SetActive(!isRegistered);
            }

            if (_registeredRoot != null)
            {
                _registeredRoot.SetActive(isRegistered);
            }

            // Past this point, account is non-null because isRegistered required it.
            if (!isRegistered)
            {
                return;
            }

            if (_guildNameText != null)
            {
                _guildNameText.text = CampaignTexts.GuildLabel(account.GuildName);
            }

            if (_actValueText != null)
            {
                // The quest-completion check is passed as a predicate, and CampaignSummary derives
                // the act from it.
                _actValueText.text = CardUpgradeMark.ToRoman(CampaignSummary.ActOf(AccountDataHelper.IsQuestCompleted));
            }

            if (_prestigeValueText != null)
            {
                _prestigeValueText.text = account.GuildLevel.ToString();
            }

            if (_fundsValueText != null)
            {
                // Without guild logic the field stays blank.
                _fundsValueText.text = GlobalManager.GuildLogic != null
                    ? GlobalManager.GuildLogic.GetResourceAmount(Enums.GuildResourceTypeEnum.GOLD).ToString()
                    : string.Empty;
            }
        }
    }
}
