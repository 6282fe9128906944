/*
 * Replaces the current menu page with a configured one and can first ask the scene's tab manager
 * to bring up a chosen tab on it. The tab is requested before the page is replaced, and a missing
 * tab manager is only logged while the page still opens. OnValidate warns in the editor when the
 * tab does not sit under the page.
 */
using Managers;
using UnityEngine;

namespace Quests.Objectives
{
    public class StoryActionsOpenMenuPage : StoryActions
    {
        [SerializeField] protected MenuController _menuController;
        [SerializeField] protected Page _pageToOpen;

        [SerializeField]
        [Tooltip("Optional. The tab the destination page comes up on, ahead of the tab its group would open by itself - its default tab, or the one the player last had open. Must live under Page To Open. Leave empty to open the page on whatever tab the group chooses.")]
        protected UI.Tabs.TabElement _tabToSelect;

        [SerializeField] protected int _backSteps = 1;

        public override bool ActionRequirementsMeet()
        {
            return true;
        }

        protected override bool ActionLogic()
        {
            RequestTabToSelect();
            _menuController.ReplacePage(_pageToOpen, _backSteps);
            return true;
        }

        private void RequestTabToSelect()
        {
            if (_tabToSelect == null)
            {
                return;
            }

            if (UI.Tabs.TabManager.Instance == null)
            {
                Debug.LogError($"StoryActionsOpenMenuPage '{name}' found no TabManager in the scene, so '{_pageToOpen.name}' opens without selecting tab '{_tabToSelect.name}'.", this);
                return;
            }

            UI.Tabs.TabManager.Instance.RequestTab(_tabToSelect);
        }

        /// <summary>
        /// IsChildOf is also true when the tab is on the page object itself; a mismatch only logs a
        /// warning and changes nothing.
        /// </summary>
        private void OnValidate()
        {
            if (_tabToSelect == null || _pageToOpen == null)
            {
                return;
            }

            if (!_tabToSelect.transform.IsChildOf(_pageToOpen.transform))
            {
                Debug.LogWarning($"StoryActionsOpenMenuPage '{name}' selects tab '{_tabToSelect.name}', which is not part of the page it opens, '{_pageToOpen.name}'. The tab will not be selected.", this);
            }
        }

        public override string GetActionText()
        {
            return GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(_actionLabel);
        }
    }
}
