// Stand-in for the CameraShake package (gasgiant's MIT "Camera Shake"): shakes are registered and kept; the camera does not move.
using System;
using System.Collections.Generic;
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
        readonly List<ICameraShake> m_Shakes = new List<ICameraShake>();

        public void RegisterShake(ICameraShake shake) => m_Shakes.Add(shake);
    }
}
