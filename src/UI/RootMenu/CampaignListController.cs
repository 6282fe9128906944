using System.Collections.Generic;
using Campaigns;
using Managers;
using TMPro;
using UI.Dialogs;
using UnityEngine;

namespace UI.RootMenu
{
    /// <summary>
    /// Fills the campaign list for one of its two uses: listing the campaigns for Load Campaign,
    /// or the slots for Replace Campaign.
    ///
    /// Rows are pooled: built from the configured prefab as needed and reused after, the extra
    /// ones hidden. The rows own the button behaviour; this controller owns the requests: which
    /// campaign opens, through the shared entry fade, and the confirmation dialogs, with the
    /// entry's name set as a global text variable.
    ///
    /// Deleting asks twice: a confirmation, then a dialog where the delete word must be typed.
    /// Deleting the last campaign closes the page when it is on top.
    /// </summary>
    public class CampaignListController : MonoBehaviour
    {
        [SerializeField] private MenuController _menuController;
        [SerializeField] private Page _page;
        [SerializeField] private CampaignSlotRow _rowPrefab;
        [SerializeField] private Transform _rowParent;
        [SerializeField] private TMP_Text _titleText;

        [SerializeField] private RootMenuController _rootMenu;

        public const string TitleLoadKey = "ui_campaign_list_title_load";
        public const string TitleReplaceKey = "ui_campaign_list_title_replace";
        public const string ReplaceQuestionKey = "ui_campaign_replace_question";
        public const string DeleteQuestionKey = "ui_campaign_delete_question";

        // The second dialog of a deletion, where the delete word is typed to confirm.
        public const string DeleteTypeTitleKey = "ui_campaign_delete_type_title";
        public const string DeleteTypePlaceholderKey = "ui_campaign_delete_type_placeholder";
        public const string DeleteConfirmKey = "ui_campaign_delete";
        public const string ReplaceConfirmKey = "ui_campaign_replace";

        private readonly List<CampaignSlotRow> _rows = new List<CampaignSlotRow>();
        private CampaignListMode _mode;

        public CampaignListMode Mode => _mode;

        /// <summary>
        /// Pushes the page over the menu and fills the rows for the given mode.
        /// </summary>
        public void Show(CampaignListMode mode)
        {
            _mode = mode;

            // Pushed only when not already on top, so a second Show does not stack the page twice.
            if (_menuController != null && _page != null && !_menuController.IsPageOnTopOfStack(_page))
                _menuController.PushPage(_page);

            // Show rebuilds even when the page was already on top, since the mode may have
            // changed.
            Rebuild();
        }

        private void OnEnable()
        {
            Rebuild();
        }

        public void Rebuild()
        {
            if (_titleText != null)
                _titleText.text = Localize(_mode == CampaignListMode.Load ? TitleLoadKey : TitleReplaceKey);

            if (_rowPrefab == null || _rowParent == null)
                return;

            // The slots listed, from the bootstrap's slot count - five when there is no bootstrap.
            int slots = CampaignIndex.ListedSlotCount(CampaignBootstrap.Instance != null
                ? CampaignBootstrap.Instance.SlotCount : 5);

            // Rows are only ever added, never destroyed. When fewer slots are listed, the extra
            // rows are hidden by the loop below.
            while (_rows.Count < slots)
                _rows.Add(Instantiate(_rowPrefab, _rowParent));

            for (int i = 0; i < _rows.Count; i++)
            {
                CampaignSlotRow row = _rows[i];
                bool enabled = i < slots;
                row.gameObject.SetActive(enabled);
                if (!enabled)
                    continue;

                // Slots are numbered from 1, so row index i binds to slot i + 1.
                row.Bind(this, i + 1, CampaignIndex.FindBySlot(i + 1), _mode);
            }
        }

        internal void Load(CampaignIndexEntry entry)
        {
            if (entry == null) return;

            CampaignEntryFade.Play(() => CampaignSession.Open(entry.CampaignId));
        }

        internal void Replace(CampaignIndexEntry entry)
        {
            ConfirmationDialogController dialog = GlobalManager.ConfirmationDialogController;
            if (entry == null || dialog == null)
                return;

            // The name is set before the dialog opens so that its texts can show it.
            NameInTexts(entry);

            // Yes replaces the campaign and opens the new one; No leaves it as it is.
            dialog.Open(ReplaceQuestionKey, () => CampaignEntryFade.Play(() => CampaignSession.ReplaceAndOpen(entry.CampaignId)),
                        null, null, ReplaceConfirmKey, null);
        }

        internal void Delete(CampaignIndexEntry entry)
        {
            ConfirmationDialogController dialog = GlobalManager.ConfirmationDialogController;
            if (entry == null || dialog == null)
                return;

            NameInTexts(entry);

            // Yes goes on to the second dialog, where the delete word is typed.
            dialog.Open(DeleteQuestionKey, () => AskForDeleteWord(entry),
                        null, null, DeleteConfirmKey, null);
        }

        private void AskForDeleteWord(CampaignIndexEntry entry)
        {
            // With no text input dialog, the deletion stops after the first confirmation and
            // nothing is deleted.
            TextInputDialogController input = GlobalManager.TextInputDialogController;
            if (input == null)
                return;

            // The word is accepted in any case and with spacing around it.
            input.Open(new TextInputDialogRequest
            {
                TitleKey = DeleteTypeTitleKey,
                PlaceholderKey = DeleteTypePlaceholderKey,
                ConfirmLabelKey = DeleteConfirmKey,
                Accepts = IsDeleteWord,
                OnConfirm = _ => DeleteNow(entry)
            });
        }

        public static bool IsDeleteWord(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return false;

            string word = text.Trim();
            foreach (string candidate in DeleteWords)
            {
                // The typed word is trimmed and compared ordinally, ignoring case; any listed word
                // counts.
                if (string.Equals(word, candidate, System.StringComparison.OrdinalIgnoreCase))
                    return true;
            }
            return false;
        }

        private void DeleteNow(CampaignIndexEntry entry)
        {
            CampaignSession.Delete(entry.CampaignId);

            // The root menu is refreshed first, since its own options may depend on campaigns
            // existing.
            if (_rootMenu != null)
                _rootMenu.Refresh();

            // With no campaigns left, the page closes when it is on top.
            if (!CampaignIndex.HasCampaigns && _menuController != null && _menuController.IsPageOnTopOfStack(_page))
            {
                // The page pops instead of rebuilding an empty list. When the page is not on top,
                // it rebuilds in place.
                _menuController.PopPage();
                return;
            }

            Rebuild();
        }

        // The dialogs name the campaign they concern through a global text variable.
        private static void NameInTexts(CampaignIndexEntry entry)
        {
            GlobalManager.LocalizationManager?.SetGlobalVariable("entity_name", CampaignTexts.GuildLabel(entry));
        }

        private static string Localize(string key)
        {
            return GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(key);
        }
        /// <summary>
        /// Any of these words confirms a deletion.
        /// </summary>
        private static readonly string[] DeleteWords = new[] { "cancella", "delete" };
    }
}
