/*
 * Ends the current run with RETREAT requested as its outcome. On each enable it retitles its
 * button according to whether the run's success conditions are secured.
 */
using Managers;
using TMPro;
using UnityEngine;

namespace UI
{
    public class CommandLeaveGame : MonoBehaviour
    {
        [SerializeField] private string _leaveLabel = "ui_menu_leave_game";

        [Tooltip("Shown while the run's success conditions are secured: leaving then ends the run as a victory.")]
        [SerializeField] private string _leaveWithSuccessLabel = "ui_menu_leave_game_win";

        [Tooltip("The button's text. Left empty, the label is not managed here and the button keeps whatever it shows.")]
        [SerializeField] private TMP_Text _label;

        public void LeaveGame()
        {
            // The outcome is resolved before EndGame, so it is already set when the game ends.
            GlobalManager.GameManager.ResolveEndOutcome(Enums.GameEndOutcome.RETREAT);
            GlobalManager.GameManager.EndGame();
        }


        private void OnEnable()
        {
            RefreshLabel();
        }


        /// <summary>
        /// Retitles the button for the run's present state. Called on open too. While
        /// <see cref="GlobalManager.GameObjectiveSystem"/> is missing the label is left as it is.
        /// </summary>
        public void RefreshLabel()
        {
            if (_label == null || GlobalManager.Instance == null || GlobalManager.LocalizationManager == null
                || GlobalManager.GameObjectiveSystem == null) return;


            // Picks _leaveWithSuccessLabel when secured, else _leaveLabel. The key is localized on
            // each call, so the label follows the current language at every refresh.
            bool secured = GlobalManager.GameObjectiveSystem.SuccessSecured();
            _label.text = GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(secured ? _leaveWithSuccessLabel : _leaveLabel);
        }
    }
}
