using Managers;
using UnityEngine;

namespace Quests.Objectives
{
    /// <summary>
    /// One button's behaviour in a story quest: requirements, the effect, and the popups shown on
    /// each outcome.
    /// </summary>
    public abstract class StoryActions : MonoBehaviour
    {
        [SerializeField] protected string _actionLabel;

        [SerializeField] protected GameObject _failurePopupPrefab;
        [SerializeField] protected GameObject _successPopupPrefab;

        protected abstract bool ActionLogic();
        public abstract bool ActionRequirementsMeet();

        protected virtual void OnActionSuccess(GameObject successPrefabInstance)
        {
        }

        /// <summary>
        /// The failure popup shows only when the logic refuses; the success hook runs only when a
        /// success popup was spawned.
        /// </summary>
        public bool ActivateAction()
        {
            if (!ActionLogic())
            {
                if (_failurePopupPrefab != null)
                {
                    InstantiateEventPrefab(_failurePopupPrefab);
                }

                return false;
            }

            if (_successPopupPrefab != null)
            {
                GameObject popupInstance = InstantiateEventPrefab(_successPopupPrefab);
                OnActionSuccess(popupInstance);
            }

            return true;
        }

        protected GameObject InstantiateEventPrefab(GameObject prefab)
        {
            // Expects a QuestManager with an overlay to exist; no null check is made here.
            return QuestManager.Instance.OverlayController.InstanceEventPrefab(prefab);
        }

        public virtual int GetAmountValue()
        {
            return 0;
        }

        // Optional: an action may swap the displayed description label, e.g.
        // to tell the player what to do next. Null means keep the quest's description.
        public virtual string GetDescriptionLabelOverride()
        {
            return null;
        }

        // Optional: an action may swap the displayed title label, e.g. to reflect the
        // state the quest is moving into. Returns false to keep the quest's title.
        // An empty title is valid (no prefix).
        public virtual bool TryGetTitleLabelOverride(out string titleLabel)
        {
            titleLabel = null;
            return false;
        }

        // Optional: an action may declare how long its effect takes to play out, so the
        // owning quest can hold its completion until that playback has finished. A
        // negative value means no delay - complete immediately when requirements meet.
        public virtual float GetCompletionDelay()
        {
            return -1f;
        }

        // Optional: an action may hold progress of its own. Called when the quest is started over.
        public virtual void ResetProgress()
        {
        }

        // Actions whose turn-in presents a choice report it here. The default is no choice at all - one reward, no second button. `ActivateAction` is the first button.
        public virtual bool OffersSecondaryChoice
        {
            get { return false; }
        }

        public virtual string GetSecondaryActionText()
        {
            return string.Empty;
        }

        // Records the player's choice before the rewards are claimed, so an action that implements one can change what the turn-in grants. False is the first action's path.
        public virtual void SelectChoice(bool secondary)
        {
        }

        // Called once the quest has been completed.
        public virtual void OnQuestCompleted()
        {
        }

        public virtual string GetActionText()
        {
            return Managers.GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(_actionLabel, 0);
        }
    }
}
