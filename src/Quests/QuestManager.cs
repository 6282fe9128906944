/*
 * Scene-wide manager that holds the ids of registered quests and chooses which overlay controller
 * to use. Awake claims the static instance unless another object already holds it.
 * OverlayController returns the root overlay while on the root menu, if one is assigned, and the
 * regular overlay otherwise.
 */
using System.Collections.Generic;
using Campaigns;
using UI;
using UnityEngine;

namespace Quests
{
    public class QuestManager : MonoBehaviour
    {
        [SerializeField] private QuestOverlayController _overlayController;

        [SerializeField] private QuestOverlayController _rootOverlayController;

        private static QuestManager _instance;
        private HashSet<string> _activeQuests = new HashSet<string>();

        public QuestOverlayController OverlayController
        {
            get
            {
                return CampaignSession.IsOnRootMenu && _rootOverlayController != null
                    ? _rootOverlayController
                    : _overlayController;
            }
        }
        
        private void Awake()
        {
            // A second instance only logs and returns, leaving the first one as Instance.
            if (_instance != null && _instance != this)
            {
                Debug.LogError("Multiple instances of QuestManager detected. Destroying duplicate.");
                return;
            }
            _instance = this;
        }
        public static QuestManager Instance => _instance;
        /// <summary>
        /// Ids must be unique: a repeated id is logged and ignored, so two quests that share an id
        /// are registered once.
        /// </summary>
        public void RegisterQuest(Quest quest)
        {
            if (_activeQuests.Contains(quest.Id))
            {
                Debug.LogError($"Quest {quest.Id} is already registered.");
                return;
            }
            _activeQuests.Add(quest.Id);
        }
    }
}
