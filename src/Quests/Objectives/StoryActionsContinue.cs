/*
 * Multi-step story action. Each use moves through the description labels and reports not finished
 * until the last step is shown; the next use after that completes it. Description and per-step
 * title overrides follow the current index, and the button switches to the last-action label once
 * the final step is reached. ResetProgress returns to the state before the first step.
 */
using System;
using System.Collections.Generic;
using Managers;
using Quests.Objectives;
using UnityEngine;
using UnityEngine.Events;

namespace Quests.Objectives
{
    public class StoryActionsContinue : StoryActions
    {
        [SerializeField] protected List<string> _descriptionLabels = new();

        [SerializeField]
        [Tooltip("Quest title for each step, matched to the description labels by position. An empty row shows no title for that step; a step with no row keeps the quest's own title. Whether the title prefix is shown is still decided by the StoryQuest.")]
        protected List<string> _titleLabels = new();

        [SerializeField]
        [Tooltip("Label used by the final action button once the player reaches the last step.")]
        protected string _lastActionLabel;

        [SerializeField] protected float _completionDelay;

        protected bool _awaitingFinalConfirmation;
        /// <summary>
        /// -1 means no step is shown yet, so neither override applies.
        /// </summary>
        private int _currentIndex = -1;

        public override bool ActionRequirementsMeet()
        {
            return true;
        }

        /// <summary>
        /// Trace with three descriptions: uses move the index to 0, 1 and 2, and the third sets the
        /// final flag, each returning false; the fourth use returns true. With no descriptions but
        /// a last-action label, the first use sets the flag at index -1 and the second completes.
        /// </summary>
        protected override bool ActionLogic()
        {
            if (_awaitingFinalConfirmation)
            {
                return true;
            }

            // With neither descriptions nor a last-action label, the first use completes at once.
            bool hasStepLogic = _descriptionLabels.Count > 0 || !string.IsNullOrEmpty(_lastActionLabel);
            if (!hasStepLogic)
            {
                return true;
            }

            if (_currentIndex < _descriptionLabels.Count - 1)
            {
                _currentIndex++;
            }

            if (_currentIndex >= _descriptionLabels.Count - 1)
            {
                _awaitingFinalConfirmation = true;
            }

            return false;
        }

        public override float GetCompletionDelay()
        {
            return _completionDelay;
        }

        public override void ResetProgress()
        {
            _currentIndex = -1;
            _awaitingFinalConfirmation = false;
        }

        public override string GetDescriptionLabelOverride()
        {
            if (_currentIndex < 0 || _currentIndex >= _descriptionLabels.Count)
            {
                return null;
            }

            return _descriptionLabels[_currentIndex];
        }

        /// <summary>
        /// A row that exists but is empty still returns true, unlike an index past the list, which
        /// returns false.
        /// </summary>
        public override bool TryGetTitleLabelOverride(out string titleLabel)
        {
            titleLabel = null;
            if (_currentIndex < 0 || _currentIndex >= _titleLabels.Count)
            {
                return false;
            }

            titleLabel = _titleLabels[_currentIndex];
            return true;
        }

        public override string GetActionText()
        {
            string label = _awaitingFinalConfirmation && !string.IsNullOrEmpty(_lastActionLabel)
                ? _lastActionLabel
                : _actionLabel;
            return GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(label, "tot_amount", 1);
        }
    }
}
