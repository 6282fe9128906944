/*
 * Pulses a UI element's scale whenever the watched text changes, queuing at most one follow-up
 * pulse while one is running. LateUpdate compares the text with the last seen string and calls
 * NotifyValueChanged, which other code may also call directly. The coroutine scales up from the
 * original scale toward _pulseScale and back down along the curve, then restarts once if a change
 * arrived meanwhile.
 */
using TMPro;
using UnityEngine;

public class PulseEffect : MonoBehaviour
{
    [Header("Pulse Settings")]
    [SerializeField]
    private float _pulseScale = 1.1f;
    [SerializeField]
    private float _pulseInDuration = 0.05f;
    [SerializeField]
    private float _pulseOutDuration = 0.2f;
    [SerializeField]
    private AnimationCurve _pulseCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

    [SerializeField]
    private TMP_Text _valueText;
    private RectTransform _rectTransform;
    private Vector3 _originalScale;
    private string _lastValue = string.Empty;
    private bool _isPulsing;
    private bool _queuedPulse;

    private void Awake()
    {
        _rectTransform = GetComponent<RectTransform>();
        // Scale is captured once, so every pulse multiplies this value; with a scale of (2,2,1)
        // and _pulseScale 1.1 the peak is (2.2,2.2,1.1).
        _originalScale = _rectTransform.localScale;
    }

    void LateUpdate()
    {
        if (_valueText != null && _valueText.text != _lastValue)
        {
            _lastValue = _valueText.text;
            NotifyValueChanged();
        }
    }

    private void OnDisable()
    {
        // Disabling stops any running pulse, so return to rest and allow later pulses.
        _rectTransform.localScale = _originalScale;
        _isPulsing = false;
        _queuedPulse = false;
    }

    public void NotifyValueChanged()
    {
        if (_isPulsing)
        {
            // Any number of changes during a pulse collapse into one extra pulse.
            _queuedPulse = true;
            return;
        }

        StartCoroutine(PulseRoutine());
    }

    private System.Collections.IEnumerator PulseRoutine()
    {
        _isPulsing = true;
        // Cleared at the start so changes that led to this run are not replayed afterwards.
        _queuedPulse = false;

        // Pulse in
        float time = 0;
        while (time < _pulseInDuration)
        {
            time += Time.deltaTime;
            float t = _pulseCurve.Evaluate(time / _pulseInDuration);
            float scale = Mathf.Lerp(1, _pulseScale, t);
            _rectTransform.localScale = _originalScale * scale;
            yield return null;
        }

        // Pulse out
        time = 0;
        while (time < _pulseOutDuration)
        {
            time += Time.deltaTime;
            float t = _pulseCurve.Evaluate(time / _pulseOutDuration);
            float scale = Mathf.Lerp(_pulseScale, 1, t);
            _rectTransform.localScale = _originalScale * scale;
            yield return null;
        }

        // The last frame of the loop may stop short of exactly 1, so the scale is snapped back to
        // rest here.
        _rectTransform.localScale = _originalScale;
        _isPulsing = false;

        if (_queuedPulse)
        {
            // Runs the queued pulse right after this one ends, once per burst of changes.
            StartCoroutine(PulseRoutine());
        }
    }
}
