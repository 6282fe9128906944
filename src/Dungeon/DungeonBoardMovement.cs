using DungeonTiles;
using Encounters;
using Enums;
using Events;
using Helpers;
using Managers;
using UnityEngine;
using UnityEngine.InputSystem;
using Utils;

namespace Dungeon
{
    /// <summary>
    /// Pans the dungeon board under a fixed camera by mouse drag, move input or auto focus, and
    /// reports a finished pan as a cardinal direction.
    /// </summary>
    public class DungeonBoardMovement : MonoBehaviour
    {
        [SerializeField] private float _zOffset = 5;
        [SerializeField] private float _moveSpeed = 5f;            // Movement speed in units per second
        [SerializeField] private float _smoothTime = 0.2f;         // Approximate time to reach target
        [SerializeField] private float _mouseDragCoefficient = 0.02f; // multiply mouse dragging speed
        /// <summary>
        /// Compared against TimeFromLastMouseDrag in WasRecentlyMouseDragging.
        /// </summary>
        [SerializeField] private float _mouseDragAntiBounceFollowTime = 0.3f;         // Time after a drag during which the board counts as recently dragged

        [Tooltip("How far a pan gesture must travel, in world units, before it raises DungeonBoardMovedEvent. A stray nudge while clicking is not a move South.")]
        [SerializeField] private float _minPanGestureDisplacement = 0.5f;
        [Tooltip("Auto focus: a target closer than this to the centre of the screen, in world units, counts as centred and does not move the board. The dead zone that keeps a focus from twitching on a target it is already on.")]
        [SerializeField] private float _autoFocusArrivalRadius = 0.5f;

        private bool _initialized = false;
        private bool _isMoving = false;
        private bool _isMouseDragging = false;
        private float _lastMouseDraggingTimestamp = 0;
        private bool _boundariesEnabled = true;
        /// <summary>
        /// Each DisableMovement needs a matching EnableMovement; movement is allowed only while the
        /// count is zero.
        /// </summary>
        private int _movementDisableCount = 0;          // Reference counter for disable/enable calls

        private Vector2 _inputMovement;
        private Vector3 _currentVelocity;               // Velocity for smooth damping
        private Vector3 _panGestureDisplacement;         // Ground distance the board has moved since it last settled. How far the player panned.
        private Vector3 _initialPosition;
        private Vector3 _savedPosition;
        private Vector3 _targetPosition;
        private float _maxZ;
        private float _minZ;
        private float _maxX;
        private float _minX;
        private int _dungeonSizeX;
        private int _dungeonSizeY;

        // Auto focus. The board slides until a world point sits at the
        // centre of the screen. The point is kept as a local offset from the board,
        // so the slide stays right while the board is still moving underneath it.
        private Transform _autoFocusTarget;
        private Vector3 _autoFocusGoal;
        private Vector3 _autoFocusTargetLocal;
        private bool _autoFocusing;
        private bool _autoFocusCentreMissLogged;

        public bool IsMouseDragging => _isMouseDragging;
        public bool IsAutoFocusing => _autoFocusing;
        public bool PanGestureInProgress => _panGestureDisplacement.magnitude >= _minPanGestureDisplacement;

        private void Start()
        {
            _initialPosition = transform.position;
            GameEventDispatcher.OnGameEnd += OnGameEnd;
        }

        private void OnDestroy()
        {
            GameEventDispatcher.OnGameEnd -= OnGameEnd;
        }

        private void OnValidate()
        {
            if (Application.isPlaying)
            {
                InitializeBoundaries();
            }
        }

        /// <summary>
        /// True while dragging and for _mouseDragAntiBounceFollowTime seconds after release, so a
        /// click that ends a drag can be told apart from a fresh click.
        /// </summary>
        public bool WasRecentlyMouseDragging()
        {
            return TimeFromLastMouseDrag() < _mouseDragAntiBounceFollowTime;
        }

        /// <summary>
        /// Zero while the button is still held; otherwise seconds since the last release.
        /// </summary>
        public float TimeFromLastMouseDrag()
        {
            if(_isMouseDragging)
            {
                return 0;
            }

            return Time.time - _lastMouseDraggingTimestamp;
        }

        public void DisableMovement()
        {
            // Clearing held input, any drag and any focus here stops the board from drifting on
            // after it is locked.
            _movementDisableCount++;
            _inputMovement = Vector2.zero;
            if (_isMouseDragging)
            {
                _lastMouseDraggingTimestamp = Time.time;
                _isMouseDragging = false;
            }
            CancelAutoFocus();
        }

        public void EnableMovement()
        {
            // Clamped at zero so an extra enable cannot leave the counter negative and block a
            // later disable.
            _movementDisableCount = Mathf.Max(0, _movementDisableCount - 1);
        }

        /// <summary>
        /// Resets to the start position before the bounds are computed, since the bounds also reset
        /// the target.
        /// </summary>
        public void Initialize(DungeonDefinition dungeonDefinition)
        {
            transform.position = _initialPosition;
            _dungeonSizeX = dungeonDefinition.SizeX;
            _dungeonSizeY = dungeonDefinition.SizeY;
            _initialized = true;

            CancelAutoFocus();
            InitializeBoundaries();
            InitializePosition();
        }
        public void ActivateDragging()
        {
            // Dragging only starts while the left button is actually held; Update ends the drag
            // when it is released.
            if (!_initialized || !MovementAllowed() || Mouse.current == null || !Mouse.current.leftButton.isPressed)
            {
                return;
            }

            _isMouseDragging = true;
            _isMoving = true;
            CancelAutoFocus();
        }

        /// <summary>
        /// Bounds scale with the dungeon size. For SizeX 18: max(1, 18 - 8) / 0.2 = 50, so X spans
        /// -50..50. Small dungeons still get a span of at least ±5.
        /// </summary>
        private void InitializeBoundaries()
        {
            if (!_initialized)
            {
                return;
            }

            // The 0.2 divisor and the -8 and -4 margins are applied as they stand; both Z bounds
            // are then shifted back by _zOffset.
            _maxX = Mathf.Max(1, _dungeonSizeX - 8) / 0.2f;
            _minX = -_maxX;
            _maxZ = Mathf.Max(1, _dungeonSizeY - 4) / 0.2f;
            _minZ = -_maxZ;
            _maxZ -= _zOffset;
            _minZ -= _zOffset;

            // Starts the board at the far Z bound, with _isMoving set so Update slides it there.
            _targetPosition.z = _maxZ;
            _isMoving = true;

            Debug.Log($"DungeonBoardMovement initialized with bounds X:[{_minX}, {_maxX}] Z:[{_minZ}, {_maxZ}]");
        }


        private void InitializePosition()
        {
            _targetPosition = new Vector3(transform.position.x, transform.position.y, _targetPosition.z);
            _currentVelocity = Vector3.zero;
        }

        public void CenterOnEncounter(EncounterController encounterController)
        {
            // Offset from the board to the encounter, negated below so the board moves the
            // encounter towards the origin, with 15 added to Z.
            var targetPosition = encounterController.transform.position - transform.position;
            //Note : On the Y axis the target position must be compenstated by the board height (which is based on the dungeon height GlobalManager.GameManager.CurrentGameSetupData.DungeonDefinition.SizeY)
            targetPosition.y = transform.position.y;

            Debug.Log($"DungeonBoardMovement : CenterOnPosition {targetPosition}");

            CancelAutoFocus();
            SavePosition();
            // Bounds are lifted so an encounter near an edge can still be reached; RestorePosition
            // turns them back on.
            SetBoundariesEnabled(false);

            targetPosition = new Vector3(-targetPosition.x, transform.position.y, (-targetPosition.z) + 15);
            _targetPosition = targetPosition;
        }

        public void SavePosition()
        {
            _savedPosition = transform.position;
        }

        public void RestorePosition()
        {
            SetBoundariesEnabled(true);
            _targetPosition = _savedPosition;
        }

        public void SetBoundariesEnabled(bool enabled)
        {
            _boundariesEnabled = enabled;
        }

        // Auto focus. Slides the board until an encounter sits at the
        // centre of the screen.
        public void FocusOn(EncounterController encounterController)
        {
            FocusOn(encounterController != null ? encounterController.transform : null);
        }

        public bool FocusOn(Transform target)
        {
            // Returns false without moving when movement is locked, the target is gone or
            // inactive, or it is already close enough to centre.
            if (!MovementAllowed() || target == null || !target.gameObject.activeInHierarchy)
            {
                return false;
            }

            if (!TryGetViewCentre(target.position.y, out var viewCentre))
            {
                return false;
            }

            var offset = viewCentre - target.position;
            offset.y = 0;

            if (offset.magnitude < _autoFocusArrivalRadius)
            {
                return false;
            }

            // The goal is clamped, so near an edge the target may end up short of the true centre.
            var goal = ClampToBoundaries(transform.position + offset);
            goal.y = _targetPosition.y;

            var remaining = goal - _targetPosition;
            remaining.y = 0;

            // Declines when the board is already heading to the same spot, so a repeated call does
            // not restart the slide.
            if (remaining.magnitude < 0.01f)
            {
                return false;
            }

            _autoFocusTarget = target;
            _autoFocusGoal = goal;
            // Stored in board-local space so StepAutoFocus can tell whether the target moved on
            // the board, rather than the board moving under it.
            _autoFocusTargetLocal = transform.InverseTransformPoint(target.position);

            _autoFocusing = true;
            _isMoving = true;

            return true;
        }

        public void CancelAutoFocus()
        {
            _autoFocusing = false;
            _autoFocusTarget = null;
        }

        // The ground point at the centre of the screen, where an auto focused encounter
        // lands. The camera looks down at the board, so a ray from the middle of the
        // viewport meets the tile plane on the middle of the screen.
        public bool TryGetViewCentre(float planeY, out Vector3 centre)
        {
            // Centre is only meaningful when true is returned.
            centre = Vector3.zero;

            var mainCamera = Camera.main;

            if (mainCamera != null)
            {
                var ray = mainCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
                var ground = new Plane(Vector3.up, new Vector3(0, planeY, 0));

                if (ground.Raycast(ray, out var distance))
                {
                    centre = ray.GetPoint(distance);
                    return true;
                }
            }

            // Warns only once, since this can fail every frame.
            if (!_autoFocusCentreMissLogged)
            {
                _autoFocusCentreMissLogged = true;
                Debug.LogWarning("DungeonBoardMovement : the centre of the screen could not be projected onto the board (no main camera, or a camera not looking down at it). Auto focus does nothing.", this);
            }

            return false;
        }
        public void OnMove(InputValue movementValue)
        {
            if (!MovementAllowed())
            {
                _inputMovement = Vector2.zero;
                return;
            }

            // Inverted because the input moves the view while the code moves the board the
            // opposite way.
            _inputMovement = movementValue.Get<Vector2>() * -1;

            if (_inputMovement != Vector2.zero)
            {
                _isMoving = true;
                CancelAutoFocus();
            }
        }

        /// <summary>
        /// Puts the board back and drops any drag, focus and pending pan, so the next Initialize
        /// starts from rest.
        /// </summary>
        private void OnGameEnd(GameEndEvent gameEndEvent)
        {
            Debug.Log("DungeonBoardMovement : OnGameEnd");
            transform.position = _initialPosition;
            _initialized = false;

            _isMouseDragging = false;
            CancelAutoFocus();
            _panGestureDisplacement = Vector3.zero;
        }

        private void Update()
        {
            // Idle frames cost nothing; any input or focus sets _isMoving again.
            if(!_initialized || (!_isMoving && !_autoFocusing))
            {
                return;
            }

            Vector3 movement;
            var releasedInput = false;

            // Handle mouse drag boolean based on input
            if (_isMouseDragging)
            {
                // if _isMouseDragging is still true but mouse is at rest, stop the move
                if (Mouse.current == null || !Mouse.current.leftButton.isPressed)
                {
                    // Release time starts the anti-bounce window read by WasRecentlyMouseDragging.
                    _lastMouseDraggingTimestamp = Time.time;
                    _isMouseDragging = false;
                    _inputMovement = Vector2.zero;
                    movement = Vector3.zero;
                    releasedInput = true;
                }
                // User is dragging the map, move the map according to mouse movement
                else
                {
                    var mouseMovement = Mouse.current.delta.ReadValue();
                    // Screen Y of the mouse maps to world Z; the coefficient turns pixels per
                    // frame into world units.
                    movement = new Vector3(mouseMovement.x, 0f, mouseMovement.y) * _mouseDragCoefficient;

                    if (mouseMovement != Vector2.zero)
                    {
                        CancelAutoFocus();
                    }
                }
            }
            else
            {
                // Key movement is per second, so it is scaled by frame time, unlike the per-frame
                // mouse delta.
                movement = new Vector3(_inputMovement.x, 0f, _inputMovement.y) * _moveSpeed * Time.deltaTime;

                if (_inputMovement != Vector2.zero)
                {
                    CancelAutoFocus();
                }
            }

            _targetPosition += movement;

            _panGestureDisplacement += movement;

            if (_autoFocusing)
            {
                // Runs after input so a pan this frame has already cancelled the focus.
                StepAutoFocus();
            }

            // True when the pan just ended. Fires once, the frame the board is released.
            if (releasedInput || (!_isMouseDragging && _inputMovement == Vector2.zero))
            {
                ReportPanGesture();
            }

            // Clamped after the focus step too, so neither input nor focus can push the target
            // past the bounds.
            if (_boundariesEnabled)
            {
                _targetPosition.x = Mathf.Clamp(_targetPosition.x, _minX, _maxX);
                _targetPosition.z = Mathf.Clamp(_targetPosition.z, _minZ, _maxZ);
            }

            // Only the displayed position is eased; _targetPosition itself moves at once.
            transform.position = Vector3.SmoothDamp(transform.position, _targetPosition, ref _currentVelocity, _smoothTime);

            // Stop movement when movement reached target position
            if (!_isMouseDragging && !_autoFocusing && Vector3.Distance(transform.position, _targetPosition) < 0.01f)
            {
                transform.position = _targetPosition;
                _currentVelocity = Vector3.zero;
                _isMoving = false;
            }
        }

        // Slides the board a step towards the auto focus goal at a steady speed, and
        // lands on the goal on the last step.
        private void StepAutoFocus()
        {
            // A target destroyed or hidden mid-slide ends the focus.
            if (_autoFocusTarget == null || !_autoFocusTarget.gameObject.activeInHierarchy)
            {
                CancelAutoFocus();
                return;
            }

            // The target may have moved on the board since the goal was set, so aim
            // again. Skipped while nothing has moved, so the goal never twitches on a
            // stationary target.
            if ((transform.InverseTransformPoint(_autoFocusTarget.position) - _autoFocusTargetLocal).sqrMagnitude
                > 0.0001f && !FocusOn(_autoFocusTarget))
            {
                CancelAutoFocus();
                return;
            }

            var toGoal = _autoFocusGoal - _targetPosition;
            toGoal.y = 0;

            var remaining = toGoal.magnitude;
            // Steady speed of _moveSpeed units per second. At 5 and 60 fps each step is about
            // 0.083.
            var step = _moveSpeed * Time.deltaTime;

            if (remaining <= step)
            {
                _targetPosition.x = _autoFocusGoal.x;
                _targetPosition.z = _autoFocusGoal.z;
                CancelAutoFocus();
                return;
            }

            // Unit direction times step, so the speed does not depend on the remaining distance.
            _targetPosition += (toGoal / remaining) * step;
        }

        private Vector3 ClampToBoundaries(Vector3 position)
        {
            if (_boundariesEnabled)
            {
                position.x = Mathf.Clamp(position.x, _minX, _maxX);
                position.z = Mathf.Clamp(position.z, _minZ, _maxZ);
            }

            return position;
        }

        public bool MovementAllowed()
        {
            return _initialized && _movementDisableCount == 0;
        }

        /// <summary>
        /// Reads and clears the accumulated pan; pans shorter than _minPanGestureDisplacement raise
        /// nothing.
        /// </summary>
        private void ReportPanGesture()
        {
            var panGestureDisplacement = _panGestureDisplacement;
            _panGestureDisplacement = Vector3.zero;

            if (panGestureDisplacement.magnitude < _minPanGestureDisplacement)
            {
                return;
            }

            // The board moved, so the direction of travel is the opposite of the
            // board's displacement. TileRotationEnum names a cardinal direction, so
            // downstream it means a world direction, not a rotation applied to a tile.
            var moveDirection = -panGestureDisplacement;
            TileRotationEnum direction;

            // The larger axis wins; on a tie it counts as N or S.
            if (Mathf.Abs(moveDirection.x) > Mathf.Abs(moveDirection.z))
            {
                direction = moveDirection.x > 0 ? TileRotationEnum.E : TileRotationEnum.W;
            }
            else
            {
                direction = moveDirection.z > 0 ? TileRotationEnum.N : TileRotationEnum.S;
            }

            GameEventDispatcher.InvokeOnDungeonBoardMoved(new DungeonBoardMovedEvent(direction));
        }
    }
}
