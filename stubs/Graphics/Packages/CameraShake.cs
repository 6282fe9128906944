// Stand-in for the CameraShake package (gasgiant's MIT "Camera Shake"): shakes are accepted; the camera does not move.
using System;
using UnityEngine;

namespace CameraShake
{
    public interface ICameraShake
    {
    }

    public class PerlinShake : ICameraShake
    {
        public PerlinShake(Params parameters, float maxAmplitude = 1f, Vector3? sourcePosition = null, bool manualStrengthControl = false) { }

        [Serializable]
        public class Params
        {
        }
    }

    public class CameraShaker : MonoBehaviour
    {
        public void RegisterShake(ICameraShake shake) { }
    }
}
