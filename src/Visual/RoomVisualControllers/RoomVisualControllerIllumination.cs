/*
 * Switches illumination on the assigned render object through its IlluminationController.
 */
using UnityEngine;

namespace Visual.RoomVisualControllers
{
    public class RoomVisualControllerIllumination : RoomVisualController
    {
        public override void Activate()
        {
            // Activate warns when the render object or its controller is missing; Deactivate
            // returns silently in the same case.
            if (_renderObject == null || _renderObject.GetComponent<IlluminationController>() == null)
            {
                Debug.LogWarning("RoomVisualControllerIllumination Activate: IlluminationController component not found on render object." + gameObject.name);
                return;
            }

            _renderObject.GetComponent<IlluminationController>().EnableIllumination();
        }

        public override void Deactivate()
        {
            if (_renderObject == null || _renderObject.GetComponent<IlluminationController>() == null) return;

            _renderObject.GetComponent<IlluminationController>().DisableIllumination();
        }
    }
}
