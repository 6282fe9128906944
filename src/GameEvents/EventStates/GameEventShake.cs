/*
 * Rotates the shaken object back and forth around a chosen axis with a sine wave whose amplitude
 * fades from full to zero over the shake duration. A static table shared by every shake records
 * which shake owns each target, so when two shakes hit one object the latest claim wins and the
 * earlier one stops writing rotation. Exiting resets the rotation only if this shake still owns
 * the target.
 */
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace GameEvents.EventStates
{
    public class GameEventShake : GameEventState
    {
        [SerializeField] protected GameObject _shakenObject;
        [SerializeField] protected float _shakeIntensity;
        [SerializeField] protected float _shakeDuration;
        [SerializeField] protected Vector3 _shakeAxis = Vector3.forward;
        [SerializeField] protected float _oscillationFrequency = 20f;

        /// <summary>
        /// Keyed by the target transform's entity id; the value is the entity id of the shake
        /// component that last claimed it.
        /// </summary>
        private static readonly Dictionary<EntityId, EntityId> _ownerByTargetInstance = new();

        private Transform _targetTransform;
        private Vector3 _normalizedAxis;

        protected override void OnEnterLogic()
        {
            if (_shakeDuration <= 0f)
            { return; }

            // A zero axis cannot be normalized, so it falls back to forward.
            _normalizedAxis = _shakeAxis.sqrMagnitude > 0f ? _shakeAxis.normalized : Vector3.forward;
            _targetTransform = GetShakenObject()?.transform;

            if (_targetTransform == null)
            { return; }

            ClaimOwnership(_targetTransform);
        }

        protected override void OnExitLogic()
        {
            if (_targetTransform != null && HasOwnership(_targetTransform))
            {
                _targetTransform.localRotation = Quaternion.identity;
                ReleaseOwnership(_targetTransform);
            }

            _targetTransform = null;
        }

        protected override GameEventState OnTickLogic()
        {
            if (_targetTransform == null)
            { return this; }

            // Another shake claimed the target after this one entered; dropping the reference
            // stops this one from fighting that shake or resetting its rotation on exit.
            if (!HasOwnership(_targetTransform))
            {
                _targetTransform = null;
                return this;
            }

            float elapsed = Time.time - _startTime;
            float normalizedTime = Mathf.Clamp01(elapsed / _shakeDuration);

            // Example: halfway through the shake SmoothStep gives 0.5, so an intensity of 10 peaks
            // at 5 degrees; at the end the envelope reaches 0.
            float envelope = 1f - Mathf.SmoothStep(0f, 1f, normalizedTime);
            float oscillation = Mathf.Sin(elapsed * _oscillationFrequency * Mathf.PI * 2f)
                              * _shakeIntensity
                              * envelope;

            _targetTransform.localRotation = Quaternion.AngleAxis(oscillation, _normalizedAxis);
            return this;
        }

        void ClaimOwnership(Transform targetTransform)
        {
            _ownerByTargetInstance[targetTransform.GetEntityId()] = GetEntityId();
        }

        bool HasOwnership(Transform targetTransform)
        {
            if (targetTransform == null)
            { return false; }

            return _ownerByTargetInstance.TryGetValue(targetTransform.GetEntityId(), out EntityId owner)
                && owner == GetEntityId();
        }

        void ReleaseOwnership(Transform targetTransform)
        {
            if (targetTransform == null)
            { return; }

            EntityId targetId = targetTransform.GetEntityId();
            if (_ownerByTargetInstance.TryGetValue(targetId, out EntityId owner) && owner == GetEntityId())
            { _ownerByTargetInstance.Remove(targetId); }
        }

        protected GameObject GetShakenObject()
        {
            return _shakenObject != null ? _shakenObject : _parentGameObject;
        }
    }
}
