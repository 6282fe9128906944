using Game.States;
using Managers;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// Class GameStateController
    /// </summary>
    public class GameStateController : MonoBehaviour
    {
        #region Fields

        private GameState _startingState;
        private GameState _currentState;
        private GameState _nextState;

        /// <summary>
        /// A counter, not a flag: each request adds one, and a transition completes only when all
        /// pending requests have been consumed.
        /// </summary>
        private int _isTransitioning = 0;
        /// <summary>Set once the current state has exited, so later pending steps don't exit it again.</summary>
        private bool _currentStateExited;
        #endregion

        #region Public Methods

        /// <summary>
        /// Sets the starting state for the game state controller.
        /// </summary>
        /// <param name="startingState">The game state to start the game with.</param>
        public void SetStartingState(GameState startingState)
        {
            _startingState = startingState;
        }

        /// <summary>
        /// Requests a transition to the given state; honoured on the next update.
        /// </summary>
        /// <param name="nextState">The state to transition to.</param>
        /// <param name="force">
        /// Bypasses the final-state guard. Set by the controller itself when the current state's tick
        /// returns a different state.
        /// </param>
        public void RequestStateTransition(GameState nextState, bool force = false)
        {
            if (!force)
            {
                // Once the current or queued state is Final, ordinary requests are ignored so an
                // ending cannot be overridden.
                if (_nextState != null && _nextState.Final || _currentState != null && _currentState.Final)
                {
                    return;
                }
            }

            _nextState = nextState;
            // Several requests in one tick stack up; only the last requested state is entered.
            _isTransitioning++;
        }

        /// <summary>
        /// Starts the game from the configured starting state.
        /// </summary>
        public void StartGame()
        {
            RequestStateTransition(_startingState);
        }

        /// <summary>
        /// Ends the game, cleaning up the current state.
        /// </summary>
        public void EndGame()
        {
            if (_currentState != null)
            {
                _currentState.OnExit();
            }

            // OnExit is not called on a pending next state; it was never entered.
            _currentState = null;
            _nextState = null;
        }

        /// <summary>
        /// Notifies the current state that a card was played.
        /// </summary>
        /// <param name="playedCardObject">The card GameObject that was played.</param>
        public void OnPlayedCard(GameObject playedCardObject)
        {
            _currentState?.OnPlayedCard(playedCardObject);
        }

        #endregion

        #region MonoBehaviour Methods
        private void FixedUpdate()
        {
            // While deaths are pending the tick is frozen: no state completes and none transitions.
            if (GlobalManager.ChainDeathSequencer != null && GlobalManager.ChainDeathSequencer.HasPendingDeaths)
            {
                return;
            }

            // Transitions run instead of a tick, so a state never ticks in the same step it is
            // entered.
            if (_isTransitioning > 0)
            {
                CompleteStateTransition();
                return;
            }

            if (_currentState == null)
            {
                return;
            }

            var nextState = _currentState.OnTick();

            // A request made during OnTick wins over the state OnTick returned.
            if (_isTransitioning > 0)
            {
                return;
            }

            if (nextState == _currentState)
            {
                return;
            }

            // Forced because it comes from the current state itself, even if that state is Final.
            RequestStateTransition(nextState, true);
        }

        private void CompleteStateTransition()
        {
            if (_currentState != null && !_currentStateExited)
            {
                _currentState.OnExit();
                _currentStateExited = true;
            }

            // Example: two requests give a count of 2; the first call drops it to 1 and returns,
            // the next one enters the last requested state.
            _isTransitioning--;

            // Don't enter _nextState while more transitions are pending.
            // _currentState still holds the old exited state, so OnTick must not run here —
            // the next FixedUpdate call handles the remaining transitions.
            if (_isTransitioning > 0)
            {
                return;
            }

            _currentState = _nextState;
            _currentStateExited = false;

            if (_currentState != null)
            {
                _currentState.OnEnter();
            }
            else
            {
                // Transitioning to null ends the game.
                GlobalManager.GameManager.EndGame();
            }
        }
        #endregion
    }
}
