/*
 * Lifts a card onto the raise line in front of the main camera and turns it to face the camera.
 * Deactivate moves it back smoothly to the local position and rotation saved by the last Activate.
 * Activate does nothing when there is no main camera or raise line.
 */
using Game;
using UnityEngine;
using Helpers;

namespace Visual.ActionVisualControllers
{
    public class ShowCardVisualController : ActionVisualController
    {
        [SerializeField] private float _dropTransitionTime = 0.05f;

        private Vector3 _originalPosition;
        private Quaternion _originalRotation;

        public override void Activate(GameContext gameState = null)
        {
            var camera = Camera.main;
            if (camera == null || CardRaiseLine.Instance == null)
                return;

            _originalPosition = PositionHelper.GetActualLocalPosition(gameObject);
            _originalRotation = PositionHelper.GetActualLocalRotation(gameObject);

            // The saved local position is converted to world space so it can be projected along
            // the camera ray.
            var originalWorldPosition = transform.parent != null
                ? transform.parent.TransformPoint(_originalPosition)
                : _originalPosition;

            // Project the card along the camera's view ray onto the raise plane, then keep its local X
            // and take the local Y and Z of the raise line.
            var raisedWorldPosition = CardRaiseLine.Instance.transform.position;
            var viewPlane = new Plane(camera.transform.forward, raisedWorldPosition);
            var originalViewRay = camera.ScreenPointToRay(camera.WorldToScreenPoint(originalWorldPosition));
            var raisedCandidatePosition = originalWorldPosition;
            // If the ray runs parallel to the plane, Raycast fails and the card's original world
            // position is used.
            if (viewPlane.Raycast(originalViewRay, out var originalDistanceToRaisePlane))
                raisedCandidatePosition = originalViewRay.GetPoint(originalDistanceToRaisePlane);

            var raisedLocalPosition = transform.parent != null
                ? transform.parent.InverseTransformPoint(raisedCandidatePosition)
                : raisedCandidatePosition;
            var raisedLineLocalPosition = transform.parent != null
                ? transform.parent.InverseTransformPoint(CardRaiseLine.Instance.transform.position)
                : CardRaiseLine.Instance.transform.position;
            // Only X comes from the projection. For example, a projected local position of (0.2,
            // 0.5, -1) with the line at local (0, 1.5, 2) becomes (0.2, 1.5, 2).
            raisedLocalPosition = new Vector3(raisedLocalPosition.x, raisedLineLocalPosition.y, raisedLineLocalPosition.z);
            PositionHelper.SetPosition(gameObject, raisedLocalPosition);
            PositionHelper.SmoothPositionFromOffset(gameObject, Vector3.forward * 0.5f, _dropTransitionTime);

            // Align the card with the camera, tilted so that it faces the player
            var cameraRotation = Quaternion.LookRotation(camera.transform.forward, camera.transform.up);
            // Rotating -90 degrees about X turns the camera-aligned rotation so the card's face
            // points at the camera.
            var facingRotation = cameraRotation * Quaternion.Euler(-90f, 0f, 0f);
            PositionHelper.SetRotation(gameObject, facingRotation);
        }

        public override void Deactivate(GameContext gameState = null)
        {
            // The same transition time is used to return, and the target is the pose saved by the
            // last Activate that got past its guard.
            PositionHelper.SmoothPosition(gameObject, _originalPosition, _dropTransitionTime);
            PositionHelper.SmoothRotation(gameObject, _originalRotation, _dropTransitionTime);
        }
    }
}
