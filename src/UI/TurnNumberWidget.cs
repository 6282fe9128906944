/*
 * Shows the turn number counted from one, so a stored turn 0 displays as "1".
 */
using Events;
using Managers;
using TMPro;
using UnityEngine;

namespace UI
{
    public class TurnNumberWidget : MonoBehaviour
    {
        [SerializeField] private TMP_Text _turnNumberText;

        /// <summary>
        /// Subscribed from Awake to OnDestroy, so turn starts are handled even while inactive;
        /// OnEnable also reads the current turn from the game context.
        /// </summary>
        void Awake()
        {
            GameEventDispatcher.OnTurnStart += OnTurnStartEvent;
        }

        void OnDestroy()
        {
            GameEventDispatcher.OnTurnStart -= OnTurnStartEvent;
        }

        void OnEnable()
        {
            UpdateTurnNumber(GlobalManager.GameContext.GameTurnNumber);
        }

        private void OnTurnStartEvent(TurnStartEvent eventData)
        {
            UpdateTurnNumber(eventData.TurnNumber);
        }

        private void UpdateTurnNumber(int newTurnNumber)
        {
            _turnNumberText.text = (newTurnNumber + 1).ToString();
        }
    }
}
