/*
 * Turns each light in the inspector array on or off; the render object is not used.
 */
using UnityEngine;

namespace Visual.RoomVisualControllers
{
    public class RoomVisualControllerLights : RoomVisualController
    {
        [SerializeField] private Light[] _lights;

        public override void Activate()
        {
            // Lights are toggled through their enabled flag, leaving their GameObjects active.
            foreach (Light light in _lights)
            {
                light.enabled = true;
            }
        }

        public override void Deactivate()
        {
            foreach (Light light in _lights)
            {
                light.enabled = false;
            }
        }

    }
}
