/*
 * Quits the application. It quits at once on Start when _exitOnStart is set; otherwise
 * ExitToDesktop asks through the shared confirmation dialog, with QuitNow as the confirm action.
 */
using Managers;
using UI.Dialogs;
using UnityEngine;

namespace UI
{
    public class CommandGameExitToDesktop : MonoBehaviour
    {
        public const string QuestionKey = "ui_exit_game_question";
        public const string ConfirmKey = "ui_exit_game_confirm";

        [SerializeField] private bool _exitOnStart;

        private void Start()
        {
            if (_exitOnStart)
            {
                QuitNow();
            }
        }

        public void ExitToDesktop()
        {
            // Without a GlobalManager or its dialog, the game quits without asking.
            ConfirmationDialogController confirmation = GlobalManager.Instance != null
                ? GlobalManager.ConfirmationDialogController
                : null;

            if (confirmation == null)
            {
                QuitNow();
                return;
            }

            // A click while the dialog is already open is ignored instead of reopening it.
            if (confirmation.IsOpen)
            {
                return;
            }

            confirmation.Open(QuestionKey, QuitNow, confirmLabel: ConfirmKey);
        }

        public void QuitNow()
        {
            Application.Quit();
        }
    }
}
