/*
 * Sets a button's interactable state by checking whether one story quest is complete against a set
 * of statuses from the Inspector. It refreshes on enable, and whenever the dispatcher reports that
 * same quest completed or reset. Events are matched through the quest's Quest property.
 */
using Enums;
using Events;
using Quests;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// Keeps a button interactable only while its quest is in one of the configured statuses.
    /// </summary>
    public class QuestButtonActivator : MonoBehaviour
    {
        [SerializeField] private StoryQuest _storyQuests;
        /// <summary>
        /// Used as flags: the button is on when the current status's bits are all in this value. A
        /// value that holds both Incomplete and Completed keeps it always interactable.
        /// </summary>
        [SerializeField] private QuestStatus _enableOnTheseStatuses;

        [Tooltip("The button to keep in step with the quest. Left empty, the Button on this object is used.")]
        [SerializeField] private Button _button;

        private void Awake()
        {
            if (_button == null)
            {
                // Falls back to a Button on the same object. Refresh warns if there is still none.
                _button = GetComponent<Button>();
            }
        }

        private void OnEnable()
        {
            GameEventDispatcher.OnQuestCompleted += HandleQuestCompleted;
            GameEventDispatcher.OnQuestReset += HandleQuestReset;

            Refresh();
        }

        private void OnDisable()
        {
            GameEventDispatcher.OnQuestCompleted -= HandleQuestCompleted;
            GameEventDispatcher.OnQuestReset -= HandleQuestReset;
        }

        private void HandleQuestCompleted(QuestCompletedEvent eventData)
        {
            // Events for other quests are ignored.
            if (_storyQuests != null && _storyQuests.Quest == eventData.Quest)
            {
                Refresh();
            }
        }

        private void HandleQuestReset(QuestResetEvent eventData)
        {
            if (_storyQuests != null && _storyQuests.Quest == eventData.Quest)
            {
                Refresh();
            }
        }

        private void Refresh()
        {
            if (_button == null)
            {
                Debug.LogWarning($"QUEST_BUTTON_ACTIVATOR : {name} has no button to activate.", this);
                return;
            }

            if (_storyQuests == null)
            {
                Debug.LogWarning($"QUEST_BUTTON_ACTIVATOR : {name} has no quest to follow.", this);
                return;
            }

            // For example, with only Completed set, the button stays off until the quest
            // completes, and turns off again if a reset leaves the quest incomplete.
            _button.interactable = _enableOnTheseStatuses.HasFlag(GetStatus());
        }

        private QuestStatus GetStatus()
        {
            // Only these two statuses are produced, and they come from IsCompleted alone.
            if (!_storyQuests.IsCompleted())
                return QuestStatus.Incomplete;

            return QuestStatus.Completed;
        }
    }
}
