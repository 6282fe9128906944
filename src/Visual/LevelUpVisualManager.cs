using System.Collections;
using DamageNumbersPro;
using Encounters;
using Events;
using Helpers;
using Managers;
using Sound;
using UnityEngine;

namespace Visual
{
    //SRP + La classe s'abonne a l'evenement de level up du joueur pour le visuel d'element au level up (text et son).
    public class LevelUpVisualManager : MonoBehaviour
    {
        [SerializeField] private RectTransform _levelUpSpawnPosition;
        [SerializeField] public DamageNumber _damageNumberPrefab_UI;
        [SerializeField] private SoundCue _levelUpCue;

        [Header("Localization")]
        [SerializeField] private string _messageLabel;

        private bool _pending;
        private int _lastLevel;

        /// <summary>
        /// Subscribed in Start and removed in OnDestroy, so the static event does not keep a
        /// reference to a destroyed instance.
        /// </summary>
        private void Start()
        {
            GameEventDispatcher.OnPlayerLevelUp += OnPlayerLevelUp;
        }

        private void OnDestroy()
        {
            GameEventDispatcher.OnPlayerLevelUp -= OnPlayerLevelUp;
        }

        private void OnEnable()
        {
            // Disabling stops running coroutines, so a popup still pending starts again here.
            if (_pending) StartCoroutine(SpawnLevelUpNextFrame());
        }

        private void OnPlayerLevelUp(PlayerLevelUpEvent eventData)
        {
            Debug.Log($"LevelUpVisualManager: Received PlayerLevelUpEvent for new level {eventData.NewLevel}.");

            // Always remember the latest level — resolved when the coroutine
            // actually runs, so several level-ups coalesce into one popup.
            _lastLevel = eventData.NewLevel;
            // Level 1 or lower shows no popup. While a popup is pending, later level-ups only
            // update _lastLevel, so the single popup shows the highest level reached.
            if (_pending || eventData.NewLevel <= 1) return;
            _pending = true;

            // NOT spawned here: listeners are expected to act after the event
            // dispatch has resolved — hence one frame. An inactive object starts it once enabled.
            if (isActiveAndEnabled) StartCoroutine(SpawnLevelUpNextFrame());
        }

        // Debug entry point: drives the same flow as a real level-up.
        public void TestLevelUp()
        {
            OnPlayerLevelUp(new PlayerLevelUpEvent(1, 2));
        }

        private IEnumerator SpawnLevelUpNextFrame()
        {
            // Waits one frame, so _lastLevel holds the value from the last event of that frame.
            yield return null;

            string localizedMessage = GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(_messageLabel, "current_amount", _lastLevel);
            DamageNumberHelper.SpawnDamageNumberUI(_damageNumberPrefab_UI,
                  _levelUpSpawnPosition, localizedMessage);

            SoundPlayer.Play(_levelUpCue, this);
            // Cleared only after the spawn, so events that arrive while waiting never start a
            // second coroutine.
            _pending = false;
        }
    }
}
