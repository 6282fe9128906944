using Buffs.BuffBehaviours;
using Helpers;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Buffs
{
    /// <summary>
    /// Controls a buff's HUD widget: shows its illustration, lays out the duration
    /// bar, and reacts to the buff's message events by spawning floating numbers.
    /// </summary>
    public class BuffWidgetController : MonoBehaviour
    {
        [SerializeField]
        private BuffDurationBarController _buffDurationBarController;
        [SerializeField]
        private Visual.DamageNumbers.DamageNumberSpawner _damageNumberSpawner;

        [SerializeField] protected Image _illustrationImage;

        private BuffBehaviour _buffBehaviour = null;

        public BuffBehaviour BuffBehaviour => _buffBehaviour;

        /// <summary>Binds the buff behaviour + visual data to this widget and seeds the UI.</summary>
        public void Initialize(BuffBehaviour buffBehaviour, BuffVisualData buffUiData)
        {
            _buffBehaviour = buffBehaviour;
            _illustrationImage.sprite = buffUiData.BuffIllustrationSprite;
            // Unsubscribed in OnDestroy, so a purged widget no longer reacts to the buff's
            // messages.
            _buffBehaviour.MessageEvent += EmitMessage;

            if (buffUiData.DamageNumberPrefab != null)
            {
                // Only replaced when the buff provides one; otherwise the spawner keeps what it
                // had.
                _damageNumberSpawner.SetDamageNumberPrefab(buffUiData.DamageNumberPrefab);

            }

            UpdateWidget();
        }

        private void OnDestroy()
        {
            if (_buffBehaviour == null)
            {
                return;
            }

            _buffBehaviour.MessageEvent -= EmitMessage;
        }

        private void EmitMessage(BuffMessageEvent eventData)
        {
            Debug.Log($"BuffWidgetController: Emitting message: {eventData.Message} on {_damageNumberSpawner}");
            // The log runs first, so a message with no spawner is still logged but shows nothing.
            if (_damageNumberSpawner == null)
            {
                return;
            }

            DamageNumberHelper.SpawnDamageNumberUI(_damageNumberSpawner, eventData.Message, null);
        }

        /// <summary>Pushes the buff's current remaining turns into the duration bar.</summary>
        public void UpdateWidget()
        {
            if (_buffBehaviour == null)
            {
                return;
            }

            // Called every FixedUpdate by the panel, and each call destroys and re-creates all of
            // the bar's bubbles.
            _buffDurationBarController.SetTurnStatus(_buffBehaviour.Duration, _buffBehaviour.RemainingTurns);
        }
    }
}
