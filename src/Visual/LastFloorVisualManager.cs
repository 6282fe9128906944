/*
 * Keeps one subscription to the last-floor event while enabled and turns the events into at most
 * one popup at a time. A pending flag is held from the event until the deferred spawn runs.
 */
using System.Collections;
using DamageNumbersPro;
using Events;
using Helpers;
using Managers;
using UnityEngine;

namespace Visual
{
    /// <summary>
    /// Spawns a localized, transient UI popup when the player reaches the last floor
    /// of the current run. Subscribes to GameEventDispatcher.OnLastFloorReached and
    /// plays a damage-number-style animation at a UI spawn position, one frame later.
    /// </summary>
    public class LastFloorVisualManager : MonoBehaviour
    {
        #region Serialized Fields

        [SerializeField] private string _messageLabel = "ui_last_floor";

        [SerializeField] private RectTransform _spawnPosition;
        [SerializeField] private DamageNumber _damageNumberPrefab_UI;

        #endregion

        #region Lifecycle

        /// <summary>
        /// Guards against adding the handler twice, which would spawn two popups for each event.
        /// </summary>
        private bool _registered;
        private bool _pending;

        private void OnEnable()
        {
            if (_registered)
            {
                return;
            }

            GameEventDispatcher.OnLastFloorReached += OnLastFloorReached;
            _registered = true;
        }

        private void OnDisable()
        {
            if (!_registered)
            {
                return;
            }

            GameEventDispatcher.OnLastFloorReached -= OnLastFloorReached;
            _registered = false;
            // Reset here because deactivating the GameObject stops the coroutine before it can
            // clear the flag, and the flag would otherwise block every later popup.
            _pending = false;
        }

        #endregion

        #region Event Handling

        private void OnLastFloorReached(LastFloorReachedEvent eventData)
        {
            // Events that arrive before the queued spawn runs are dropped, so several events in
            // one frame still produce a single popup.
            if (_pending)
            {
                return;
            }

            _pending = true;
            StartCoroutine(SpawnMessageNextFrame());
        }

        private IEnumerator SpawnMessageNextFrame()
        {
            yield return null;

            // Looks up the text at spawn time, so it uses whatever language is active then.
            string localizedMessage = GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(_messageLabel, 0);

            DamageNumberHelper.SpawnDamageNumberUI(
                _damageNumberPrefab_UI,
                _spawnPosition,
                localizedMessage,
                default(Vector2));

            _pending = false;
        }

        #endregion
    }
}
