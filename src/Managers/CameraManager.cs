/*
 * Switches a Cinemachine third-person follow camera between a zoomed view of one board position
 * and a wide dungeon overview. Start captures the follow component's arm length and camera
 * distance as the overview framing, so each zoom or overview call only swaps the target position,
 * those two settings and the visibility of a list of objects hidden while zoomed.
 */
using System.Collections.Generic;
using Unity.Cinemachine;
using UnityEngine;

namespace Managers
{
    public class CameraManager : MonoBehaviour
    {
        [SerializeField]
        private CinemachineThirdPersonFollow _cinemachineThirdPersonFollow;
        [SerializeField]
        private Transform _cameraTargetTransform;
        [SerializeField]
        private Transform _dungeonOverviewTransform;
        [SerializeField]
        private float _zoomArmLength;
        [SerializeField]
        private float _zoomCameraDistance;
        [SerializeField] 
        private float _zoomOffsetZ;

        [SerializeField]
        private List<GameObject> _objectsToHideDuringZoom;

        private float _overviewArmLength;
        private float _overviewCameraDistance;

        private void Start()
        {
            // Whatever the follow component holds when Start runs becomes the overview framing
            // that MoveCameraToDungeonOverview restores later.
            _overviewArmLength = _cinemachineThirdPersonFollow.VerticalArmLength;
            _overviewCameraDistance = _cinemachineThirdPersonFollow.CameraDistance;
        }

        public void MoveCameraToDungeonOverview()
        {
            ZoomCameraTarget(_dungeonOverviewTransform.position);
            // The overview target uses the overview transform's position as is, without the zoom Z
            // offset.
            _cameraTargetTransform.position = _dungeonOverviewTransform.position;
            _cinemachineThirdPersonFollow.VerticalArmLength = _overviewArmLength;
            _cinemachineThirdPersonFollow.CameraDistance = _overviewCameraDistance;
            _objectsToHideDuringZoom.ForEach(obj => obj.SetActive(true));
        }

        public void ZoomCameraTarget(MonoBehaviour component)
        {
            ZoomCameraTarget(component.transform.position);
        }

        public void ZoomCameraTarget(Vector3 targetPosition)
        {
            // The offset is applied along world Z only; for example, a target at (2, 0, 5) with an
            // offset of -3 puts the camera target at (2, 0, 2).
            _cameraTargetTransform.position = targetPosition + new Vector3(0f, 0f, _zoomOffsetZ);
            _cinemachineThirdPersonFollow.VerticalArmLength = _zoomArmLength;
            _cinemachineThirdPersonFollow.CameraDistance = _zoomCameraDistance;
            // These objects stay hidden until MoveCameraToDungeonOverview shows them again.
            _objectsToHideDuringZoom.ForEach(obj => obj.SetActive(false));
        }
    }
}
