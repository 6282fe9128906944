using Settings;
using Sound;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace UI.SettingsPage
{
    /// <summary>
    /// A row for an option that is a number between a declared bottom and top, shown as a slider
    /// and as the percentage of that range the number amounts to.
    ///
    /// An option with TicksWhenMoved plays the move cue after its value is applied: once when a
    /// press on the slider is released, moved or not, and at once for a change made while no
    /// pointer is held, such as a keyboard or gamepad step.
    /// </summary>
    public class SettingSliderRow : SettingRow
    {
        [SerializeField] private Slider _slider;
        [SerializeField] private TMPro.TMP_Text _valueText;

        [Tooltip("Played by a slider whose option ticks when moved (SettingsCatalog), after the value is applied, so it is heard at the slider's level: once on releasing a press on the slider, moved or not, and at once for a keyboard or gamepad step.")]
        [SerializeField] private SoundCue _moveCue;

        private bool _tickPending;

        // Set while Refresh changes the slider's range, whose clamping would otherwise store its value.
        private bool _applyingRange;

        private void Awake()
        {
            if (_slider != null)
            {
                _slider.onValueChanged.AddListener(OnSliderMoved);

                // The press on the slider arms the cue for its release.
                SettingSliderPressRelay relay = _slider.GetComponent<SettingSliderPressRelay>();
                if (relay == null)
                    relay = _slider.gameObject.AddComponent<SettingSliderPressRelay>();
                relay.Pressed += OnSliderPressed;
            }
        }

        private void OnSliderPressed()
        {
            // A press on a slider that cannot be used arms no tick.
            if (!IsBound || !Definition.TicksWhenMoved || !_slider.IsInteractable())
                return;

            // A press ticks on its release, even when the slider did not move.
            _tickPending = true;
        }

        private void OnSliderMoved(float value)
        {
            if (!IsBound || _applyingRange)
                return;

            // The value is stored on every move, not only on release; only the cue is deferred.
            SettingsService.SetFloat(_key, value);
            ShowValue(value);

            if (!Definition.TicksWhenMoved)
                return;

            // While a pointer is held the cue waits for the release; otherwise it plays at once.
            if (PointerIsHeld())
                _tickPending = true;
            else
                SoundPlayer.Play(_moveCue, this);
        }

        private void Update()
        {
            // While the pointer stays down the tick keeps waiting, and it plays once on the first
            // frame after the release.
            if (!_tickPending || PointerIsHeld())
                return;

            _tickPending = false;
            SoundPlayer.Play(_moveCue, this);
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            // A tick still pending when the row is disabled is dropped, not played on return.
            _tickPending = false;
        }

        // Whether the current pointer's press is down.
        private static bool PointerIsHeld()
        {
            return Pointer.current != null && Pointer.current.press.isPressed;
        }

        protected override void Refresh(string value)
        {
            float number = SettingDefinition.ParseFloat(value);

            if (_slider != null)
            {
                _applyingRange = true;
                _slider.minValue = Definition.Min;
                _slider.maxValue = Definition.Max;
                _applyingRange = false;
                // The range is set before the value, so that a value outside the old range is not
                // clamped to it. The value is set without notify, so redrawing does not store it
                // again or play the cue.
                _slider.SetValueWithoutNotify(number);
            }

            ShowValue(number);
        }

        // The value as the percentage of its range, rounded to a whole number. A range of no extent shows 0% instead of dividing by it.
        private void ShowValue(float value)
        {
            if (_valueText == null)
                return;

            float span = Definition.Max - Definition.Min;
            // With Min 0 and Max 2, a value of 1.5 shows 75%.
            float percent = span > 0f ? (value - Definition.Min) / span * 100f : 0f;
            _valueText.text = $"{Mathf.RoundToInt(percent)}%";
        }
    }
}
