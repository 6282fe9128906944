using System;
using System.Collections;
using System.Collections.Generic;
using Managers;
using Player;
using UnityEngine;

namespace UI.Tabs
{
    /// <summary>
    /// One per scene: tabs register themselves here, and the manager keeps per group the selected,
    /// default and requested tab.
    /// </summary>
    public class TabManager : MonoBehaviour
    {
        public static TabManager Instance { get; private set; }

        // GroupPolicyDelay waits out the group's show animation before its policy is applied.
        private const float GroupPolicyDelay = 0.1f;

        private List<TabElement> _tabs = new List<TabElement>();

        // selection
        private Dictionary<TabGroupDefinition, TabElement> _selectedTabMapping = new Dictionary<TabGroupDefinition, TabElement>();

        // default tab
        private Dictionary<TabGroupDefinition, TabElement> _defaultTabMapping = new Dictionary<TabGroupDefinition, TabElement>();

        // requested tab
        private Dictionary<TabGroupDefinition, TabElement> _requestedTabMapping = new Dictionary<TabGroupDefinition, TabElement>();

        // groups whose shown callback is waiting out the animation, one delay per group whatever the burst
        private HashSet<TabGroupDefinition> _pendingGroupShows = new HashSet<TabGroupDefinition>();

        // groups whose hidden callback is waiting a frame, for the same reason
        private HashSet<TabGroupDefinition> _pendingGroupHides = new HashSet<TabGroupDefinition>();

        private void Awake()
        {
            // A second manager destroys its own object and leaves the first as Instance.
            if (Instance != null && Instance != this)
            {
                // singleton, destroy the cheeky
                Destroy(gameObject);

                return;
            }
            Instance = this;
        }

        public void RegisterTab(TabElement tabElement, bool isDefault)
        {
            // Registering twice is a no-op, so a tab enabled again keeps its single entry.
            if (_tabs.Contains(tabElement)) return;
            
            TabGroupDefinition tabGroup = tabElement.TabGroup;

            // Checked before the tab is added, so the duplicate search below does not find the tab
            // itself.
            if (tabGroup.PersistsSelection) ValidatePersistentId(tabElement);

            // register the tab
            _tabs.Add(tabElement);

            if (!isDefault) return;

            // The first default registered for a group wins; later ones are reported and ignored.
            if (_defaultTabMapping.TryGetValue(tabGroup, out TabElement defaultTabElement) && defaultTabElement != null)
            {
                Debug.LogError($"TabGroup '{tabGroup.name}' already has '{defaultTabElement.name}' as default tab, ignoring '{tabElement.name}'.");
                return;
            }
            
            // register as default tab
            _defaultTabMapping[tabGroup] = tabElement;
        }

        // The account save forgets a remembered tab it cannot read back, so a tab under a
        // persisting group without an id - or two with the same one - would silently stop persisting.
        private void ValidatePersistentId(TabElement tabElement)
        {
            TabGroupDefinition group = tabElement.TabGroup;

            if (string.IsNullOrEmpty(tabElement.PersistentId))
            {
                Debug.LogError($"TabGroup '{group.name}' keeps its last selected tab in the account save, but tab '{tabElement.name}' has no persistent id and can never be the remembered one.");
                return;
            }

            TabElement other = _tabs.Find(tab => tab != null
                                                 && tab.TabGroup == group
                                                 && tab.PersistentId == tabElement.PersistentId);
            if (other != null)
            {
                Debug.LogError($"TabGroup '{group.name}' has two tabs with the persistent id '{tabElement.PersistentId}': '{other.name}' and '{tabElement.name}'.");
            }
        }

        // The tab a group shows when it is first opened: the one that was requested,
        // or - failing that - the remembered one of the account, or else the default one.
        public bool ShouldSelectOnStart(TabElement tabElement, bool isDefault)
        {
            TabGroupDefinition group = tabElement.TabGroup;

            // A live request outranks both the account's remembered tab and the default, and only
            // selects while the group has no selection yet.
            if (TryGetHonourableRequest(group, out TabElement honourableRequestedTab))
            {
                return tabElement == honourableRequestedTab && !HasSelectedTab(group);
            }

            string storedTabId = GetStoredTabId(group);
            // Nothing remembered, or no account to ask: the default tab starts selected.
            if (storedTabId == null) return isDefault;

            if (tabElement.PersistentId != storedTabId) return false;

            // A group that already has a selection keeps it, so only one tab of the group ever
            // starts selected.
            return !HasSelectedTab(group);
        }

        private bool HasSelectedTab(TabGroupDefinition group)
        {
            return _selectedTabMapping.TryGetValue(group, out TabElement selectedTab) && selectedTab != null;
        }

        // A request only counts while its tab still exists and is active in the hierarchy.
        private bool TryGetHonourableRequest(TabGroupDefinition group, out TabElement requestedTab)
        {
            // A destroyed tab compares equal to null through Unity's overloaded equality, so a
            // stale entry counts as no request.
            return _requestedTabMapping.TryGetValue(group, out requestedTab)
                   && requestedTab != null
                   && requestedTab.gameObject.activeInHierarchy;
        }

        public void RequestTab(TabElement tabElement)
        {
            if (tabElement == null)
            {
                Debug.LogError("TabManager was asked to open a group on a tab that does not exist.");
                return;
            }

            TabGroupDefinition tabGroup = tabElement.TabGroup;
            if (tabGroup == null)
            {
                Debug.LogError($"TabElement '{tabElement.name}' has no TabGroup assigned and cannot be requested.");
                return;
            }

            bool isRegistered = _tabs.Contains(tabElement);

            // A tab that is showing selects itself at once, and the request is dropped.
            if (isRegistered && tabElement.gameObject.activeInHierarchy)
            {
                _requestedTabMapping.Remove(tabGroup);
                tabElement.SelectAsClick();
                return;
            }

            // Otherwise the request is kept until the group is shown.
            _requestedTabMapping[tabGroup] = tabElement;

            // A registered tab that is only hidden by its parents settles its hidden group on it now.
            if (isRegistered && tabElement.gameObject.activeSelf) SettleHiddenGroupOn(tabGroup, tabElement);
        }

        // The id of the tab the account remembers for the group,
        // or null when the group does not persist its selection or there is no account.
        private static string GetStoredTabId(TabGroupDefinition group)
        {
            if (!group.PersistsSelection) return null;
            
            // from account ?
            AccountData account = ResolveAccountData();
            if (account == null) return null;

            return account.GetLastSelectedTab(group.PersistenceKey);
        }

        // Remembers the selected tab in the account save when its group persists its selection.
        private static void RecordSelection(TabElement tabElement)
        {
            TabGroupDefinition group = tabElement.TabGroup;
            // A tab with no persistent id is never written, so the save never holds an empty id.
            if (!group.PersistsSelection || string.IsNullOrEmpty(tabElement.PersistentId)) return;

            AccountData account = ResolveAccountData();
            if (account != null) account.SetLastSelectedTab(group.PersistenceKey, tabElement.PersistentId);
        }

        // Resolved per call: the game context may change while the manager lives.
        private static AccountData ResolveAccountData()
        {
            return GlobalManager.GameContext != null ? GlobalManager.GameContext.AccountData : null;
        }

        public void SelectTab(TabElement tabElement)
        {
            // remember the tab, first
            RecordSelection(tabElement);
            
            if (_selectedTabMapping.TryGetValue(tabElement.TabGroup, out TabElement previousTabElement) && previousTabElement != null)
            {
                if (previousTabElement == tabElement)
                {
                    // tab already selected
                    return;
                }
            
                // instantaneously disable it
                previousTabElement.Disable(false);
            }

            // index the tab element with its tab group,
            // so that we know it is the one selected
            _selectedTabMapping[tabElement.TabGroup] = tabElement;
        }

        public void NotifyGroupShown(TabGroupDefinition group)
        {
            // a burst of show callbacks waits one delay, not one each
            if (!_pendingGroupShows.Add(group)) return;

            StartCoroutine(ApplyGroupPolicyDelayed(group));
        }

        public void NotifyGroupHidden(TabGroupDefinition group)
        {
            // a group that remembers its last tab keeps it
            if (group.RememberLastSelected) return;

            // Coroutines only run on active and enabled behaviours.
            if (!isActiveAndEnabled) return;

            // a burst of hide callbacks waits out one frame, not one each
            if (!_pendingGroupHides.Add(group)) return;

            StartCoroutine(ResetGroupToDefaultDeferred(group));
        }

        // Waits a frame, so that a request placed in the same frame is seen.
        private IEnumerator ResetGroupToDefaultDeferred(TabGroupDefinition group)
        {
            // A request placed later in the same frame is then in the mapping and stops the reset.
            yield return null;

            _pendingGroupHides.Remove(group);

            ResetGroupToDefault(group);
        }

        private void ResetGroupToDefault(TabGroupDefinition group)
        {
            if (!_defaultTabMapping.TryGetValue(group, out TabElement defaultTab) || defaultTab == null) return;
            // An active default tab means the group is on screen again, so there is nothing to
            // reset.
            if (defaultTab.gameObject.activeInHierarchy) return; // default tab is displayed, default group is also being displayed

            // A pending request decides the group's tab instead of the default.
            if (_requestedTabMapping.ContainsKey(group)) return;

            // A group that never had a selection stays as it is.
            if (!HasSelectedTab(group)) return;

            SettleHiddenGroupOn(group, defaultTab);
        }

        // Selects a tab of a group that is not being shown.
        private void SettleHiddenGroupOn(TabGroupDefinition group, TabElement tabElement)
        {
            if (_selectedTabMapping.TryGetValue(group, out TabElement selectedTab) && selectedTab != null)
            {
                if (selectedTab == tabElement) return;
                
                // The previous tab is switched off before the new one selects, so one tab of the
                // group shows as selected.
                selectedTab.Disable(true);
            }

            tabElement.SelectInstant();

            if (group.SettleContentWhenHidden)
            {
                // Also runs the click path, so the tab's content is brought up to date even while
                // hidden.
                tabElement.SelectAsClick();
            }
        }

        // Waits GroupPolicyDelay, so that panel animations can settle.
        private IEnumerator ApplyGroupPolicyDelayed(TabGroupDefinition group)
        {
            // Realtime, so the policy still applies while the game's time scale is zero.
            yield return new WaitForSecondsRealtime(GroupPolicyDelay);

            ApplyGroupPolicy(group);
        }

        private void ApplyGroupPolicy(TabGroupDefinition group)
        {
            // Cleared first, so a show during the selection below can start a new delay.
            _pendingGroupShows.Remove(group);

            // Order of precedence: live request, then the remembered selection of a remembering
            // group, then the default.
            TabElement tabElement = TryGetHonourableRequest(group, out TabElement requestedTab) ? requestedTab : null;
            if (tabElement == null && group.RememberLastSelected) _selectedTabMapping.TryGetValue(group, out tabElement);
            if (tabElement == null) tabElement = ResolveDefaultTab(group);

            if (tabElement == null) return;
            if (!tabElement.gameObject.activeInHierarchy) return; // if disabled, let him enable
            // A tab never registered is not selected, and its request stays pending.
            if (!_tabs.Contains(tabElement)) return;

            // Consumed: the request was honoured, and must not run again on a later open.
            _requestedTabMapping.Remove(group);

            tabElement.SelectAsClick();
        }

        private TabElement ResolveDefaultTab(TabGroupDefinition group)
        {
            // default tab
            if (_defaultTabMapping.TryGetValue(group, out TabElement defaultTabElement))
            {
                // found one, display it
                return defaultTabElement;
            }

            // No default tab: the first tab registered on the group takes its place.
            TabElement fallbackTabElement = _tabs.Find(tab => tab.TabGroup == group);

            // A group with no tab at all stays empty.
            if (fallbackTabElement == null) Debug.LogError($"TabGroup '{group.name}' has no registered tab.");
            else Debug.LogError($"TabGroup '{group.name}' has no default tab, falling back to '{fallbackTabElement.name}'.");

            return fallbackTabElement;
        }
    }
}
