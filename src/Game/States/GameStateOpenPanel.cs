/*
 * Base for states that show a panel: it activates _statePanel on entry and deactivates it on exit.
 * The panel must be assigned, since both hooks use it without a null check.
 */
using Enums;
using Events;
using Helpers;
using Managers;
using UnityEngine;

namespace Game.States
{
    public class GameStateOpenPanel : GameState
    {
        [SerializeField] private GameObject _statePanel;

        public override void OnEnterLogic()
        {
            _statePanel.SetActive(true);
        }

        public override void OnExitLogic()
        {
            _statePanel.SetActive(false);
        }
    }
}
