/*
 * Context-menu checks for the shared confirmation dialog, each run by hand in play mode once Ready
 * confirms GlobalManager is up with a dialog wired. Every check logs what to expect and then opens
 * the dialog. Most checks reopen the dialog from inside a handler, which works because the dialog
 * clears its open state before invoking the answer. A chain ends with a Done closure logging that
 * the sequence finished. Every handler only logs or opens another question.
 */
using System;
using Managers;
using Player;
using UnityEngine;

namespace UI.Dialogs
{
    /// <summary>
    /// Manual checks for the confirmation dialog, driven from its context menu.
    ///
    /// Each check logs what is expected before opening the dialog, and a "sequence finished" line
    /// once its last opening is answered. The openings use the 'ui_erase_saved_game' label; the
    /// handlers here only log or reopen the dialog, so nothing is actually erased.
    /// </summary>
    public class ConfirmationDialogTester : MonoBehaviour
    {
        /// <summary>
        /// Prompt text for every opening; it is only ever shown, never acted on.
        /// </summary>
        private const string ACCOUNT_ERASE_LABEL = "ui_erase_saved_game";

        // Deliberately absent from the localization asset, so 7.5 exercises the fallback path rather
        // than a real translated string.
        private const string MISSING_KEY = "ui_this_key_does_not_exist";

        // Real keys, overridden per call, for the caption-override check. Neither carries the erase
        // prompt's wording, so a caller that failed to apply its override is immediately visible.
        private const string OVERRIDE_CONFIRM = "ui_menu_explore";
        private const string OVERRIDE_CANCEL = "ui_continue";

        [ContextMenu("7.1 Position - open moved, answer, reopen default")]
        private void CheckPosition()
        {
            if (!Ready()) return;

            Debug.Log("DIALOG TEST 7.1 : opening at (300, 200). Answer it - the second opening passes no"
                + " position and must return to the authored default.");
            // Both answers lead to the same second opening with no position, so whichever button
            // is pressed the panel must move back from (300, 200) to the position captured in
            // Awake.
            Dialog.Open(ACCOUNT_ERASE_LABEL,
                new Action(() => { Dialog.Open(ACCOUNT_ERASE_LABEL, Done("7.1")); }),
                new Action(() => { Dialog.Open(ACCOUNT_ERASE_LABEL, Done("7.1")); }),
                new Vector2(300f, 200f));
        }

        [ContextMenu("7.2 Captions - overridden, answer, reopen default")]
        private void CheckCaptions()
        {
            if (!Ready()) return;

            Debug.Log($"DIALOG TEST 7.2 : captions overridden to '{OVERRIDE_CONFIRM}' / '{OVERRIDE_CANCEL}'."
                + " Answer it - the second opening overrides only the confirm caption, so cancel must"
                + " fall back to Cancel. Answer again for a third with no overrides at all.");
            // Both answers route to OverrideConfirmOnly, giving a chain of three openings: both
            // captions overridden, confirm only, then none.
            Dialog.Open(ACCOUNT_ERASE_LABEL,
                onConfirm: OverrideConfirmOnly,
                onCancel: OverrideConfirmOnly,
                confirmLabel: OVERRIDE_CONFIRM,
                cancelLabel: OVERRIDE_CANCEL);
        }

        /// <summary>
        /// Runs from inside the first opening's handler, when the dialog is already closed, so this
        /// opening is accepted rather than refused.
        /// </summary>
        private void OverrideConfirmOnly()
        {
            Dialog.Open(ACCOUNT_ERASE_LABEL,
                new Action(() => { Dialog.Open(ACCOUNT_ERASE_LABEL, Done("7.2")); }),
                new Action(() => { Dialog.Open(ACCOUNT_ERASE_LABEL, Done("7.2")); }),
                confirmLabel: OVERRIDE_CONFIRM);
        }

        [ContextMenu("7.3 Re-entry - open twice without answering")]
        private void CheckReEntry()
        {
            if (!Ready()) return;

            Debug.Log("DIALOG TEST 7.3 : opening 'ui_erase_saved_game', then immediately requesting"
                + " 'ui_menu_save_game'. Expect one warning naming both, and the FIRST label on screen.");
            Dialog.Open(ACCOUNT_ERASE_LABEL, Done("7.3 first request answered"));
            // The first opening is still pending, so this call is refused with a warning; an error
            // logged here means its handler ran anyway.
            Dialog.Open("ui_menu_save_game", new Action(
                () => Debug.LogError("DIALOG TEST 7.3 FAILED : the refused request's handler ran")));
        }

        [ContextMenu("7.4 Handler lifetime - A then B")]
        private void CheckHandlerLifetime()
        {
            if (!Ready()) return;

            Debug.Log("DIALOG TEST 7.4 : answer twice. Expect exactly 'handler A' then 'handler B' - if"
                + " 'A' appears a second time, a stale handler survived its opening.");
            Dialog.Open(ACCOUNT_ERASE_LABEL,
                new Action(HandlerA),
                new Action(HandlerA));
        }

        /// <summary>
        /// Reopens from within the first answer with fresh handlers; since the dialog clears both
        /// handlers on close, the second answer must reach HandlerB only.
        /// </summary>
        private void HandlerA()
        {
            Debug.Log("DIALOG TEST 7.4 : handler A");
            Dialog.Open(ACCOUNT_ERASE_LABEL, new Action(HandlerB), new Action(HandlerB));
        }

        private void HandlerB()
        {
            Debug.Log("DIALOG TEST 7.4 : handler B");
        }

        [ContextMenu("7.5 Unknown label - shows the raw key")]
        private void CheckUnknownLabel()
        {
            if (!Ready()) return;

            Debug.Log($"DIALOG TEST 7.5 : opening with '{MISSING_KEY}'. Expect the dialog to show that raw"
                + " key rather than opening blank, plus one LocalizationManager missing-key error.");
            Dialog.Open(MISSING_KEY, Done("7.5"));
        }

        private static ConfirmationDialogController Dialog => GlobalManager.ConfirmationDialogController;

        /// <summary>
        /// Each call builds a new closure capturing the check name, e.g. Done("7.1") logs 'DIALOG
        /// TEST 7.1 : sequence finished'.
        /// </summary>
        private static Action Done(string check)
        {
            return () => Debug.Log($"DIALOG TEST {check} : sequence finished");
        }

        private static bool Ready()
        {
            if (!Application.isPlaying)
            {
                Debug.LogWarning("DIALOG TEST : enter play mode first - the dialog is driven through"
                    + " GlobalManager.");
                return false;
            }
            // GlobalManager.Instance is tested first, so Dialog is only read once a GlobalManager
            // exists.
            if (GlobalManager.Instance == null || Dialog == null)
            {
                Debug.LogError("DIALOG TEST : GlobalManager has no ConfirmationDialogController wired.");
                return false;
            }
            return true;
        }
    }
}
