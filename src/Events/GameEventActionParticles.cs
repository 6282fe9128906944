/*
 * Feedback action whose Activate call, through ActivateLogic, starts the particle system assigned
 * in the inspector.
 */
using UnityEngine;

namespace Events
{
    // Plays an authored ParticleSystem in place.
    public class GameEventActionParticles : GameEventAction
    {
        [SerializeField]
        private ParticleSystem _particleSystem;

        public override void ActivateLogic()
        {
            _particleSystem.Play();
        }
    }
}
