using System;

namespace UI.Dialogs
{
    // One open of the shared text-input dialog: the wording, the answers it may accept, and
    // the two outcomes.
    public class TextInputDialogRequest
    {
        // Localization key shown as the dialog's question.
        public string TitleKey;

        // Pre-filled when Open is called. Null means a blank field, NOT "keep whatever the
        // field held": the field is one instance shared by every caller.
        public string InitialValue;

        // Localization keys. confirm/cancel default to ui_confirm / ui_cancel.
        public string ConfirmLabelKey;
        /// <summary>
        /// Null falls back to the defaults; a non-null key is used as given.
        /// </summary>
        public string CancelLabelKey;

        // Greyed-out hint shown only while the field is empty.
        public string PlaceholderKey;

        // Caps what the field accepts. 0 or less keeps the field's own limit.
        public int MaxLength;

        // The typed answer (trimmed), invoked only when confirmed with a non-empty value.
        public Action<string> OnConfirm;

        // Validation: offered the candidate answer (trimmed) before it may be confirmed,
        // so a rejected value keeps confirm disabled and the dialog open.
        public Func<string, bool> Accepts;

        // Invoked when the dialog closes without confirming.
        public Action OnCancel;
    }
}
