/*
 * Base MonoBehaviour for one node of the game's state machine. It is driven through OnEnter, then
 * repeated OnTick calls, then OnExit. OnTick returns the state to run next, and returning this
 * means stay. The exit is chosen in priority order: an explicit RequestNextState call, then met
 * conditions (or _exitImmediately) leading to _nextState, then the subclass's OnTickLogic.
 * Subclasses put their behaviour in the OnEnterLogic and OnExitLogic hooks, which run after the
 * base bookkeeping.
 */
using Encounters;
using Enums;
using Events;
using GameRules.StateConditions;
using Helpers;
using Managers;
using UnityEngine;
using ActionVisualControllers = Visual.ActionVisualControllers;

namespace Game.States
{
    public class GameState : MonoBehaviour
    {
        [SerializeField] protected GamePhaseEnum _gamePhase;
        [SerializeField] protected GameState _nextState;
        [SerializeField] protected StateCondition[] _stateConditionArray;
        [SerializeField] protected bool _exitImmediately;
        [SerializeField] protected bool _final;

        protected bool _active = false;
        protected GameState _requestedNextState = null;

        public GamePhaseEnum GamePhaseEnum => _gamePhase;
        public bool Final => _final;

        public virtual void OnEnterLogic() { }
        public virtual void OnExitLogic() { }
        public virtual void OnPlayedCard(GameObject playedCardObject) { }
        protected virtual GameState OnTickLogic() { return this; }

        protected void RequestNextState(GameState gameState) => _requestedNextState = gameState;
        protected void RequestNextState() => _requestedNextState = _nextState;

        //Only called by the GameManager
        public void OnEnter()
        {
            GlobalManager.DebugOverlayController.UpdateDebugInfo("GameState", this.ToString());
            // Cleared before OnEnterLogic runs. A request left from an earlier visit is dropped,
            // but one made inside OnEnterLogic survives to the first tick.
            _requestedNextState = null;
            _active = true;
            GlobalManager.GameContext.SetGamePhase(_gamePhase);

            // A null array is replaced by an empty one so AllConditionsAreMet can read Length.
            // Each condition is told the state was entered before the subclass hook runs.
            if (_stateConditionArray == null)
                _stateConditionArray = new StateCondition[0];
            else
            {
                foreach (StateCondition sc in _stateConditionArray)
                    sc.OnStateEnter();
            }

            OnEnterLogic();
        }

        //Only called by the GameManager
        public void OnExit()
        {
            _active = false;
            GlobalManager.GameContext.SetGamePhase(GamePhaseEnum.SYSTEM);
            GlobalManager.DebugOverlayController.UpdateDebugInfo("GameState", "");
            OnExitLogic();
        }

        //Only called by the GameManager
        public GameState OnTick()
        {
            // Before OnEnter or after OnExit, the state just returns itself and takes no
            // transition.
            if (!_active) return this;
            if (_requestedNextState != null) return _requestedNextState;
            if (AllConditionsAreMet()) return _nextState;

            return OnTickLogic();
        }

        private bool AllConditionsAreMet()
        {
            if (_exitImmediately) return true;
            // With no conditions and no _exitImmediately, the state can only leave through
            // RequestNextState or OnTickLogic.
            if (_stateConditionArray.Length == 0) return false;

            foreach (StateCondition sc in _stateConditionArray)
            {
                if (!sc.IsMet()) return false;
            }

            return true;
        }
    }
}
