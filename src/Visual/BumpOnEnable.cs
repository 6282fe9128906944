using DG.Tweening;
using UnityEngine;

namespace Visual
{
    /// <summary>
    /// Scales its object up and back the moment it is enabled.
    /// 
    /// Enabling is the whole trigger - attach this to anything that should make the same
    /// announcement. The scale it captures on awake is restored whenever a bump stops, so
    /// the object's resting size is not something this script has to be told.
    /// </summary>
    public class BumpOnEnable : MonoBehaviour
    {
        #region Serialized Fields

        /// <summary>
        /// The bump scales from the size captured in Awake, not from the current scale. A natural
        /// scale of (2,2,2) with a peak of 1.25 peaks at (2.5,2.5,2.5).
        /// </summary>
        [Header("Shape")]
        [Tooltip("Multiplier on the natural scale at the peak of the bump. 1.25 grows the " +
            "object by a quarter.")]
        [SerializeField] private float _peakScale = 1.25f;

        [Tooltip("Seconds to grow from natural size to the peak.")]
        [SerializeField] private float _expandDuration = 0.15f;

        [Tooltip("Seconds to settle from the peak back to natural size.")]
        [SerializeField] private float _shrinkDuration = 0.25f;

        [Header("Curves")]
        [SerializeField] private Ease _expandEase = Ease.OutQuad;

        [Tooltip("OutBack overshoots slightly below natural size before settling, which " +
            "reads as a bounce.")]
        [SerializeField] private Ease _shrinkEase = Ease.OutBack;

        [Tooltip("Use the two curves below instead of the Ease presets above.")]
        [SerializeField] private bool _useCustomCurves;

        [Tooltip("Expand curve, 0 to 1 over the expand duration.")]
        [SerializeField] private AnimationCurve _expandCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        [Tooltip("Shrink curve, 0 to 1 over the shrink duration.")]
        [SerializeField] private AnimationCurve _shrinkCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);

        [Header("Timing")]
        [Tooltip("Seconds to wait after being enabled before the first bump. A tutorial " +
            "presentation fades in from transparent, so a small delay keeps the bump from " +
            "being spent while nobody can see it.")]

        [SerializeField] private float _delay = 0.2f;

        [Tooltip("How many bumps to play. 1 is a single bump; -1 repeats until the object " +
            "is disabled.")]
        [SerializeField] private int _repeatCount = 1;

        [Tooltip("Seconds of rest between bumps when repeating.")]
        [SerializeField] private float _repeatInterval = 0.6f;

        [Tooltip("Run on unscaled time, like the tutorial's own delay and fades - the bump " +
            "still plays while the game is paused.")]
        [SerializeField] private bool _ignoreTimeScale = true;

        #endregion

        #region Fields

        /// <summary>
        /// Captured once in Awake and restored every time a bump is stopped. A scale set later by
        /// another script is overwritten by the next Play or disable.
        /// </summary>
        private Vector3 _naturalScale;
        private bool _naturalScaleCaptured;
        private Sequence _bump;

        #endregion

        #region Unity Lifecycle

        private void Awake()
        {
            _naturalScale = transform.localScale;
            _naturalScaleCaptured = true;
        }

        private void OnEnable()
        {
            Play();
        }

        private void OnDisable()
        {
            StopAndReset();
        }

        private void OnDestroy()
        {
            _bump?.Kill();
        }

        #endregion

        #region Public API

        /// <summary>
        /// Restarts the bump. Enabling does this already; call it directly for an object
        /// that should bump while already enabled.
        /// </summary>
        public void Play()
        {
            // A Play call that arrives before Awake has no resting size yet. Returning here keeps
            // the tweens from targeting an uncaptured zero scale.
            if (!_naturalScaleCaptured)
            {
                return;
            }

            // Kill first and snap back to natural size. Otherwise a restart mid-bump would grow
            // from an already enlarged scale.
            StopAndReset();

            var sequence = DOTween.Sequence()
                .Append(ScaleTo(_naturalScale * _peakScale, _expandDuration, _expandEase, _expandCurve))
                .Append(ScaleTo(_naturalScale, _shrinkDuration, _shrinkEase, _shrinkCurve));

            // A single bump is one expand and one shrink. Repeats add a rest after each
            // bump before the next one starts.
            if (_repeatCount != 1 && _repeatInterval > 0f)
            {
                sequence.AppendInterval(_repeatInterval);
            }

            // A repeat count of 0 is treated as a single bump. -1 is passed through, and DOTween
            // reads it as infinite loops. SetLink ties the sequence's lifetime to this GameObject.
            _bump = sequence
                .SetLoops(_repeatCount == 0 ? 1 : _repeatCount, LoopType.Restart)
                .SetDelay(Mathf.Max(0f, _delay))
                .SetUpdate(_ignoreTimeScale)
                .SetLink(gameObject);
        }

        #endregion

        #region Private Methods

        private Tween ScaleTo(Vector3 target, float duration, Ease ease, AnimationCurve curve)
        {
            // Negative durations are clamped to zero, which makes that half of the bump an instant
            // jump.
            var tween = transform.DOScale(target, Mathf.Max(0f, duration));

            // A custom curve with no keys falls back to the Ease preset rather than producing a
            // flat curve.
            return _useCustomCurves && curve != null && curve.length > 0
                ? tween.SetEase(curve)
                : tween.SetEase(ease);
        }

        private void StopAndReset()
        {
            _bump?.Kill();
            _bump = null;

            if (_naturalScaleCaptured)
            {
                transform.localScale = _naturalScale;
            }
        }

        #endregion
    }
}
