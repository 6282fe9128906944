/*
 * Defeat end state. It asks the game manager to resolve the outcome as defeat, then reads back the
 * final outcome, which can come out as a victory. On a victory with _successPanel assigned, that
 * panel is shown instead of the base state panel; otherwise the base panel behaviour runs.
 */
using Enums;
using Managers;
using UnityEngine;

namespace Game.States
{
    public class GameStateDefeat : GameStateOpenPanel
    {
        [Tooltip("Shown instead of the state panel when the run ends here with its success conditions secured, which makes it a victory. Left empty, the state panel is shown.")]
        [SerializeField] private GameObject _successPanel;

        /// <summary>
        /// Remembers which panel was opened so that OnExitLogic closes the same one.
        /// </summary>
        private GameObject _shownPanel;

        public override void OnEnterLogic()
        {
            GlobalManager.GameManager.ResolveEndOutcome(GameEndOutcome.DEFEAT);
            bool victory = GlobalManager.GameContext.EndOutcome == GameEndOutcome.VICTORY;

            _shownPanel = victory && _successPanel != null ? _successPanel : null;

            if (_shownPanel != null)
                _shownPanel.SetActive(true);
            else
                base.OnEnterLogic();
        }

        public override void OnExitLogic()
        {
            if (_shownPanel != null)
                _shownPanel.SetActive(false);
            else
                base.OnExitLogic();

            _shownPanel = null;
        }
    }
}
