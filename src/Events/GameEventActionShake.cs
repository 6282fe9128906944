/*
 * Feedback action that, on each Activate, builds a fresh Perlin shake from inspector-set
 * parameters and registers it with the assigned camera shaker.
 */
using CameraShake;
using UnityEngine;

namespace Events
{
    public class GameEventActionShake : GameEventAction
    {
        [SerializeField]
        private CameraShaker _cameraShaker;

        [SerializeField]
        private PerlinShake.Params _shakeParams;

        public override void ActivateLogic()
        {
            _cameraShaker.RegisterShake(new PerlinShake(_shakeParams));
        }
    }
}
