/*
 * Holds the one object being dragged and moves it each frame to where the pointer ray meets the
 * horizontal plane at world height zero, raised to a fixed drag height. SetDraggingObject records
 * the start pose, turns on the object's drag movement controller if it has one, plays its pickup
 * sound and registers it with the game context; ResetDraggingObject undoes these steps. Update
 * aborts the drag through the abort manager once the left button has been up for two frames in a
 * row.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Enums;
using Game;
using Helpers;
using Managers;
using UI;
using Visual.DragMovementController;

namespace Interaction
{
    public class DragController : MonoBehaviour
    {
        [SerializeField]
        private float _dragHeight;

        private GameObject _draggingObject;
        private DragMovementController _dragMovementController;
        private Vector3 _initialPosition;
        public Vector3 InitialPosition => _initialPosition;
        private Quaternion _initialRotation;
        public Quaternion InitialRotation => _initialRotation;
        private Vector3 _dragPosition;

        // Consecutive Update() ticks with dragging in progress but LMB not physically pressed.
        // A single tick without LMB is tolerated, so 2 are required before aborting.
        private int _updatesWithoutLmb;

        public GameObject DraggingObject => _draggingObject;

        public void SetDraggingObject(GameObject draggingObject)
        {
            // The pose is captured before the drag starts moving the object, so it is where the
            // object sat at pickup.
            _initialPosition = draggingObject.transform.position;
            _initialRotation = draggingObject.transform.rotation;
            _draggingObject = draggingObject;
            // Clearing the counter stops release frames from an earlier drag from counting against
            // this one.
            _updatesWithoutLmb = 0;
            
            TrySetDragMovementController(_draggingObject);
            SetDragMovementActive(true);
            
            Sound.SoundEvents soundEvents;
            if (_draggingObject.TryGetComponent<Sound.SoundEvents>(out soundEvents))
            {
                soundEvents.PlayOnPickupSound();
            }
            
            GlobalManager.GameContext.SetDraggingEntity(draggingObject);
        }
        
        public void ResetDraggingObject()
        {
            // The highlight is cleared while _draggingObject is still set, since
            // HighlightDraggingObject does nothing once it is null.
            HighlightDraggingObject(false);
            
            SetDragMovementActive(false);
            _dragMovementController = null;
            
            _initialPosition = Vector3.zero;
            _initialRotation = Quaternion.identity;
            _draggingObject = null;
            _updatesWithoutLmb = 0;
            
            GlobalManager.GameContext.SetDraggingEntityNone();
        }

        private void TrySetDragMovementController(GameObject draggingObject)
        {
            _dragMovementController = null;
            if (draggingObject == null)
            {
                return;
            }
            
            // Objects without the component leave the field null, and SetDragMovementActive then
            // does nothing.
            draggingObject.TryGetComponent<DragMovementController>(out _dragMovementController);
        }
        
        private void SetDragMovementActive(bool enable)
        {
            if (_dragMovementController == null)
            {
                return;
            }

            _dragMovementController.SetDragMovementActive(enable);
        }

        public void HighlightDraggingObject(bool enable)
        {
            if (_draggingObject == null)
            {
                return;
            }
            
            Cards.Card card;
            if (_draggingObject.TryGetComponent<Cards.Card>(out card))
            {
                card.HighlightAsPlayable(enable);
            }
        }
        
        private void Update()
        {
            // A dragged object whose LMB is no longer pressed is aborted from here.
            if (_draggingObject == null || _draggingObject.transform.parent == null)
            {
                _updatesWithoutLmb = 0;
                return;
            }

            Mouse mouse = Mouse.current;
            if (mouse == null || !mouse.leftButton.isPressed)
            {
                _updatesWithoutLmb++;
                // For example, a frame with the button up followed by one with it pressed resets
                // the count to zero; two up frames in a row abort.
                if (_updatesWithoutLmb >= 2)
                {
                    GlobalManager.AbortActionManager.AbortEntityDragging(false);
                    _updatesWithoutLmb = 0;
                }
                return;
            }

            _updatesWithoutLmb = 0;

            Ray ray = GameInput.GetPointerRay();
            RayIntersectsPlane(ray, out _dragPosition);
            // The plane hit lies at height zero; overwriting y keeps the object at _dragHeight
            // above it.
            _dragPosition.y = _dragHeight;

            Vector3 objectPosition = _draggingObject.transform.parent.InverseTransformPoint(_dragPosition);
            PositionHelper.SmoothPosition(_draggingObject, objectPosition, 0.01f);
            
            GlobalManager.DebugOverlayController.UpdateDebugInfo("DragPosition", _dragPosition.ToString() ?? "");
        }
        
        private bool RayIntersectsPlane(Ray ray, out Vector3 hitPoint)
        {
            hitPoint = Vector3.zero;

            // A near-horizontal ray never meets the plane, so hitPoint stays zero.
            if (Mathf.Abs(ray.direction.y) < Mathf.Epsilon)
            {
                return false;
            }

            // For an origin at height 10 and a direction y of -0.5 the distance is 20, and origin
            // plus 20 times the direction lands at height 0; a negative distance means the plane
            // lies behind the ray.
            float distance = -ray.origin.y / ray.direction.y;
            if (distance < 0)
            {
                return false;
            }

            hitPoint = ray.origin + (distance * ray.direction);

            return true;
        }
    }
}
