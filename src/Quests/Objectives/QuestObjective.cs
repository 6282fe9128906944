/*
 * Base for quest objectives: IsCompleted first trusts the cached flag or the persisted account
 * record, then falls back to the subclass's live Achived check and, on success, latches completion
 * through SetAsCompleted. Once latched, completion is not re-evaluated or cleared by this class.
 */
using Helpers;
using UnityEngine;

namespace Quests.Objectives
{
    public abstract class QuestObjective : MonoBehaviour
    {
        [SerializeField] protected string _id;
        [SerializeField] protected string _descriptionLabel;

        protected bool _isCompleted;
        public string Id => _id;
        public string DescriptionLabel => _descriptionLabel;

        public abstract bool Achived();

        public abstract string GetProgressText();

        public virtual string GetDescriptionText()
        {
            return Managers.GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(_descriptionLabel, 0);
        }

        public void SetAsCompleted()
        {
            if (_isCompleted)
                return;

            _isCompleted = true;

            // An objective with no id is latched only in memory, so after a reload it must be
            // achieved again.
            if (string.IsNullOrEmpty(_id))
                return;

            AccountDataHelper.SetQuestObjectiveCompleted(this);
        }

        public bool IsCompleted()
        {
            if (VerifyCompleted())
                return true;

            if (!Achived())
                return false;

            SetAsCompleted();
            return true;
        }

        protected virtual bool VerifyCompleted()
        {
            if (_isCompleted)
                return true;

            // The account record is read only while nothing is cached, and a hit is cached too.
            if (!string.IsNullOrEmpty(_id) && AccountDataHelper.IsQuestObjectiveCompleted(this))
                _isCompleted = true;

            return _isCompleted;
        }
    }

}
