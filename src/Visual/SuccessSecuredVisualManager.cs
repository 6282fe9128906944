using System.Collections;
using DamageNumbersPro;
using Events;
using Helpers;
using Managers;
using UnityEngine;

namespace Visual
{
    //SRP : builds the "success secured" visual (text) at the moment the player secures a run success.
    //      Subscribes to GameEventDispatcher.OnRunSuccessSecured.
    public class SuccessSecuredVisualManager : MonoBehaviour
    {
        [SerializeField] private RectTransform _spawnPosition;
        [SerializeField] private DamageNumber _damageNumberPrefab_UI;
        [SerializeField] private string _messageLabel = "ui_success_secured";

        // OnEnable/OnDisable rather than Start/OnDestroy: the visual only
        // listens while it is active.
        private bool _registered;
        private bool _pending;

        private void OnEnable()
        {
            // The flag keeps the handler from being added twice.
            if (_registered) return;
            GameEventDispatcher.OnRunSuccessSecured += OnRunSuccessSecured;
            _registered = true;
        }

        private void OnDisable()
        {
            if (!_registered) return;
            GameEventDispatcher.OnRunSuccessSecured -= OnRunSuccessSecured;
            _registered = false;
            // Disabling stops the object's coroutines, so the flag is cleared here; otherwise it
            // would stay true and block every later message.
            _pending = false;
        }

        private void OnRunSuccessSecured(RunSuccessSecuredEvent eventData)
        {
            // Several events in the same frame give one message.
            if (_pending) return;
            _pending = true;
            // One frame later (like LevelUpVisualManager): listeners are expected
            // to act after the event dispatch has resolved.
            StartCoroutine(SpawnMessageNextFrame());
        }

        private IEnumerator SpawnMessageNextFrame()
        {
            yield return null;

            string localizedMessage = GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(_messageLabel);
            DamageNumberHelper.SpawnDamageNumberUI(_damageNumberPrefab_UI, _spawnPosition, localizedMessage);
            _pending = false;
        }
    }
}
