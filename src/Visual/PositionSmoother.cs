using Helpers;
using UnityEngine;

namespace Visual
{
    // KISS/SRP: composant attaché aux éléments de la table qui gère leur déplacement fluide.
    public class PositionSmoother : MonoBehaviour
    {
        [SerializeField] private Vector3 _velocityInspector;
        [SerializeField] private Vector3 _distanceInspector;
        [SerializeField] private Vector3 _targetPositionInspector;

        [SerializeField] private bool _isMovingInspector;
        [SerializeField] private bool _isRotatingInspector;

        [SerializeField] private float _movementInterpolationTime = 0.1f; // Temps d'interpolation pour le déplacement
        [SerializeField] private float _rotationInterpolationTime = 0.25f;  // Temps d'interpolation pour la rotation

        private Vector3 _targetPosition;    // Position cible du déplacement
        private Quaternion _targetRotation; // Rotation cible

        /// <summary>
        /// Reset to the inspector value once a movement finalizes, so a custom transition time
        /// applies to one movement only.
        /// </summary>
        private float _activeMovementInterpolationTime; // Effective duration of the current movement, transition-time aware
        private float _activeRotationInterpolationTime; // Effective duration of the current rotation, transition-time aware

        private Vector3 _velocity = Vector3.zero;    // Vitesse utilisée par SmoothDamp. Need to be declared because SmoothDamp need to compute : interpolation with Time.delta need to call SmoothDamp eachtime to keep velocity inside it.
        private float _rotationProgress = 1f; // Progression de la rotation (0 à 1)

        private System.Action _callbackOnMovementComplete; // Optional callback fired once the current movement settles

        private bool _isMoving = false;     // Indique si l'objet est en mouvement
        private bool _isRotating = false;   // Indique si l'objet est en rotation

        /// <summary>
        /// Until a target is set, GetTargetPosition falls back to the current local position.
        /// </summary>
        private bool _positionSetAtLeastOnce = false;  // Show if local position was explicitly set

        // Once set, every new position or rotation target is refused.
        private bool _smoothDisabled;

        public Vector3 TargetPosition => _targetPosition;
        public Quaternion TargetRotation => _targetRotation;

        void Awake()
        {
            // Effective durations start from the inspector values; transition times
            // passed to SetTarget* override them per movement.
            _activeMovementInterpolationTime = _movementInterpolationTime;
            _activeRotationInterpolationTime = _rotationInterpolationTime;
        }

        void Update()
        {
            // Mirrors the private state into serialized fields so it shows in the inspector.
            if (_isMovingInspector != _isMoving)
            {
                _isMovingInspector = _isMoving;
            }
            if (_isRotatingInspector != _isRotating)
            {
                _isRotatingInspector = _isRotating;
            }


            if (!_isMoving && !_isRotating) return;

            if (_isMoving)
            {
                float movementTime = Mathf.Max(_activeMovementInterpolationTime, 0.0001f); // Eviter les divisions par 0
                // The step never exceeds the interpolation time.
                float deltaTime = Mathf.Min(Time.deltaTime, movementTime);

                // Smooth damp
                transform.localPosition = Vector3.SmoothDamp(
                                                transform.localPosition,
                                                _targetPosition,
                                                ref _velocity,
                                                movementTime,
                                                Mathf.Infinity,
                                                deltaTime);

                _distanceInspector = _targetPosition - transform.localPosition; //TestCode for Debug

                _velocityInspector = _velocity; //TestCode for Debug

                // Within 0.01 units it snaps to the target and fires the completion callback.
                if (Vector3.Distance(transform.localPosition, _targetPosition) < 0.01f) // Final Target Position is good
                {

                    FinalizeMovement();
                }
            }

            if (_isRotating)
            {
                float rotationTime = Mathf.Max(_activeRotationInterpolationTime, 0.0001f); // Eviter les divisions par 0
                // Progress feeds Slerp from the current rotation, not the start rotation, so the
                // turn eases out and reaches the target at or before rotationTime. For example,
                // 0.25 s at 60 fps gives about 0.067 per frame.
                _rotationProgress += Time.deltaTime / rotationTime;
                _rotationProgress = Mathf.Clamp01(_rotationProgress);

                transform.localRotation = Quaternion.Slerp(
                                                transform.localRotation,
                                                _targetRotation,
                                                _rotationProgress
                                            );

                // Within 0.5 degrees it snaps to the target.
                if (Quaternion.Angle(transform.localRotation, _targetRotation) < 0.5f) // Final Target Rotation is good
                {
                    FinalizeRotation();
                }
            }
        }

        // Stops any movement and refuses every later target.
        public void DisableSmoothing()
        {
            // Also leaves any pending completion callback unfired.
            _smoothDisabled = true;
            _isMoving = false;
            _isRotating = false;
        }

        // Snaps to the target and settles the smoother.
        private void FinalizeMovement()
        {
            transform.localPosition = _targetPosition;
            _isMoving = false;
            _activeMovementInterpolationTime = _movementInterpolationTime;
            _velocity = Vector3.zero;

            // Cleared before invoking, so a callback that registers a new callback or starts a new
            // movement is not wiped out or fired twice.
            System.Action callback = _callbackOnMovementComplete;
            _callbackOnMovementComplete = null;
            callback?.Invoke();
        }

        private void FinalizeRotation()
        {
            transform.localRotation = _targetRotation;
            _isRotating = false;
            _activeRotationInterpolationTime = _rotationInterpolationTime;
        }

        public void ShiftLocalPosition(Vector3 shiftVector, float transitionTime = 0)
        {
            // Shifts from the pending target, not the current position, so consecutive shifts add
            // up during a movement.
            SetTargetLocalPosition(GetTargetPosition() + shiftVector, transitionTime);
        }

        // Return target position if it exist, otherwise it returns the actual position.
        public Vector3 GetTargetPosition()
        {
            return _positionSetAtLeastOnce ? _targetPosition : gameObject.transform.localPosition;
        }

        /// <summary>
        /// Jumps by the offset, then glides back to the previous target.
        /// </summary>
        public void SmoothPositionFromOffset(Vector3 offset, float transitionTime = 0)
        {
            Vector3 oldLocalPositionTarget = GetTargetPosition();
            // This jump ignores _smoothDisabled. Only the glide back is refused.
            gameObject.transform.localPosition = oldLocalPositionTarget + offset;
            SetTargetLocalPosition(oldLocalPositionTarget, transitionTime);
        }

        public void SetIstantPosition(Vector3 localPosition)
        {
            if (_smoothDisabled) return;

            _targetPosition = localPosition;
            _targetPositionInspector = _targetPosition; // To show the position

            // Settling here also fires any pending completion callback immediately.
            FinalizeMovement();
        }

        // Registers a one-shot callback fired when the current movement settles.
        public void SetCallbackOnMovementComplete(System.Action callback)
        {
            _callbackOnMovementComplete = callback;
        }

        public void SetIstantRotation(Quaternion localRotation)
        {
            if (_smoothDisabled) return;

            _targetRotation = localRotation;
            FinalizeRotation();
        }

        public void SetTargetLocalPosition(Vector3 position, float transitionTime = 0f)
        {
            if (_smoothDisabled) return;

            _targetPosition = position;
            _targetPositionInspector = _targetPosition; // To show the position
            // Velocity is reset so a redirected movement starts from rest.
            _velocity = Vector3.zero;

            // A transition time of zero or less means the inspector default.
            _activeMovementInterpolationTime = transitionTime > 0f ? transitionTime : _movementInterpolationTime;
            _isMoving = true;
            _positionSetAtLeastOnce = true;
        }

        public void SetLocalRotation(Enums.TileRotationEnum rotationEnum, float transitionTime = 0f)
        {
            SetTargetLocalRotation(ConversionHelper.RotationEnumToRotation(rotationEnum), transitionTime);
        }

        public void SetTargetLocalRotation(Quaternion rotation, float transitionTime = 0f)
        {
            if (_smoothDisabled) return;

            _targetRotation = rotation;
            // Resetting progress restarts the ease from the current rotation.
            _rotationProgress = 0f;

            _activeRotationInterpolationTime = transitionTime > 0f ? transitionTime : _rotationInterpolationTime;
            _isRotating = true;
        }
    }
}
