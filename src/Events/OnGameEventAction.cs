/*
 * Runs a configured list of GameEventAction components whenever a chosen GameEventType is notified
 * through GameEventDispatcher. It subscribes while enabled and unsubscribes when disabled. Each
 * notification passes an initialization gate, a once-only gate and a cooldown gate, then runs the
 * actions either immediately or after a delay in a coroutine.
 */
using System.Collections;
using Managers;
using UnityEngine;

namespace Events
{
    public class OnGameEventAction : MonoBehaviour
    {
        [SerializeField] private GameEventType _gameEvent;
        [SerializeField] private GameEventAction[] _actions;
        [SerializeField] private float _activationDelay;
        [SerializeField] private bool _activateOnce;
        [SerializeField] private float _cooldown = 0.1f;
        [SerializeField] private bool _onlyWhenGameIsInitialized = true;
        [SerializeField] private bool _disableIfSpawnedDuringInitialization = true;

        private float _lastActivateTime;

        private void OnEnable()
        {
            // Objects enabled before the game is initialized disable themselves without
            // subscribing, so they stay inert until they are enabled again.
            if (_disableIfSpawnedDuringInitialization && !GlobalManager.GameContext.GameIsInitialized)
            {
                enabled = false;
                return;
            }
            GameEventDispatcher.Subscribe(_gameEvent, Activate);
        }

        private void OnDisable()
        {
            GameEventDispatcher.Unsubscribe(_gameEvent, Activate);
        }

        private void Activate()
        {
            if (_onlyWhenGameIsInitialized && !GlobalManager.GameContext.GameIsInitialized)
            {
                return;
            }
            if (_activateOnce && _lastActivateTime > 0)
            {
                return;
            }
            // Ignores repeats too close to the last accepted one. With the default cooldown of
            // 0.1, an event at 5.05 seconds after one accepted at 5.0 is dropped.
            if (Time.time - _lastActivateTime < _cooldown)
            {
                return;
            }
            // The time is stamped before any delay, so the cooldown and once-only checks count
            // from when the event arrived, not from when the actions run.
            _lastActivateTime = Time.time;
            if (_activationDelay > 0)
            {
                StartCoroutine(ActivateDelayed());
            }
            else
            {
                ActivateActions();
            }
        }

        private IEnumerator ActivateDelayed()
        {
            yield return new WaitForSeconds(_activationDelay);
            ActivateActions();
        }

        private void ActivateActions()
        {
            foreach (var action in _actions)
            {
                action.Activate();
            }
        }
    }
}
