/*
 * Quest component that registers itself with the quest manager on Start and works out whether it
 * is complete, either from a cached flag, from stored account data, or from its objectives.
 * IsCompleted first asks VerifyCompleted, then requires every objective to report completed and,
 * if so, completes the quest itself. SetAsCompleted acts only once per instance: it sets the flag,
 * writes the completion to account data, raises the quest-completed event and, unless asked not
 * to, records telemetry for story quests that are not account-wide.
 */
using System.Collections.Generic;
using Events;
using Helpers;
using Quests.Objectives;
using Telemetry;
using UnityEngine;

namespace Quests
{
    public class Quest : MonoBehaviour
    {
        [SerializeField] protected string _id;
        [SerializeField] protected string _shortDescriptionLabel;
        [SerializeField] protected string _descriptionLabel;
        [SerializeField] protected List<QuestObjective> questObjectives;

        [Tooltip("Completed once per player profile rather than per campaign: never offered again in a " +
                 "later campaign, and everything gated on it reads it as completed. It can complete with " +
                 "no campaign open, so it must grant nothing.")]
        [SerializeField] protected bool _accountWide;

        protected bool _isCompleted;
        
        public string Id => _id;
        public bool AccountWide => _accountWide;
        public string ShortDescriptionLabel => _shortDescriptionLabel;
        public string DescriptionLabel => _descriptionLabel;
        public List<QuestObjective> QuestObjectives => questObjectives;

        private void Start()
        {
            // Depends on QuestManager.Instance having been set in an Awake before this Start runs;
            // a quest whose Id is already registered is logged and not added.
            QuestManager.Instance.RegisterQuest(this);
        }

        /// <summary>
        /// The _isCompleted guard makes repeat calls do nothing; passing false skips only the
        /// telemetry, not the save or the event.
        /// </summary>
        public void SetAsCompleted(bool recordTelemetry = true)
        {
            if (!_isCompleted)
            {
                _isCompleted = true;
                AccountDataHelper.SetQuestCompleted(this);
                GameEventDispatcher.InvokeOnQuestCompleted(new QuestCompletedEvent(this));

                // Account-wide quests can complete with no campaign open, so they record no telemetry;
                // only story quests are recorded.
                if (recordTelemetry && !_accountWide && StoryQuest.IsStoryQuest(this))
                    TelemetryManager.RecordQuestCompleted(_id);
            }
        }
        public bool IsCompleted()
        {
            if (VerifyCompleted())
                return true;

            // A ledger of nothing is not a completed ledger.
            if (questObjectives == null || questObjectives.Count == 0)
                return false;

            // Returns false at the first incomplete objective, so the quest completes only when
            // all of them are done.
            foreach (var questObjective in questObjectives)
            {
                if (!questObjective.IsCompleted())
                    return false;
            }
            // Saving and announcing the completion here means later calls return early through
            // VerifyCompleted.
            SetAsCompleted();
            return true;
        }
        
        protected virtual bool VerifyCompleted()
        {
            if (_isCompleted == true)
                return true;

            // A completion already stored in account data is cached in _isCompleted, so account
            // data is not read again.
            if (AccountDataHelper.IsQuestCompleted(this))
                _isCompleted = true;
            
            return _isCompleted;
        }
    }
}
