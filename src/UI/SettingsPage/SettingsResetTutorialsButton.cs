/*
 * Asks for confirmation through the global dialog and, only on Yes, has the tutorial manager reset
 * its tutorials; a missing dialog or manager stops the reset with a warning.
 */
using Managers;
using Settings;
using UI.Dialogs;
using UnityEngine;
using UnityEngine.UI;

namespace UI.SettingsPage
{
    /// <summary>
    /// The Settings page's RESET TUTORIALS button: after a confirmation it has TutorialManager
    /// reset the tutorials, so each can play again.
    /// </summary>
    [RequireComponent(typeof(Button))]
    public class SettingsResetTutorialsButton : MonoBehaviour
    {
        private const string QuestionLabel = "ui_settings_tutorial_reset_question";

        private void Awake()
        {
            GetComponent<Button>().onClick.AddListener(Ask);
        }

        private void Ask()
        {
            // The dialog is looked up only when a GlobalManager instance exists; otherwise it
            // counts as missing.
            ConfirmationDialogController dialog = GlobalManager.Instance != null
                ? GlobalManager.ConfirmationDialogController
                : null;
            if (dialog == null)
            {
                Debug.LogWarning("SETTINGS : No confirmation dialog - the tutorials are not reset.", this);
                return;
            }

            // ResetTutorials is passed as the Yes action, so declining leaves the tutorials as
            // they are.
            dialog.Open(QuestionLabel, ResetTutorials, null, null, null, null);
        }

        private void ResetTutorials()
        {
            // The manager is checked when Yes is chosen, not when the dialog opened.
            if (global::Tutorial.TutorialManager.Instance == null)
            {
                Debug.LogWarning("SETTINGS : No tutorial manager - the tutorials are not reset.", this);
                return;
            }

            global::Tutorial.TutorialManager.Instance.ResetTutorials();
        }
    }
}
