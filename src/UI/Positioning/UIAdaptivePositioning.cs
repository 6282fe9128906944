using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Positioning
{
    /// <summary>
    /// Computes X and Y as the position a tooltip or panel should take beside its source, keeping
    /// it fully on screen. The base position comes from screen space, and the parent's local space
    /// is used when the target has a RectTransform parent.
    /// </summary>
    public class UIAdaptivePositioning : UIPositioning
    {
        /// <summary>
        /// Reusable corner buffers avoid allocating on every refresh. Because they are static, they
        /// are shared by every instance, so refreshes must not run concurrently.
        /// </summary>
        private static readonly Vector3[] _cornersBufferA = new Vector3[4];

        private static readonly Vector3[] _cornersBufferB = new Vector3[4];

        [SerializeField]
        private UIPositioningSide _side;

        [SerializeField]
        private int _distance;

        [SerializeField]
        private bool _measureVisibleChildren;

        [SerializeField]
        private bool _alignTopWhenBeside;

        [SerializeField]
        private bool _measureOrientedBounds;

        [SerializeField]
        private bool _measureContentOnly;

        /// <summary>
        /// When set, this is queried on every refresh and overrides the serialized side and
        /// distance, and it also adds an offset.
        /// </summary>
        private Func<UIAdaptivePlacement> _placementSource;

        private Transform _sourceTransform;

        private Transform SourceTransform => _sourceTransform != null ? _sourceTransform : base.transform;

        public void SetSourceTransform(Transform sourceTransform)
        {
            _sourceTransform = sourceTransform;
        }

        public void SetPlacementSource(Func<UIAdaptivePlacement> placementSource)
        {
            _placementSource = placementSource;
        }

        public override void Refresh(Transform targetTransform)
        {
            // A target that is not a RectTransform cannot be measured, so the position falls back
            // to the origin.
            RectTransform rectTransform = targetTransform as RectTransform;
            if (rectTransform == null)
            {
                base.X = 0;
                base.Y = 0;
                return;
            }
            Camera eventCamera = GetEventCamera(rectTransform.GetComponentInParent<Canvas>());
            Transform sourceTransform = SourceTransform;
            // A UI source is measured from its rect corners. Any other transform is treated as a
            // world object and projected through a camera.
            Rect sourceBounds = ((!(sourceTransform is RectTransform rectTransform2)) ? GetWorldSpaceScreenBounds(sourceTransform, eventCamera, _measureOrientedBounds) : GetScreenBounds(rectTransform2, eventCamera, _cornersBufferA));
            // The visible bounds can be smaller or larger than the target's own rect, depending on
            // the measure flags. These bounds decide whether the target fits on screen.
            Rect visibleScreenBounds = GetVisibleScreenBounds(rectTransform, eventCamera);
            Vector2 vector = new Vector2(Screen.width, Screen.height);
            Vector2 center = sourceBounds.center;
            Vector2 vector2 = vector * 0.5f;
            UIPositioningSide uIPositioningSide = _side;
            int num = _distance;
            Vector2 zero = Vector2.zero;
            if (_placementSource != null)
            {
                UIAdaptivePlacement uIAdaptivePlacement = _placementSource();
                uIPositioningSide = uIAdaptivePlacement.Side;
                num = uIAdaptivePlacement.Distance;
                zero = uIAdaptivePlacement.Offset;
            }
            // The order of attempts is the requested side, then a perpendicular side facing the
            // screen centre, then that side's opposite. If none fits, the centre is clamped onto
            // the screen.
            if (!TryPositionForSide(uIPositioningSide, sourceBounds, visibleScreenBounds.size, vector, num, _alignTopWhenBeside, out var tooltipCenter))
            {
                uIPositioningSide = GetFallbackTowardCenter(uIPositioningSide, center, vector2);
                if (!TryPositionForSide(uIPositioningSide, sourceBounds, visibleScreenBounds.size, vector, num, _alignTopWhenBeside, out tooltipCenter))
                {
                    if (!TryPositionForSide(GetOpposite(uIPositioningSide), sourceBounds, visibleScreenBounds.size, vector, num, _alignTopWhenBeside, out tooltipCenter))
                    {
                        Vector2 vector4 = visibleScreenBounds.size * 0.5f;
                        // If the target is larger than the screen, the clamp range is inverted and
                        // Mathf.Clamp returns the lower bound.
                        tooltipCenter = new Vector2(Mathf.Clamp(center.x, vector4.x, vector.x - vector4.x), Mathf.Clamp(center.y, vector4.y, vector.y - vector4.y));
                    }
                }
            }
            Rect screenBounds = GetScreenBounds(rectTransform, eventCamera, _cornersBufferB);
            // Placement was computed for the visible bounds, so the result is shifted by their
            // offset from the rect centre. This puts the visible content, not the rect, at the
            // chosen spot. For example, content centred 10px left of the rect moves the rect 10px
            // right.
            tooltipCenter += screenBounds.center - visibleScreenBounds.center;
            if (!(((Transform)rectTransform).parent is RectTransform rectTransform3))
            {
                // With no RectTransform parent, the screen position is used directly.
                base.X = Mathf.RoundToInt(tooltipCenter.x + zero.x);
                base.Y = Mathf.RoundToInt(tooltipCenter.y + zero.y);
            }
            else
            {
                // Converts the screen point into the parent's local space so it can be used as a
                // local position.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(rectTransform3, tooltipCenter, eventCamera, out var localPoint);
                localPoint += zero;
                base.X = Mathf.RoundToInt(localPoint.x);
                base.Y = Mathf.RoundToInt(localPoint.y);
            }
        }

        /// <summary>
        /// Computes the target centre for one side at the given distance from the source and clamps
        /// it along the other axis. It returns false only when the chosen side runs off the screen
        /// edge.
        /// </summary>
        private static bool TryPositionForSide(UIPositioningSide side, Rect sourceBounds, Vector2 tooltipSize, Vector2 screenSize, int distance, bool alignTopWhenBeside, out Vector2 tooltipCenter)
        {
            float num = tooltipSize.x * 0.5f;
            float num2 = tooltipSize.y * 0.5f;
            // With alignTopWhenBeside, the target's top edge lines up with the source's top edge
            // instead of centring the two vertically.
            float num3 = (alignTopWhenBeside ? (sourceBounds.yMax - num2) : sourceBounds.center.y);
            float x = sourceBounds.xMin - (float)distance - num;
            float x2 = sourceBounds.xMax + (float)distance + num;
            float yMax = sourceBounds.yMax + (float)distance + num2;
            float yMin = sourceBounds.yMin - (float)distance - num2;
            switch (side)
            {
            case UIPositioningSide.Top:
                tooltipCenter = new Vector2(sourceBounds.center.x, yMax);
                tooltipCenter.x = Mathf.Clamp(tooltipCenter.x, num, screenSize.x - num);
                return tooltipCenter.y + num2 <= screenSize.y;
            case UIPositioningSide.Bottom:
                tooltipCenter = new Vector2(sourceBounds.center.x, yMin);
                tooltipCenter.x = Mathf.Clamp(tooltipCenter.x, num, screenSize.x - num);
                return tooltipCenter.y - num2 >= 0f;
            case UIPositioningSide.Left:
                tooltipCenter = new Vector2(x, num3);
                tooltipCenter.y = Mathf.Clamp(tooltipCenter.y, num2, screenSize.y - num2);
                return tooltipCenter.x - num >= 0f;
            case UIPositioningSide.Right:
                tooltipCenter = new Vector2(x2, num3);
                tooltipCenter.y = Mathf.Clamp(tooltipCenter.y, num2, screenSize.y - num2);
                return tooltipCenter.x + num <= screenSize.x;
            default:
                tooltipCenter = sourceBounds.center;
                return false;
            }
        }

        /// <summary>
        /// Picks a perpendicular side that points toward the screen centre. For example, a source
        /// to the right of centre that cannot take Top or Bottom goes Left.
        /// </summary>
        private static UIPositioningSide GetFallbackTowardCenter(UIPositioningSide side, Vector2 sourceCenter, Vector2 screenCenter)
        {
            switch (side)
            {
            case UIPositioningSide.Top:
            case UIPositioningSide.Bottom:
                if (!(sourceCenter.x >= screenCenter.x))
                {
                    return UIPositioningSide.Right;
                }
                return UIPositioningSide.Left;
            case UIPositioningSide.Left:
            case UIPositioningSide.Right:
                if (!(sourceCenter.y >= screenCenter.y))
                {
                    return UIPositioningSide.Top;
                }
                return UIPositioningSide.Bottom;
            default:
                return UIPositioningSide.Top;
            }
        }

        private static UIPositioningSide GetOpposite(UIPositioningSide side)
        {
            return side switch
            {
                UIPositioningSide.Top => UIPositioningSide.Bottom,
                UIPositioningSide.Bottom => UIPositioningSide.Top,
                UIPositioningSide.Left => UIPositioningSide.Right,
                UIPositioningSide.Right => UIPositioningSide.Left,
                _ => UIPositioningSide.Top,
            };
        }

        private static Rect GetWorldSpaceScreenBounds(Transform t, Camera eventCamera, bool oriented)
        {
            // Prefers the main camera for world objects. If there is none at all, it returns a
            // zero-size rect at the screen centre.
            Camera camera = ((Camera.main != null) ? Camera.main : eventCamera);
            if (camera == null)
            {
                Vector2 vector = new Vector2((float)Screen.width * 0.5f, (float)Screen.height * 0.5f);
                return new Rect(vector.x, vector.y, 0f, 0f);
            }
            Renderer componentInChildren = t.GetComponentInChildren<Renderer>();
            if (componentInChildren != null)
            {
                // In oriented mode, the local bounds are transformed by the renderer's matrix so
                // that rotated objects give tighter screen bounds. Otherwise the
                // world-axis-aligned bounds are used unchanged.
                Bounds bounds = (oriented ? componentInChildren.localBounds : componentInChildren.bounds);
                Matrix4x4 matrix4x = (oriented ? componentInChildren.localToWorldMatrix : Matrix4x4.identity);
                Vector2 a = new Vector2(float.MaxValue, float.MaxValue);
                Vector2 a2 = new Vector2(float.MinValue, float.MinValue);
                Vector3 center = bounds.center;
                Vector3 extents = bounds.extents;
                // Projects all 8 box corners and keeps the screen min and max.
                for (int i = -1; i <= 1; i += 2)
                {
                    for (int j = -1; j <= 1; j += 2)
                    {
                        for (int k = -1; k <= 1; k += 2)
                        {
                                            Vector3 point = center + new Vector3(extents.x * (float)i, extents.y * (float)j, extents.z * (float)k);
                                            Vector3 worldPoint = matrix4x.MultiplyPoint3x4(point);
                                            Vector2 vector2 = camera.WorldToScreenPoint(worldPoint);
                                            a = Vector2.Min(a, vector2);
                            a2 = Vector2.Max(a2, vector2);
                        }
                    }
                }
                return Rect.MinMaxRect(a.x, a.y, a2.x, a2.y);
            }
            // Without a renderer, the source is a single point at the transform's position.
            Vector2 vector3 = camera.WorldToScreenPoint(t.position);
            return new Rect(vector3.x, vector3.y, 0f, 0f);
        }

        /// <summary>
        /// Returns the tooltip's own rect, the bounds of its non-transparent enabled graphics, or
        /// the union with all child rects, depending on the flags. Content-only mode takes
        /// precedence.
        /// </summary>
        private Rect GetVisibleScreenBounds(RectTransform tooltipRect, Camera eventCamera)
        {
            Rect screenBounds = GetScreenBounds(tooltipRect, eventCamera, _cornersBufferB);
            if (_measureContentOnly)
            {
                return GetContentScreenBounds(tooltipRect, eventCamera, screenBounds);
            }
            if (!_measureVisibleChildren)
            {
                return screenBounds;
            }
            RectTransform[] componentsInChildren = tooltipRect.GetComponentsInChildren<RectTransform>();
            foreach (RectTransform rectTransform in componentsInChildren)
            {
                if (!(rectTransform == tooltipRect))
                {
                    Rect screenBounds2 = GetScreenBounds(rectTransform, eventCamera, _cornersBufferB);
                    screenBounds = Rect.MinMaxRect(Mathf.Min(screenBounds.xMin, screenBounds2.xMin), Mathf.Min(screenBounds.yMin, screenBounds2.yMin), Mathf.Max(screenBounds.xMax, screenBounds2.xMax), Mathf.Max(screenBounds.yMax, screenBounds2.yMax));
                }
            }
            return screenBounds;
        }

        private Rect GetContentScreenBounds(RectTransform tooltipRect, Camera eventCamera, Rect rootBounds)
        {
            bool flag = false;
            // If no graphic qualifies, the root bounds are returned unchanged.
            Rect result = rootBounds;
            Graphic[] componentsInChildren = tooltipRect.GetComponentsInChildren<Graphic>(false);
            foreach (Graphic graphic in componentsInChildren)
            {
                // The tooltip root's own graphic and fully transparent or disabled graphics do not
                // count as content.
                if (!(graphic.transform == tooltipRect) && graphic.enabled && !(graphic.color.a <= 0f))
                {
                    Rect screenBounds = GetScreenBounds(graphic.rectTransform, eventCamera, _cornersBufferB);
                    result = (flag ? Rect.MinMaxRect(Mathf.Min(result.xMin, screenBounds.xMin), Mathf.Min(result.yMin, screenBounds.yMin), Mathf.Max(result.xMax, screenBounds.xMax), Mathf.Max(result.yMax, screenBounds.yMax)) : screenBounds);
                    flag = true;
                }
            }
            return result;
        }

        private static Rect GetScreenBounds(RectTransform rectTransform, Camera eventCamera, Vector3[] cornersBuffer)
        {
            rectTransform.GetWorldCorners(cornersBuffer);
            Vector2 vector = RectTransformUtility.WorldToScreenPoint(eventCamera, cornersBuffer[0]);
            Vector2 vector2 = vector;
            for (int i = 1; i < 4; i++)
            {
                Vector2 vector3 = RectTransformUtility.WorldToScreenPoint(eventCamera, cornersBuffer[i]);
                vector = Vector2.Min(vector, vector3);
                vector2 = Vector2.Max(vector2, vector3);
            }
            return Rect.MinMaxRect(vector.x, vector.y, vector2.x, vector2.y);
        }

        /// <summary>
        /// Overlay canvases, and a missing canvas, use a null camera, which is what
        /// RectTransformUtility expects for screen-space overlay.
        /// </summary>
        private static Camera GetEventCamera(Canvas canvas)
        {
            if (canvas == null)
            {
                return null;
            }
            if (canvas.renderMode == RenderMode.ScreenSpaceOverlay)
            {
                return null;
            }
            return canvas.worldCamera;
        }
    }
}
