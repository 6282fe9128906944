/*
 * A designer-created asset that sets how a group of tabs behaves. It says whether the group
 * remembers its last selected tab, whether a hidden group settles back on its default tab, and
 * which optional key files the remembered tab in the account save. PersistsSelection reports true
 * only when remembering is on and a key is set. OnValidate warns in the editor when a key is set
 * without remembering.
 */
using UnityEngine;

namespace UI.Tabs
{
    [CreateAssetMenu(menuName = "DcgAssets/UI/Tab Group")]
    public class TabGroupDefinition : ScriptableObject
    {
        [SerializeField] private bool _rememberLastSelected;

        [UnityEngine.Tooltip("When the group is hidden, re-select its default tab the way a click would, so the content that tab opens is settled before the group is shown again - not only the tab's own visuals. Only for groups whose tabs swap content in place: a tab that pushes a page must never be clicked while hidden, or its page is stranded on top of the stack behind a screen nobody is looking at. Ignored by a group that remembers its last selected tab, which is never reset.")]
        [SerializeField] private bool _settleContentWhenHidden;

        // The key this group is filed under in the account save. Left empty, the group remembers only for the session.
        [UnityEngine.Tooltip("Leave empty for a memory that lasts the session only. Set it to keep the remembered tab in the account save, so the group re-opens on it after the game is closed and reopened. This is the name the group is filed under in the save file: changing it later orphans what was stored, and the group opens on its default tab once. Needs Remember Last Selected, and every tab of the group needs a Persistent Id.")]
        [SerializeField] private string _persistenceKey;

        public bool RememberLastSelected => _rememberLastSelected;
        public bool SettleContentWhenHidden => _settleContentWhenHidden;
        public string PersistenceKey => _persistenceKey;
        /// <summary>
        /// Both settings are needed; for example, remember off with any key gives false, and
        /// remember on with an empty key also gives false.
        /// </summary>
        public bool PersistsSelection => _rememberLastSelected && !string.IsNullOrEmpty(_persistenceKey);

        /// <summary>
        /// Runs in the editor when the asset changes; it only logs a warning and leaves both values
        /// as they are.
        /// </summary>
        private void OnValidate()
        {
            if (!_rememberLastSelected && !string.IsNullOrEmpty(_persistenceKey))
            {
                Debug.LogWarning($"TabGroup '{name}' has a persistence key but does not remember its last selected tab, so the key is ignored.", this);
            }
        }
    }
}
