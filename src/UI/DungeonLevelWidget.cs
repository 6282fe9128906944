/*
 * Shows the current dungeon level, together with the run's last floor when one is set, refreshing
 * on each enable and at each turn start.
 */
using Events;
using Managers;
using TMPro;
using UnityEngine;

namespace UI
{
    public class DungeonLevelWidget : MonoBehaviour
    {
        [SerializeField] private TMP_Text _valueText;


        private void Awake()
        {
            // Unsubscribed on destroy; updates also come while disabled.
            GameEventDispatcher.OnTurnStart += OnTurnStartEvent;
        }

        private void OnDestroy()
        {
            GameEventDispatcher.OnTurnStart -= OnTurnStartEvent;
        }

        private void OnEnable()
        {
            UpdateDungeonLevelText();
        }


        private void OnTurnStartEvent(TurnStartEvent eventData)
        {
            UpdateDungeonLevelText();
        }

        private void UpdateDungeonLevelText()
        {
            int floor = GlobalManager.GameContext.DungeonLevel;
            Game.GameSetupData setup = GlobalManager.GameManager != null ? GlobalManager.GameManager.CurrentGameSetupData : null;
            // A missing game manager or setup data counts as no last floor.
            int lastFloor = setup != null ? setup.LastFloor : 0;

            _valueText.text = FormatFloor(floor, lastFloor);
        }

        // With a last floor set the level shows as "floor/lastFloor", otherwise as the bare level.
        public static string FormatFloor(int floor, int lastFloor)
        {
            // For example, floor 3 with last floor 10 gives "3/10", and with last floor 0 gives
            // "3".
            return lastFloor > 0 ? $"{floor}/{lastFloor}" : floor.ToString();
        }
    }
}
