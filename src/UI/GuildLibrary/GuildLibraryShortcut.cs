using UnityEngine;

using UI.Tabs;

namespace UI.GuildLibrary
{
    /// <summary>
    /// Door to the guild library: selects its tab through the toolbar and walks the menu stack down
    /// to the library pane itself, so Back still returns through the guild page rather than past
    /// it.
    /// </summary>
    public class GuildLibraryShortcut : MonoBehaviour
    {
        [SerializeField] private MenuController _menu;
        [SerializeField]
        [Tooltip("The page both sections are reached from; everything above it is closed on the way.")]
        private Page _mainPage;
        [SerializeField] private Page _guildPage;
        [SerializeField] private TabElement _libraryTab;
        [SerializeField] private Page _libraryPage;

        [SerializeField]
        [Tooltip("The guild page's quest section: while one of its quests is pending the guild is closed, and so is the Library.")]
        private QuestSectionController _guildQuests;

        /// <summary>While a guild quest is pending the guild is closed, and by the same measure the library reachable from it.</summary>
        public bool IsAvailable => _guildQuests == null || _guildQuests.AllQuestsCompleted;

        public void OpenLibrary()
        {
            // All five references are needed; any one missing would leave the menu stack half
            // walked.
            if (_menu == null || _mainPage == null || _guildPage == null
                || _libraryTab == null || _libraryPage == null)
            {
                Debug.LogError($"GUILD_LIBRARY_SHORTCUT : Missing references on {name}", this);
                return;
            }

            // Fails quietly while a guild quest is pending; the caller is expected to check
            // IsAvailable.
            if (!IsAvailable)
            {
                return;
            }

            if (TabManager.Instance == null)
            {
                Debug.LogError("GUILD_LIBRARY_SHORTCUT : No TabManager in the scene.", this);
                return;
            }

            // The tab is requested before the pages move, so the guild page opens on the library
            // tab.
            TabManager.Instance.RequestTab(_libraryTab);
            // Closes everything above the main page and pushes the guild page, then the library
            // goes on top, giving main, guild, library.
            _menu.PopToPageAndPush(_mainPage, _guildPage, true);
            _menu.PushPage(_libraryPage);
        }
    }
}
