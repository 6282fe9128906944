/*
 * Switches sets of behaviours and game objects, and pushes one of two menu pages, depending on
 * whether every listed story quest is completed. It evaluates on each enable and again whenever a
 * completion or reset event names one of the listed quests. Events for other quests are ignored.
 * Each completed list always gets the opposite state from its not-completed counterpart.
 */
using System.Collections.Generic;
using Events;
using Quests;
using UnityEngine;

namespace Utils
{
  public class EnableOnQuestCompletion : MonoBehaviour
  {

    [SerializeField]
    private MenuController _menuController;
    [SerializeField]
    private Page _pushPageIfCompleted;
    [SerializeField]
    private Page _pushPageIfNotCompleted;

    [SerializeField]
    private List<StoryQuest> _quests = new List<StoryQuest>();
    [SerializeField]
    private List<Behaviour> _componentsEnableIfCompleted = new List<Behaviour>();
    [SerializeField]
    private List<Behaviour> _componentsEnableIfNotCompleted = new List<Behaviour>();
    [SerializeField]
    private List<GameObject> _gameObjectsEnableIfCompleted = new List<GameObject>();
    [SerializeField]
    private List<GameObject> _gameObjectsEnableIfNotCompleted = new List<GameObject>();

    private void OnEnable()
    {
      GameEventDispatcher.OnQuestCompleted += OnQuestCompleted;
      GameEventDispatcher.OnQuestReset += OnQuestReset;
      // Evaluating here also pushes a page on every enable when a menu controller is set.
      UpdateState();
    }

    private void OnDisable()
    {
      GameEventDispatcher.OnQuestCompleted -= OnQuestCompleted;
      GameEventDispatcher.OnQuestReset -= OnQuestReset;
    }

    private void OnQuestCompleted(QuestCompletedEvent eventData)
    {
      OnQuestChanged(eventData.Quest);
    }

    private void OnQuestReset(QuestResetEvent eventData)
    {
      OnQuestChanged(eventData.Quest);
    }

    private void OnQuestChanged(Quest changedQuest)
    {
      foreach (StoryQuest storyQuest in _quests)
      {
        if (storyQuest != null && storyQuest.Quest == changedQuest)
        {
          UpdateState();
          // One re-evaluation covers all matches, so the loop stops at the first listed quest that
          // changed.
          return;
        }
      }
    }

    private void UpdateState()
    {
      bool allQuestsCompleted = AreAllQuestsCompleted();

      SetBehavioursEnabled(_componentsEnableIfCompleted, allQuestsCompleted);
      SetBehavioursEnabled(_componentsEnableIfNotCompleted, !allQuestsCompleted);
      SetGameObjectsActive(_gameObjectsEnableIfCompleted, allQuestsCompleted);
      SetGameObjectsActive(_gameObjectsEnableIfNotCompleted, !allQuestsCompleted);

      if (_menuController != null)
      {
        _menuController.PushPage(allQuestsCompleted ? _pushPageIfCompleted : _pushPageIfNotCompleted);
      }
    }

    private bool AreAllQuestsCompleted()
    {
      // An empty list counts as all completed, while a null entry counts as not completed.
      // Example: quest A done and quest B pending give false, so the not-completed lists are
      // enabled.
      foreach (StoryQuest storyQuest in _quests)
      {
        if (storyQuest == null || !storyQuest.IsCompleted())
        {
          return false;
        }
      }

      return true;
    }

    private static void SetBehavioursEnabled(List<Behaviour> behaviours, bool value)
    {
      foreach (Behaviour behaviour in behaviours)
      {
        // Both helpers skip unassigned list entries.
        if (behaviour != null)
        {
          behaviour.enabled = value;
        }
      }
    }

    private static void SetGameObjectsActive(List<GameObject> gameObjects, bool value)
    {
      foreach (GameObject gameObject in gameObjects)
      {
        if (gameObject != null)
        {
          gameObject.SetActive(value);
        }
      }
    }
  }
}
