/*
 * Spins an object about one axis and bobs it along another as a sine wave around the local
 * position captured in Awake. Update advances a private clock that drives the bob. OnEnable
 * restarts that clock, and OnDisable returns the object to the captured position but leaves its
 * rotation as it is.
 */
using LazySquirrelLabs.MinMaxRangeAttribute;
using UnityEngine;

namespace Visual
{
    public class FloatingRotator : MonoBehaviour
    {
        #region Serialized Fields

        [Header("Rotation")]
        [SerializeField] private bool _rotationEnabled = true;

        [SerializeField] private bool _rotateInWorldSpace;

        [SerializeField] private Vector3 _rotationAxis = Vector3.up;

        [SerializeField] private float _rotationSpeed = 60f;

        [Header("Vertical Movement")]
        [SerializeField] private bool _verticalEnabled = true;

        [SerializeField] private Vector3 _verticalAxis = Vector3.up;

        [SerializeField] private float _verticalSpeed = 1f;

        [SerializeField] private float _verticalHeight = 0.15f;

        [Header("Timing")]

        [Tooltip("Starting point in the bob cycle (0..1). Use to desync identical objects.")]
        [SerializeField, Range(0f, 1f)] private float _phaseOffset;

        [Tooltip("Overrides the phase offset with a random value on Awake.")]
        [SerializeField] private bool _randomizePhase;

        [SerializeField] private bool _useUnscaledTime;

        #endregion

        #region Fields

        private Vector3 _startLocalPosition;
        private float _time;

        #endregion

        #region Unity Lifecycle

        private void Awake()
        {
            _startLocalPosition = transform.localPosition;

            if (_randomizePhase)
            {
                // Runs once, in Awake, so the random phase lasts for the object's lifetime, across
                // any disable and enable.
                _phaseOffset = Random.value;
            }
        }
        
        private void OnEnable()
        {
            _time = 0f;
            ApplyVerticalOffset();
        }

        private void OnDisable()
        {
            transform.localPosition = _startLocalPosition;
        }

        private void Update()
        {
            float deltatime = _useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
            _time += deltatime;

            // A zero axis is skipped because it cannot be normalized into a direction. The speed
            // is in degrees per second.
            if (_rotationEnabled && _rotationAxis != Vector3.zero)
            {
                transform.Rotate(
                    _rotationAxis.normalized,
                    _rotationSpeed * deltatime,
                    _rotateInWorldSpace ? Space.World : Space.Self);
            }

            if (_verticalEnabled)
            {
                ApplyVerticalOffset();
            }
        }

        #endregion

        #region Private Methods

        private void ApplyVerticalOffset()
        {
            // Speed counts full cycles per second and the offset is a fraction of a cycle. With
            // speed 1 and offset 0.25, time 0 gives phase π/2 and sine 1, so the object sits at
            // full height.
            float phase = (_time * _verticalSpeed + _phaseOffset) * Mathf.PI * 2f;

            // The axis is not normalized, so its length scales the height: axis (0, 2, 0) with
            // height 0.15 swings 0.3 units each way.
            transform.localPosition = _startLocalPosition
                                      + _verticalAxis * (Mathf.Sin(phase) * _verticalHeight);
        }

        #endregion

        #region Public API

        /// <summary>
        /// Takes the current position as the new centre. If called mid-bob, the displaced position
        /// becomes the centre.
        /// </summary>
        public void ResetOrigin()
        {
            _startLocalPosition = transform.localPosition;
        }

        #endregion
    }
}
