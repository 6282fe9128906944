/*
 * Registers one match for each combat panel opening raised by GameEventDispatcher. The event data
 * is ignored, so the condition is satisfied after _repetitionCount openings.
 */
using System;
using Events;

namespace Tutorial.Conditions
{
    /// <summary>
    /// Satisfied when the combat panel opens.
    /// </summary>
    [Serializable]
    public class TutorialConditionCombatPanelOpened : TutorialCondition
    {
        protected override void OnSubscribe()
        {
            GameEventDispatcher.OnCombatPanelOpened += OnCombatPanelOpened;
        }

        protected override void OnUnsubscribe()
        {
            GameEventDispatcher.OnCombatPanelOpened -= OnCombatPanelOpened;
        }

        /// <summary>
        /// No filtering happens here; every event the dispatcher raises counts.
        /// </summary>
        private void OnCombatPanelOpened(CombatPanelOpenedEvent eventData)
        {
            RegisterMatch();
        }

        public override string Describe() => $"TutorialConditionCombatPanelOpened(x{_repetitionCount})";
    }
}
