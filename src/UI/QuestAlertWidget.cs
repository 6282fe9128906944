/*
 * Shows one alert under this object while any of the assigned story quests is incomplete, and
 * deactivates itself once all are done. OnEnable subscribes to each quest's completion and spawns
 * the alert when it finds the first incomplete quest. OnDisable unsubscribes and destroys the
 * spawned alerts.
 */
using System.Collections.Generic;
using Managers;
using Quests;
using UnityEngine;

namespace UI
{
    public class QuestAlertWidget : MonoBehaviour
    {
        [SerializeField] private StoryQuest[] _storyQuests;
        [SerializeField] private GameObject _alertWidgetPrefab;

        // Alert widgets spawned under this object.
        private readonly List<GameObject> _activeAlerts = new();

        private void OnEnable()
        {
            foreach (var storyQuest in _storyQuests)
            {
                storyQuest.OnCompleted += HandleQuestCompleted;
            }

            // A single alert is shown as soon as one quest is still incomplete.
            foreach (var storyQuest in _storyQuests)
            {
                if (!storyQuest.IsCompleted())
                {
                    _activeAlerts.Add(Instantiate(_alertWidgetPrefab, transform));
                    return;
                }
            }
        }

        private void OnDisable()
        {
            foreach (var storyQuest in _storyQuests)
            {
                storyQuest.OnCompleted -= HandleQuestCompleted;
            }
            foreach (var alert in _activeAlerts)
            {
                Destroy(alert);
            }
            _activeAlerts.Clear();
        }

        /// <summary>
        /// Runs for each completed quest but checks all of them, so the widget hides only after the
        /// last one.
        /// </summary>
        private void HandleQuestCompleted()
        {
            foreach (var storyQuest in _storyQuests)
            {
                if (!storyQuest.IsCompleted())
                {
                    return;
                }
            }
            // Deactivation runs OnDisable, which removes the alert and the subscriptions. Further
            // completions go unheard until the widget is enabled again.
            gameObject.SetActive(false);
        }
    }
}
