/*
 * Events for other quests are ignored by matching the quest id. The refresh on enable picks up any
 * completion or reset that happened while the component was unsubscribed.
 */
using Events;
using Helpers;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Toggles a <see cref="CanvasGroup"/> interactable state based on whether a quest is completed.
    /// Refreshes whenever that quest is completed or reset, so it re-evaluates without polling every frame.
    /// </summary>
    public class InteractableWhileQuestCompleted : MonoBehaviour
    {
        [SerializeField] private string _questId;
        [SerializeField] private CanvasGroup _canvasGroup;

        /// <summary>
        /// Alpha applied while the quest is not completed, so the locked group shows dimmed.
        /// </summary>
        public const float DisabledAlpha = 0.4f;

        public string QuestId => _questId;
        public CanvasGroup CanvasGroup => _canvasGroup;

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
            // Events without a quest, or for a different id, are ignored.
            if (eventData.Quest != null && eventData.Quest.Id == _questId)
            {
                Refresh();
            }
        }

        private void HandleQuestReset(QuestResetEvent eventData)
        {
            if (eventData.Quest != null && eventData.Quest.Id == _questId)
            {
                Refresh();
            }
        }

        private void Refresh()
        {
            // With no CanvasGroup assigned, the component does nothing.
            if (_canvasGroup == null)
            {
                return;
            }

            bool isCompleted = AccountDataHelper.IsQuestCompleted(_questId);
            _canvasGroup.interactable = isCompleted;
            _canvasGroup.alpha = isCompleted ? 1f : DisabledAlpha;
        }
    }
}
