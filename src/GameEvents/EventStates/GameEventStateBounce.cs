/*
 * Punches the parent's scale and, optionally, its position upward as one parallel DOTween sequence
 * when the state is entered. The original local scale and position are captured first and written
 * back on exit, so leaving mid-bounce leaves no residual offset.
 */
using DG.Tweening;
using UnityEngine;

namespace GameEvents.EventStates
{
    public class GameEventStateBounce : GameEventState
    {
        [SerializeField] protected bool _scalePunchEnabled = true;
        [SerializeField] protected Vector3 _scalePunchStrength = new Vector3(0.2f, 0.2f, 0.2f);
        [SerializeField] protected float _scalePunchDuration = 0.35f;
        [SerializeField] protected int _scalePunchVibrato = 8;
        [SerializeField] protected float _scalePunchElasticity = 1f;

        [SerializeField] protected bool _hopEnabled = false;
        [SerializeField] protected float _hopStrength = 0.15f;
        [SerializeField] protected float _hopDuration = 0.35f;
        [SerializeField] protected int _hopVibrato = 6;
        [SerializeField] protected float _hopElasticity = 0.8f;

        private Sequence _bounceSequence;
        private Vector3 _originalLocalScale;
        private Vector3 _originalLocalPosition;

        protected override void OnEnterLogic()
        {
            Transform targetTransform = _parentGameObject.transform;

            _originalLocalScale = targetTransform.localScale;
            _originalLocalPosition = targetTransform.localPosition;

            // Join places each punch at the sequence start, so the scale punch and the hop run
            // together rather than one after the other.
            _bounceSequence = DOTween.Sequence();

            if (_scalePunchEnabled)
            {
                _bounceSequence.Join(targetTransform.DOPunchScale(
                    _scalePunchStrength,
                    _scalePunchDuration,
                    _scalePunchVibrato,
                    _scalePunchElasticity));
            }

            if (_hopEnabled)
            {
                // Only the Y component is set, so the hop is purely vertical; the final false
                // leaves positions unsnapped to integers.
                Vector3 punch = new Vector3(0, _hopStrength, 0);
                _bounceSequence.Join(targetTransform.DOPunchPosition(
                    punch,
                    _hopDuration,
                    _hopVibrato,
                    _hopElasticity,
                    false));
            }
        }

        protected override void OnExitLogic()
        {
            // Kill(false) stops the tweens without jumping them to their end values; the restore
            // below then sets the exact originals.
            _bounceSequence?.Kill(false);

            Transform targetTransform = _parentGameObject.transform;
            targetTransform.localScale = _originalLocalScale;
            targetTransform.localPosition = _originalLocalPosition;
        }
    }
}
