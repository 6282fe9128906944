using DG.Tweening;
using GameEvents.EventStates;
using UnityEngine;

namespace GameEvents
{
    /// <summary>
    /// Orchestrates a single game event instance: stores the parent GameObject,
    /// registers the event with the GameEventManager, drives a chain of GameEventState
    /// until one of them returns no next state, and finally self-destroys via the LifeTime
    /// component (and optionally disables the parent GameObject).
    /// Pass each integration's parent GameObject when spawning the corresponding prefab.
    /// </summary>
    public class GameEventController : MonoBehaviour
    {
        /// <summary>
        /// Counted by GameEventManager while the event is registered, from Start until shutdown.
        /// </summary>
        [SerializeField] bool _inhibitsInteraction;
        [SerializeField] GameEventState _startingState;
        [SerializeField] bool _disableTriggeringObjectOnEnd;

        GameObject _parentGameObject;
        GameEventState _currentState;
        GameEventState _nextState;
        bool _isTransitioning;
        bool _shutdownRequested;

        public bool InhibitsInteraction => _inhibitsInteraction;

        void Start()
        {
            // Registration happens in Start, so an event destroyed before its first frame is never
            // counted.
            Managers.GlobalManager.GameEventManager.AddGameEvent(this);

            _currentState = _startingState;
            // Assumes a starting state has been assigned; a null one throws here.
            _currentState.OnEnter(_parentGameObject);
        }

        // An event destroyed while it plays (its tile despawned as the floor ends) unregisters, or its hold on interaction stays.
        void OnDestroy()
        {
            if (_currentState != null)
            { Managers.GlobalManager.GameEventManager.RemoveGameEvent(this); }
        }

        public void SetParentGameObject(GameObject parentGameObject)
        { _parentGameObject = parentGameObject; }

        /// <summary>
        /// Asks the event to wind down outside its own state machine's natural flow,
        /// same unwinding as when the state chain ends — the current state is
        /// exited, then the event unregisters, lives out its LifeTime and (optionally)
        /// disables its parent. A transition already in progress completes first.
        /// </summary>
        public void RequestShutdown()
        {
            _shutdownRequested = true;
        }

        void FixedUpdate()
        {
            if (_isTransitioning)
            {
                // The transition runs one fixed step after it is requested. That gives each state
                // change a one-step gap before the next state ticks.
                CompleteStateTransition();
                return;
            }

            if (_shutdownRequested)
            {
                // A null next state makes CompleteStateTransition exit the current state and then
                // shut down.
                _nextState = null;
                _isTransitioning = true;
                _shutdownRequested = false;
                return;
            }

            // After shutdown the current state is null, so later fixed steps do nothing until the
            // object is destroyed.
            if (_currentState == null)
            { return; }

            GameEventState nextState = _currentState.OnTick();

            // Set during OnTick when a shutdown is triggered from inside a state; the returned
            // state is then ignored.
            if (_isTransitioning)
            { return; }

            // Returning the same state for multiple frames is normal. It is not a
            // state transition and must not restart the current state.
            if (nextState == _currentState)
            { return; }

            _nextState = nextState;
            _isTransitioning = true;
        }

        void CompleteStateTransition()
        {
            if (_currentState != null)
            { _currentState.OnExit(); }

            _currentState = _nextState;
            _isTransitioning = false;

            if (_currentState != null)
            {
                _currentState.OnEnter(_parentGameObject);
            }
            else
            {
                // Reached only when the chain ends or a shutdown is requested.
                ShutDown();
            }
        }

        void ShutDown()
        {
            Managers.GlobalManager.GameEventManager.RemoveGameEvent(this);

            // The 0.5 second lifespan gives tweens started by the final states time to run before
            // the object is destroyed.
            if (TryGetComponent(out Utils.LifeTime lt))
            { lt.SetLifespan(0.5f); }
            else
            {
                Debug.LogWarning("GameEventController: No LifeTime component found, destroying immediately.");
                Destroy(gameObject);
            }

            // The parent is disabled after unregistering, even while this object is still living
            // out its lifespan.
            if (_disableTriggeringObjectOnEnd && _parentGameObject != null)
            { _parentGameObject.SetActive(false); }
        }
    }
}
