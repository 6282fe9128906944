/*
 * Base of the event state chain: the controller calls OnEnter once, OnTick each fixed step, and
 * OnExit before moving on. A state ends once its speed-scaled duration has elapsed and hands back
 * its configured next state, where null ends the chain. Subclasses hook in through the three
 * virtual Logic methods, and sibling OnEnter actions fire right after entry.
 */
using UnityEngine;

namespace GameEvents.EventStates
{
    public class GameEventState : MonoBehaviour
    {
        [SerializeField] protected GameEventState _nextState;
        [SerializeField] protected float _duration;

        /// <summary>
        /// Which wait of the animation speed preset this state is. NONE keeps the
        /// authored duration whatever the preset.
        /// </summary>
        [Tooltip("Which wait of the animation speed preset this state is. NONE keeps the authored duration whatever the preset.")]
        [SerializeField] protected Settings.AnimationSpeedCategory _speedCategory;

        protected float _startTime;
        protected float _scaledDuration;
        protected GameObject _parentGameObject;

        protected virtual void OnEnterLogic() { }
        protected virtual void OnExitLogic() { }
        protected virtual GameEventState OnTickLogic()
        {
            return this;
        }

        public void OnEnter(GameObject parentGameObject)
        {
            _parentGameObject = parentGameObject;
            _startTime = Time.time;
            // Scaled once per entry — the clock is fixed when the state is entered.
            _scaledDuration = Settings.AnimationSpeed.Scale(_speedCategory, _duration);
            gameObject.SetActive(true);
            OnEnterLogic();
            // Runs after OnEnterLogic, so actions see whatever the subclass set up on entry.
            PlayEnterActions();
        }

        protected void PlayEnterActions()
        {
            PlayActions(GameEventPhaseEnum.OnEnter);
        }

        protected void PlayActions(GameEventPhaseEnum phase)
        {
            // Actions are looked up on this state's own GameObject each time, and only those
            // matching the phase receive the parent.
            GameEventAction[] actions = GetComponents<GameEventAction>();
            foreach (GameEventAction action in actions)
            {
                if (action.Phase == phase)
                {
                    action.Execute(_parentGameObject);
                }
            }
        }

        public void OnExit()
        {
            OnExitLogic();
            gameObject.SetActive(false);
        }

        public GameEventState OnTick()
        {
            // The timeout is checked before OnTickLogic, so a zero duration leaves on the first
            // tick without running the subclass logic.
            if (Time.time - _startTime >= _scaledDuration)
            {
                return _nextState;
            }
            return OnTickLogic();
        }
    }
}
