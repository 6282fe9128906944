/*
 * Backs the Save and Exit button. A click pauses and exits the run, and each enable checks again
 * whether the run can be saved, then sets the button's interactable flag, dims its label and shows
 * an optional explanation. The button, its label and the label's enabled colour are looked up
 * once, on the first refresh, and cached. Every tint therefore starts from that stored colour.
 */
using Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    public class CommandPauseRun : MonoBehaviour
    {
        [Tooltip("The Save and Exit button. Left empty, the Button on this same object is used.")]
        [SerializeField] private Button _saveButton;

        [Tooltip("Dim the label along with the button. Menu_Button tints only its background image, so the text alone stays bright and a disabled button still reads as enabled.")]
        [SerializeField] private bool _dimLabelWhenDisabled = true;

        /// <summary>
        /// Multiplies the label's enabled alpha: an opaque label (alpha 1) drops to 0.45 at the
        /// default.
        /// </summary>
        [SerializeField, Range(0f, 1f)] private float _disabledLabelAlpha = 0.45f;

        [Tooltip("Optional. Shown while the run cannot be saved, so the player is told why rather than left guessing.")]
        [SerializeField] private GameObject _cannotSaveMessageObject;

        private Button _resolvedButton;
        private TMP_Text _label;
        private Color _labelColorWhenEnabled;
        /// <summary>
        /// Set on the first Resolve even when no button is found, so the lookup and its warning
        /// happen once.
        /// </summary>
        private bool _resolved;

        public void PauseRun()
        {
            GlobalManager.GameManager.PauseAndExitRun();
        }


        private void OnEnable()
        {
            RefreshAvailability();
        }


        /// <summary>
        /// Greys the Save and Exit button while the run cannot be saved. Reads
        /// <see cref="GameManager.CanPauseRun"/> again on every open.
        /// </summary>
        public void RefreshAvailability()
        {
            // A missing GlobalManager, GameManager or GameContext counts as not saveable.
            bool canSave = CanSaveNow();
            Resolve();

            if (_resolvedButton != null)
            {
                _resolvedButton.interactable = canSave;
            }

            ApplyLabelTint(canSave);

            if (_cannotSaveMessageObject != null)
            {
                _cannotSaveMessageObject.SetActive(!canSave);
            }
        }


        private static bool CanSaveNow()
        {
            return GlobalManager.Instance != null
                   && GlobalManager.GameManager != null && GlobalManager.GameContext != null
                   && GlobalManager.GameManager.CanPauseRun();
        }


        private void Resolve()
        {
            if (_resolved) return;
            _resolved = true;

            _resolvedButton = _saveButton != null ? _saveButton : GetComponent<Button>();
            if (_resolvedButton == null)
            {
                Debug.LogWarning($"COMMAND PAUSE RUN : No Save button found - put this component on the button, or wire one into _saveButton. Without it the button cannot be greyed out while the run is unsaveable, and clicking it will look like nothing happened.");
                return;
            }

            // Searches inactive children too, so a label that is hidden at the first refresh is
            // still found.
            _label = _resolvedButton.GetComponentInChildren<TMP_Text>(true);
            if (_label != null)
            {
                // Captured once, before any tint is applied, as the colour to restore when the run
                // becomes saveable again.
                _labelColorWhenEnabled = _label.color;
            }
        }


        private void ApplyLabelTint(bool canSave)
        {
            if (!_dimLabelWhenDisabled || _label == null) return;

            // Starts from the stored colour every time, so repeated disabled refreshes do not keep
            // lowering the alpha.
            Color color = _labelColorWhenEnabled;
            if (!canSave)
            {
                color.a *= _disabledLabelAlpha;
            }
            _label.color = color;
        }
    }
}
