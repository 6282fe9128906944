using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Tutorial.Conditions
{
    /// <summary>
    /// A button click. The common case for a dialog's "OK" or its skip buttons.
    ///
    /// The button's own OnClick still runs - this only adds a listener, so the real handler is untouched.
    /// </summary>
    [Serializable]
    public class TutorialConditionButton : TutorialCondition
    {
        [Tooltip("The button whose click satisfies this condition. Usually a button on the step's own " +
                 "presentation.")]
        [SerializeField] private Button _button;

        protected override void OnSubscribe()
        {
            if (_button == null)
            {
                Debug.LogError("TUTORIAL CONDITION : TutorialConditionButton has no button - it can never be " +
                               "satisfied.");
                // Without a button the subscription stays flagged but is never attached, so the
                // condition can never be satisfied.
                return;
            }

            // AddListener leaves the button's existing OnClick handlers in place.
            _button.onClick.AddListener(OnClicked);
        }

        protected override void OnUnsubscribe()
        {
            // RemoveListener only drops this listener, leaving the button's other handlers
            // attached.
            if (_button != null)
                _button.onClick.RemoveListener(OnClicked);
        }

        public override bool HasMissingReferences() => _button == null;

        private void OnClicked() => RegisterMatch();

        public override string Describe() =>
            _button != null ? $"TutorialConditionButton({_button.name}, x{_repetitionCount})" :
                              $"TutorialConditionButton(NO BUTTON, x{_repetitionCount})";
    }
}
