/*
 * Slides a target away from its Awake position by an offset while at least one caller holds it
 * active, and back once the count reaches zero; RectTransforms move by anchored position, others
 * by local position.
 */
using DG.Tweening;
using UI.Tooltip;
using UnityEngine;

namespace UI
{
    public class UIOffsetSlider : MonoBehaviour
    {
        [SerializeField] private Transform _targetTransform;
        [SerializeField] private Vector3 _offset = new Vector3(0, 20, 0);
        [SerializeField] private float _duration = 0.3f;
        [SerializeField] private Ease _ease = Ease.OutCubic;

        private RectTransform _rectTarget;
        private Vector3 _basePosition;
        private bool _baseCaptured;
        /// <summary>
        /// Count of outstanding Activate calls: two Activates and one Deactivate leave 1, and the
        /// target stays out.
        /// </summary>
        private int _activeCount;

        private void Awake()
        {
            _rectTarget = _targetTransform as RectTransform;
            _basePosition = CurrentPosition;
            _baseCaptured = true;
        }

        private Vector3 CurrentPosition
        {
            get => _rectTarget != null ? _rectTarget.anchoredPosition3D : _targetTransform.localPosition;
            set
            {
                if (_rectTarget != null) _rectTarget.anchoredPosition3D = value;
                else _targetTransform.localPosition = value;
            }
        }

        private void OnEnable()
        {
            TooltipManager.OnTooltipsSuppressed += OnTooltipsSuppressed;
        }

        private void OnTooltipsSuppressed()
        {
            // Suppressing tooltips sends an active slider home without touching the count, so a
            // later Deactivate still balances.
            if (_activeCount > 0) AnimateTo(_basePosition);
        }

        private void OnDisable()
        {
            TooltipManager.OnTooltipsSuppressed -= OnTooltipsSuppressed;

            if (!_baseCaptured) return;

            // Kill the running tween and snap back to the base position.
            _targetTransform.DOKill();
            CurrentPosition = _basePosition;
            _activeCount = 0;
        }

        public void Activate()
        {
            _activeCount++;
            // Only the first activation starts the slide, and not while tooltips are suppressed.
            if (_activeCount == 1 && !TooltipManager.TooltipsSuppressed) AnimateTo(_basePosition + _offset);
        }

        public void Deactivate()
        {
            // Clamped at zero so an unmatched Deactivate cannot drive the count negative.
            _activeCount = Mathf.Max(0, _activeCount - 1);
            if (_activeCount == 0) AnimateTo(_basePosition);
        }

        private void AnimateTo(Vector3 target)
        {
            // Any running tween on the target is killed first so two slides never fight; with
            // speed-based off, _duration is a time in seconds.
            _targetTransform.DOKill();
            Tween tween = _rectTarget != null
                ? _rectTarget.DOAnchorPos3D(target, _duration)
                : _targetTransform.DOLocalMove(target, _duration);
            tween.SetEase(_ease).SetSpeedBased(false);
        }
    }
}
