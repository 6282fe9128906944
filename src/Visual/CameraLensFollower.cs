using UnityEngine;

namespace Visual
{
    /// <summary>
    /// Mirrors a parent camera's lens onto a child camera so the two always share one
    /// projection, whatever either of them does.
    /// 
    /// It copies rather than being given a value: the parent can switch between
    /// orthographic and perspective, and live values cannot drift apart.
    /// </summary>
    [ExecuteAlways]
    [DefaultExecutionOrder(10_000)]
    [RequireComponent(typeof(Camera))]
    public class CameraLensFollower : MonoBehaviour
    {
        /// <summary>
        /// The execution order of 10,000 places this LateUpdate after ordinary scripts, so it
        /// copies the lens the parent ends the frame with.
        /// </summary>
        private Camera _camera;
        private Camera _source;

        private void OnEnable()
        {
            _camera = GetComponent<Camera>();
            // The parent camera is looked up only on enable. After reparenting, disable and
            // re-enable this component to pick up the new parent.
            _source = transform.parent != null ? transform.parent.GetComponent<Camera>() : null;
            Follow();
        }

        private void LateUpdate()
        {
            Follow();
        }

        private void Follow()
        {
            // With no Camera on the parent, this component does nothing and the child keeps its
            // own lens.
            if (_camera == null || _source == null)
            {
                return;
            }

            // Both the orthographic size and the field of view are copied whatever the mode. A
            // later mode switch on the parent then finds the child already matching.
            _camera.orthographic = _source.orthographic;
            _camera.orthographicSize = _source.orthographicSize;
            _camera.fieldOfView = _source.fieldOfView;
            _camera.nearClipPlane = _source.nearClipPlane;
            _camera.farClipPlane = _source.farClipPlane;
        }
    }
}
