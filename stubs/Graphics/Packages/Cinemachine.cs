// Stand-in for Unity.Cinemachine (Cinemachine 3): the third-person follow's arm values kept; no camera is driven.
using UnityEngine;

namespace Unity.Cinemachine
{
    public class CinemachineThirdPersonFollow : MonoBehaviour
    {
        public float VerticalArmLength = 0.4f;
        public float CameraDistance = 2f;
    }
}
