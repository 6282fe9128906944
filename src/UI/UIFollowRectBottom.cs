using UnityEngine;

namespace UI
{
    public class UIFollowRectBottom : MonoBehaviour
    {
        [SerializeField] private RectTransform _target;
        [SerializeField] private float _offset;

        // Follows right before canvases render, so the target's final layout for the frame is used.
        private void OnEnable()
        {
            Canvas.willRenderCanvases += Follow;
        }

        private void OnDisable()
        {
            Canvas.willRenderCanvases -= Follow;
        }

        /// <summary>
        /// Only the y coordinate follows; x and z keep their own values.
        /// </summary>
        private void Follow()
        {
            if (_target == null) return;

            float targetY = TargetBottomInParentSpace() + _offset;

            Vector3 local = transform.localPosition;
            // Skipping an unchanged position avoids marking the layout dirty every frame.
            if (Mathf.Approximately(local.y, targetY)) return;

            local.y = targetY;
            transform.localPosition = local;
        }

        private readonly Vector3[] _corners = new Vector3[4];

        // Transform.InverseTransformPoint already composes the parent's own ancestry, so no extra
        // localPosition.y offset is added here.
        private float TargetBottomInParentSpace()
        {
            _target.GetWorldCorners(_corners);
            // World corners start at bottom-left, so index 0 gives the target's bottom edge.
            Vector3 bottomWorld = _corners[0];
            if (transform.parent == null) return bottomWorld.y;
            return transform.parent.InverseTransformPoint(bottomWorld).y;
        }

        [ContextMenu("Capture offset")]
        private void CaptureOffset()
        {
            if (_target == null) return;
            _offset = transform.localPosition.y - TargetBottomInParentSpace();
        }
    }
}
