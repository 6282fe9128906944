/*
 * Extends the step-by-step continue action with a two-button last step. The secondary button is
 * offered only while final confirmation is pending, and SelectChoice records which button was
 * used. OnQuestCompleted then raises the matching event, and ResetProgress clears the choice along
 * with the step state.
 */
using System;
using Managers;
using Quests.Objectives;
using UnityEngine;
using UnityEngine.Events;

namespace Quests.Objectives
{
    public class StoryActionsChoice : StoryActionsContinue
    {
        [SerializeField] [Tooltip("Raised once the quest has completed through the primary button.")]
        protected UnityEvent _onPrimaryChosen = new();

        [SerializeField] [Tooltip("Raised once the quest has completed through the secondary button.")]
        protected UnityEvent _onSecondaryChosen = new();

        [SerializeField]
        [Tooltip("Label of the second button on the last step. The first button uses Last Action Label.")]
        protected string _secondaryActionLabel;

        private bool _secondaryChosen;

        public UnityEvent OnPrimaryChosen => _onPrimaryChosen;
        public UnityEvent OnSecondaryChosen => _onSecondaryChosen;

        public override bool OffersSecondaryChoice => _awaitingFinalConfirmation;

        public override string GetSecondaryActionText()
        {
            return GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(_secondaryActionLabel);
        }

        /// <summary>
        /// Only records the flag, which OnQuestCompleted reads later; a later call overwrites an
        /// earlier one.
        /// </summary>
        public override void SelectChoice(bool secondary)
        {
            _secondaryChosen = secondary;
        }

        /// <summary>
        /// Exactly one of the two events fires; without a SelectChoice(true) call, the primary
        /// event fires.
        /// </summary>
        public override void OnQuestCompleted()
        {
            if (_secondaryChosen)
            {
                _onSecondaryChosen?.Invoke();
                return;
            }

            _onPrimaryChosen?.Invoke();
        }

        public override void ResetProgress()
        {
            base.ResetProgress();
            _secondaryChosen = false;
        }
    }
}
