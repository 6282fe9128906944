using Events;
using Managers;
using TMPro;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Shows the dungeon depth (its shift count), refreshed at each turn start.
    /// </summary>
    public class DungeonDeepWidget : MonoBehaviour
    {
        [SerializeField] private TMP_Text _valueText;


        private void Awake()
        {
            // Subscribed in Awake and removed only in OnDestroy, so turn starts also update the widget while
            // it is inactive.
            GameEventDispatcher.OnTurnStart += OnTurnStartEvent;
        }


        private void OnDestroy()
        {
            GameEventDispatcher.OnTurnStart -= OnTurnStartEvent;
        }


        private void OnEnable()
        {
            // Refreshes on each enable, since turns may have passed while it was hidden.
            UpdateDungeonDeepText();
        }


        private void OnTurnStartEvent(TurnStartEvent eventData)
        {
            UpdateDungeonDeepText();
        }


        private void UpdateDungeonDeepText()
        {
            // Expects GameContext to be present.
            _valueText.text = GlobalManager.GameContext.DungeonShiftCount.ToString();
        }
    }
}
