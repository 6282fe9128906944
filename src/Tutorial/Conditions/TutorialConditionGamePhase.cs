/*
 * Matches phase changes by testing bits of GamePhaseEnum masks. The phase being entered must share
 * a flag with _phases. When the previous-phase filter is on, the phase being left must also share
 * a flag with _previousPhases. Both tests must pass before RegisterMatch is called.
 */
using System;
using Enums;
using Events;

namespace Tutorial.Conditions
{
    /// <summary>
    /// Satisfied when the game enters a phase, optionally only when coming from certain phases
    /// (<see cref="GamePhaseChangedEvent.PreviousPhase"/>).
    ///
    /// NONE for <see cref="_phases"/> is reported by <see cref="HasMissingReferences"/>, since such a
    /// condition can never match.
    /// </summary>
    [Serializable]
    public class TutorialConditionGamePhase : TutorialCondition
    {
        [UnityEngine.Tooltip("Entering any of these phases matches. A mask, so several can be selected.")]
        [UnityEngine.SerializeField] private GamePhaseEnum _phases;

        [UnityEngine.Tooltip("Also require the phase being left to be one of the selected ones below.")]
        [UnityEngine.SerializeField] private bool _filterByPreviousPhase;

        [UnityEngine.Tooltip("Which phases the game must be coming from. Only used when the filter above " +
                             "is on.")]
        [UnityEngine.SerializeField] private GamePhaseEnum _previousPhases;

        protected override void OnSubscribe()
        {
            GameEventDispatcher.OnGamePhaseChanged += OnGamePhaseChanged;
        }

        protected override void OnUnsubscribe()
        {
            GameEventDispatcher.OnGamePhaseChanged -= OnGamePhaseChanged;
        }

        /// <summary>
        /// Only _phases is checked here; the previous-phase mask is not part of this check.
        /// </summary>
        public override bool HasMissingReferences() => _phases == GamePhaseEnum.NONE;

        private void OnGamePhaseChanged(GamePhaseChangedEvent eventData)
        {
            // With two phases selected, entering either one gives a nonzero AND and passes.
            // Entering any phase outside the mask gives zero and returns early.
            if ((eventData.NewPhase & _phases) == 0)
                return;

            // When the filter is off, _previousPhases is never read, whatever it holds.
            if (_filterByPreviousPhase && (eventData.PreviousPhase & _previousPhases) == 0)
                return;

            RegisterMatch();
        }

        /// <summary>
        /// With the filter on, the description shows "previous -&gt; new", so a log line makes
        /// clear which transition is being awaited.
        /// </summary>
        public override string Describe() =>
            _filterByPreviousPhase
                ? $"TutorialConditionGamePhase({_previousPhases} -> {_phases}, x{_repetitionCount})"
                : $"TutorialConditionGamePhase({_phases}, x{_repetitionCount})";
    }
}
