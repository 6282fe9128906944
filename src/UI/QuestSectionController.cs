/*
 * Shows at most one story quest from a set at a time. Once the activation requirements hold, the
 * first incomplete quest becomes the overlay's source, the listed UI elements and buttons switch
 * to their active-quest state, and the back button is wired to ShutDown. Enabling subscribes one
 * completion handler per quest, and each handler schedules a delayed Refresh. When a gate exists,
 * it also subscribes to the global quest completed and reset events, which re-run Refresh only if
 * the gate result flipped. Refresh and ShutDown share the active-quest flag, the active quest and
 * the back-button registration, and undo the previous state before setting a new one.
 */
using System;
using System.Linq;
using Events;
using Quests;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class QuestSectionController : MonoBehaviour
    {
        [SerializeField]
        private StoryQuest[] _storyQuests;

        [Tooltip("Until all of these are achieved the section offers none of its quests, as if they were done. " +
                 "Point it at the requirements of what the quests are about (a dungeon's unlock) rather than restating them. " +
                 "Empty, the section is always open.")]
        [SerializeField]
        private RequirementPack[] _activationRequirements;

        [SerializeField]
        private GameObject[] _uiElementsToDisableIfAnActiveQuest;

        [SerializeField]
        private GameObject[] _uiElementsToEnableIfAnActiveQuest;

        [SerializeField]
        private Button[] _uiButtonsToEnableIfAnActiveQuest;

        [SerializeField]
        private Button[] _uiButtonsToDisableIfAnActiveQuest;

        [SerializeField]
        private Button _backButton;

        /// <summary>
        /// Fallback refresh delay in seconds, used only when the completed quest's own
        /// CompletionDelay is negative.
        /// </summary>
        [SerializeField]
        private float _refreshOnCompleteDelay;

        private bool _hasAnActiveQuest;

        /// <summary>
        /// Gate result cached by the last Refresh. A global quest event compares a fresh reading
        /// against it, so Refresh runs only when the gate actually opens or closes.
        /// </summary>
        private bool _activationAchieved;

        private StoryQuest _activeStoryQuest;

        /// <summary>
        /// True while ShutDown is a listener on the back button, so the listener is removed exactly
        /// once before it is added again or on shutdown.
        /// </summary>
        private bool _registeredBackButton;

        /// <summary>
        /// Parallel to _storyQuests by index. The exact delegate instances are kept because a newly
        /// built lambda would not match on removal in OnDisable.
        /// </summary>
        private Action[] _completionHandlers;

        public bool AllQuestsCompleted
        {
            // An empty quest array counts as all completed, since All holds when there is nothing
            // to test.
            get { return _storyQuests.All(storyQuest => storyQuest.IsCompleted()); }
        }

        private void OnEnable()
        {
            _completionHandlers = new Action[_storyQuests.Length];

            for (int i = 0; i < _storyQuests.Length; i++)
            {
                StoryQuest storyQuest = _storyQuests[i];

                // Capturing the per-iteration local gives each handler its own quest, and the
                // refresh waits for that quest's CompletionDelay.
                Action handler = () => { RefreshWithDelay(storyQuest.CompletionDelay); };
                _completionHandlers[i] = handler;
                storyQuest.OnCompleted += handler;
            }

            // Without requirements the gate can never flip, so the global quest events are not
            // listened to at all.
            if (HasActivationRequirements)
            {
                GameEventDispatcher.OnQuestCompleted += OnAnyQuestChanged;
                GameEventDispatcher.OnQuestReset += OnAnyQuestChanged;
            }

            // Runs immediately so the section matches the current quest state on every enable,
            // without waiting for an event.
            Refresh();
        }

        private bool HasActivationRequirements
        {
            get { return _activationRequirements != null && _activationRequirements.Length > 0; }
        }

        private bool ActivationRequirementsAchieved()
        {
            if (!HasActivationRequirements)
            {
                return true;
            }

            foreach (RequirementPack requirementPack in _activationRequirements)
            {
                // Null entries are skipped and count as achieved. A requirement that is not
                // achieved closes the gate at once.
                if (requirementPack != null && !requirementPack.Achived())
                {
                    return false;
                }
            }

            return true;
        }

        // Anything can complete or reset a quest, which can flip the section's gate - re-check only then.
        private void OnAnyQuestChanged(QuestCompletedEvent _) { RefreshIfActivationChanged(); }

        private void OnAnyQuestChanged(QuestResetEvent _) { RefreshIfActivationChanged(); }

        private void RefreshIfActivationChanged()
        {
            // A quest event that leaves the gate where it was causes no Refresh.
            if (ActivationRequirementsAchieved() != _activationAchieved)
            {
                Refresh();
            }
        }

        private void RefreshWithDelay(float delayOverride)
        {
            // A negative override falls back to the serialized delay. A CompletionDelay of -1 with
            // _refreshOnCompleteDelay 0.5 refreshes after 0.5 seconds, while an override of 0 is
            // kept as 0.
            float delay = delayOverride >= 0f ? delayOverride : _refreshOnCompleteDelay;
            Invoke(nameof(Refresh), delay);
        }

        private void Refresh()
        {
            // Only an overlay showing this section's previous quest is closed, so an overlay
            // showing another quest stays open.
            if (_hasAnActiveQuest && QuestManager.Instance.OverlayController.IsShowing(_activeStoryQuest))
            {
                QuestManager.Instance.OverlayController.Close();
            }

            if (_registeredBackButton)
            {
                _backButton.onClick.RemoveListener(ShutDown);
                _registeredBackButton = false;
            }

            _hasAnActiveQuest = false;
            _activeStoryQuest = null;
            _activationAchieved = ActivationRequirementsAchieved();

            // A gated section presents no quest at all while locked.
            foreach (StoryQuest storyQuest in _storyQuests)
            {
                // While locked, no quest qualifies, so the section ends with no active quest and
                // every element takes its no-quest state. Once open, the first incomplete quest in
                // array order is chosen.
                if (_activationAchieved && !storyQuest.IsCompleted())
                {
                    // A second incomplete quest logs a warning and returns before ManageUiElements
                    // and the back-button registration run, leaving the first quest as the overlay
                    // source.
                    if (_hasAnActiveQuest)
                    {
                        Debug.LogWarning("Multiple active quests in the same pack. This should not happen");
                        return;
                    }

                    QuestManager.Instance.OverlayController.SetQuestSource(storyQuest);
                    _hasAnActiveQuest = true;
                    _activeStoryQuest = storyQuest;
                }
            }

            ManageUiElements();

            // The registration is cleared above and only re-registered while a quest is active,
            // so no stale listener stays on the back button.
            if (_hasAnActiveQuest && _backButton != null)
            {
                Debug.Log("Registering back button for quest section");
                _backButton.onClick.AddListener(ShutDown);
                _registeredBackButton = true;
            }
        }

        private void ManageUiElements()
        {
            // Each pair of lists is driven in opposite directions from the same flag. An object
            // listed in both the disable and enable lists ends in the enable-list state because
            // that loop runs later.
            foreach (GameObject uiElement in _uiElementsToDisableIfAnActiveQuest)
            {
                uiElement.SetActive(!_hasAnActiveQuest);
            }

            foreach (GameObject uiElement in _uiElementsToEnableIfAnActiveQuest)
            {
                uiElement.SetActive(_hasAnActiveQuest);
            }

            foreach (Button uiButton in _uiButtonsToDisableIfAnActiveQuest)
            {
                uiButton.interactable = !_hasAnActiveQuest;
            }

            foreach (Button uiButton in _uiButtonsToEnableIfAnActiveQuest)
            {
                uiButton.interactable = _hasAnActiveQuest;
            }
        }

        private void OnDisable()
        {
            // Null when the section was never enabled or was already disabled, which keeps the
            // removal loop from running twice.
            if (_completionHandlers != null)
            {
                for (int i = 0; i < _storyQuests.Length; i++)
                {
                    _storyQuests[i].OnCompleted -= _completionHandlers[i];
                }

                _completionHandlers = null;
            }

            // Removed unconditionally, although the handlers were only added when requirements
            // existed.
            GameEventDispatcher.OnQuestCompleted -= OnAnyQuestChanged;
            GameEventDispatcher.OnQuestReset -= OnAnyQuestChanged;

            // Leaving mid-quest tears the pack's overlay down rather than only unregistering the handlers.
            ShutDown();
        }

        private void ShutDown()
        {
            // With no active quest there is nothing to undo, so a call from OnDisable on an idle
            // section does nothing.
            if (!_hasAnActiveQuest)
            {
                return;
            }

            // Cleared first so the elements return to their no-quest state.
            _hasAnActiveQuest = false;
            ManageUiElements();

            // QuestManager.Instance is checked for null here, so the overlay is only touched when
            // both the manager and its controller exist.
            QuestOverlayController overlayController =
                QuestManager.Instance != null ? QuestManager.Instance.OverlayController : null;

            if (overlayController != null && overlayController.IsShowing(_activeStoryQuest))
            {
                overlayController.Close();
            }

            if (_registeredBackButton)
            {
                _backButton.onClick.RemoveListener(ShutDown);
                _registeredBackButton = false;
            }

            _hasAnActiveQuest = false;
            _activeStoryQuest = null;
        }
    }
}
