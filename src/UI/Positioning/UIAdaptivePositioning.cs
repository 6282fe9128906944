/*
 * Computes a position for a tooltip-like RectTransform so it sits beside a source object and stays
 * on screen, storing the result in the inherited X and Y. The source can be a UI rect, or a world
 * object measured through its renderer or its position. Side, distance and offset come from
 * inspector fields or from a placement delegate set at runtime. Placement tries the chosen side,
 * then a side turned toward the screen centre, then that side's opposite, and finally clamps
 * around the source centre. The result is converted into the parent's local space when the target
 * has a RectTransform parent.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace UI.Positioning
{
    public class UIAdaptivePositioning : UIPositioning
    {
        /// <summary>
        /// Static scratch arrays for GetWorldCorners, so a refresh allocates no corner arrays; A
        /// holds the source's corners and B the tooltip's.
        /// </summary>
        private static readonly Vector3[] _cornersBufferA = new Vector3[4];

        private static readonly Vector3[] _cornersBufferB = new Vector3[4];

        [SerializeField]
        private UIPositioningSide _side;

        /// <summary>
        /// Gap in screen pixels between the source bounds and the near edge of the tooltip.
        /// </summary>
        [SerializeField]
        private int _distance;

        /// <summary>
        /// When set, the measured size grows to cover every active child rect, including children
        /// that extend beyond the root.
        /// </summary>
        [SerializeField]
        private bool _measureVisibleChildren;

        /// <summary>
        /// For Left and Right placement, aligns the tooltip's top edge with the source's top
        /// instead of centring it vertically.
        /// </summary>
        [SerializeField]
        private bool _alignTopWhenBeside;

        /// <summary>
        /// For world-space sources, projects the renderer's local box through its transform instead
        /// of using the axis-aligned world box, which gives tighter bounds on rotated objects.
        /// </summary>
        [SerializeField]
        private bool _measureOrientedBounds;

        /// <summary>
        /// Takes precedence over _measureVisibleChildren and measures only enabled graphics that
        /// are not fully transparent.
        /// </summary>
        [SerializeField]
        private bool _measureContentOnly;

        /// <summary>
        /// When set, it is called on every Refresh and overrides _side and _distance, and it also
        /// supplies an extra offset.
        /// </summary>
        private Func<UIAdaptivePlacement> _placementSource;

        private Transform _sourceTransform;

        /// <summary>
        /// Falls back to this component's own transform when no source was assigned.
        /// </summary>
        private Transform SourceTransform => _sourceTransform != null ? _sourceTransform : transform;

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
            // Non-UI targets get a zero position and no placement.
            RectTransform rectTransform = targetTransform as RectTransform;
            if (rectTransform == null)
            {
                X = 0;
                Y = 0;
                return;
            }
            // Overlay canvases yield a null camera, which RectTransformUtility treats as plain
            // screen space.
            Camera eventCamera = GetEventCamera(rectTransform.GetComponentInParent<Canvas>());
            Transform sourceTransform = SourceTransform;
            // UI sources are measured from their rect corners; any other source is measured
            // through its renderer or its projected position.
            Rect sourceBounds = ((!(sourceTransform is RectTransform sourceRect)) ? GetWorldSpaceScreenBounds(sourceTransform, eventCamera, _measureOrientedBounds) : GetScreenBounds(sourceRect, eventCamera, _cornersBufferA));
            Rect visibleScreenBounds = GetVisibleScreenBounds(rectTransform, eventCamera);
            Vector2 screenSize = new Vector2(Screen.width, Screen.height);
            Vector2 center = sourceBounds.center;
            Vector2 screenCenter = screenSize * 0.5f;
            UIPositioningSide side = _side;
            int distance = _distance;
            Vector2 offset = Vector2.zero;
            if (_placementSource != null)
            {
                UIAdaptivePlacement placement = _placementSource();
                side = placement.Side;
                distance = placement.Distance;
                offset = placement.Offset;
            }
            // E.g. Top fails near the top edge for a source in the right half of the screen: the
            // fallback picks Left, and if Left also fails, its opposite Right is tried.
            if (!TryPositionForSide(side, sourceBounds, visibleScreenBounds.size, screenSize, distance, _alignTopWhenBeside, out var tooltipCenter))
            {
                side = GetFallbackTowardCenter(side, center, screenCenter);
                if (!TryPositionForSide(side, sourceBounds, visibleScreenBounds.size, screenSize, distance, _alignTopWhenBeside, out tooltipCenter))
                {
                    if (!TryPositionForSide(GetOpposite(side), sourceBounds, visibleScreenBounds.size, screenSize, distance, _alignTopWhenBeside, out tooltipCenter))
                    {
                        // Last resort: the tooltip is clamped onto the screen around the source
                        // centre, even if it covers the source.
                        Vector2 halfSize = visibleScreenBounds.size * 0.5f;
                        tooltipCenter = new Vector2(Mathf.Clamp(center.x, halfSize.x, screenSize.x - halfSize.x), Mathf.Clamp(center.y, halfSize.y, screenSize.y - halfSize.y));
                    }
                }
            }
            Rect screenBounds = GetScreenBounds(rectTransform, eventCamera, _cornersBufferB);
            // Placement was computed for the visible bounds, but the rect itself is what moves, so
            // the gap between the two centres is added back. E.g. a child extending 20px above the
            // root raises the visible centre by 10px; adding the -10px difference lowers the root
            // so the visible area lands where planned.
            tooltipCenter += screenBounds.center - visibleScreenBounds.center;
            if (!(rectTransform.parent is RectTransform parentRect))
            {
                X = Mathf.RoundToInt(tooltipCenter.x + offset.x);
                Y = Mathf.RoundToInt(tooltipCenter.y + offset.y);
            }
            else
            {
                // Here the offset is added in the parent's local units, while the branch above
                // adds it in screen pixels.
                RectTransformUtility.ScreenPointToLocalPointInRectangle(parentRect, tooltipCenter, eventCamera, out var localPoint);
                localPoint += offset;
                X = Mathf.RoundToInt(localPoint.x);
                Y = Mathf.RoundToInt(localPoint.y);
            }
        }

        /// <summary>
        /// Places the tooltip on one side of the source and reports whether it fits along that
        /// side's axis. The other axis is clamped into the screen, so only the placement axis can
        /// fail. E.g. Top with source yMax 900, distance 10 and height 200 on a 1080-pixel-high
        /// screen gives centre 1010 and top 1110, which exceeds 1080, so it fails.
        /// </summary>
        private static bool TryPositionForSide(UIPositioningSide side, Rect sourceBounds, Vector2 tooltipSize, Vector2 screenSize, int distance, bool alignTopWhenBeside, out Vector2 tooltipCenter)
        {
            float halfWidth = tooltipSize.x * 0.5f;
            float halfHeight = tooltipSize.y * 0.5f;
            float besideY = (alignTopWhenBeside ? (sourceBounds.yMax - halfHeight) : sourceBounds.center.y);
            float leftX = sourceBounds.xMin - distance - halfWidth;
            float rightX = sourceBounds.xMax + distance + halfWidth;
            float aboveY = sourceBounds.yMax + distance + halfHeight;
            float belowY = sourceBounds.yMin - distance - halfHeight;
            switch (side)
            {
            case UIPositioningSide.Top:
                tooltipCenter = new Vector2(sourceBounds.center.x, aboveY);
                tooltipCenter.x = Mathf.Clamp(tooltipCenter.x, halfWidth, screenSize.x - halfWidth);
                return tooltipCenter.y + halfHeight <= screenSize.y;
            case UIPositioningSide.Bottom:
                tooltipCenter = new Vector2(sourceBounds.center.x, belowY);
                tooltipCenter.x = Mathf.Clamp(tooltipCenter.x, halfWidth, screenSize.x - halfWidth);
                return tooltipCenter.y - halfHeight >= 0f;
            case UIPositioningSide.Left:
                tooltipCenter = new Vector2(leftX, besideY);
                tooltipCenter.y = Mathf.Clamp(tooltipCenter.y, halfHeight, screenSize.y - halfHeight);
                return tooltipCenter.x - halfWidth >= 0f;
            case UIPositioningSide.Right:
                tooltipCenter = new Vector2(rightX, besideY);
                tooltipCenter.y = Mathf.Clamp(tooltipCenter.y, halfHeight, screenSize.y - halfHeight);
                return tooltipCenter.x + halfWidth <= screenSize.x;
            // An unknown side never fits, which sends the caller on to the fallbacks.
            default:
                tooltipCenter = sourceBounds.center;
                return false;
            }
        }

        /// <summary>
        /// Turns a vertical side into the horizontal side facing the more open half of the screen,
        /// and a horizontal side into the vertical one. E.g. a source right of centre falls back to
        /// Left, and one above centre falls back to Bottom; a source exactly at the centre also
        /// gets Left or Bottom.
        /// </summary>
        private static UIPositioningSide GetFallbackTowardCenter(UIPositioningSide side, Vector2 sourceCenter, Vector2 screenCenter)
        {
            switch (side)
            {
            case UIPositioningSide.Top:
            case UIPositioningSide.Bottom:
                if (sourceCenter.x >= screenCenter.x)
                {
                    return UIPositioningSide.Left;
                }
                return UIPositioningSide.Right;
            case UIPositioningSide.Left:
            case UIPositioningSide.Right:
                if (sourceCenter.y >= screenCenter.y)
                {
                    return UIPositioningSide.Bottom;
                }
                return UIPositioningSide.Top;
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

        /// <summary>
        /// Screen bounds of a non-UI object. Camera.main is preferred over the canvas camera, and
        /// the eight corners of the first renderer found on the object or its children are
        /// projected to find their min and max. With no renderer the result is a zero-size rect at
        /// the object's projected position, and with no camera a zero-size rect at the screen
        /// centre.
        /// </summary>
        private static Rect GetWorldSpaceScreenBounds(Transform t, Camera eventCamera, bool oriented)
        {
            Camera camera = ((Camera.main != null) ? Camera.main : eventCamera);
            if (camera == null)
            {
                Vector2 screenCenter = new Vector2(Screen.width * 0.5f, Screen.height * 0.5f);
                return new Rect(screenCenter.x, screenCenter.y, 0f, 0f);
            }
            Renderer sourceRenderer = t.GetComponentInChildren<Renderer>();
            if (sourceRenderer != null)
            {
                Bounds bounds = (oriented ? sourceRenderer.localBounds : sourceRenderer.bounds);
                // Local bounds need the renderer's matrix to reach world space; world bounds are
                // already there, so identity leaves them unchanged.
                Matrix4x4 toWorld = (oriented ? sourceRenderer.localToWorldMatrix : Matrix4x4.identity);
                Vector2 min = new Vector2(float.MaxValue, float.MaxValue);
                Vector2 max = new Vector2(float.MinValue, float.MinValue);
                Vector3 center = bounds.center;
                Vector3 extents = bounds.extents;
                for (int i = -1; i <= 1; i += 2)
                {
                    for (int j = -1; j <= 1; j += 2)
                    {
                        for (int k = -1; k <= 1; k += 2)
                        {
                                            Vector3 point = center + new Vector3(extents.x * i, extents.y * j, extents.z * k);
                                            Vector3 worldPoint = toWorld.MultiplyPoint3x4(point);
                                            Vector2 screenCorner = camera.WorldToScreenPoint(worldPoint);
                                            min = Vector2.Min(min, screenCorner);
                            max = Vector2.Max(max, screenCorner);
                        }
                    }
                }
                return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
            }
            Vector2 screenPoint = camera.WorldToScreenPoint(t.position);
            return new Rect(screenPoint.x, screenPoint.y, 0f, 0f);
        }

        /// <summary>
        /// Size used for the fit tests. Content-only measuring wins if set; otherwise the union
        /// with all active child rects if that flag is set; otherwise the root rect alone.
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
            RectTransform[] childRects = tooltipRect.GetComponentsInChildren<RectTransform>();
            foreach (RectTransform rectTransform in childRects)
            {
                if (rectTransform != tooltipRect)
                {
                    Rect childBounds = GetScreenBounds(rectTransform, eventCamera, _cornersBufferB);
                    screenBounds = Rect.MinMaxRect(Mathf.Min(screenBounds.xMin, childBounds.xMin), Mathf.Min(screenBounds.yMin, childBounds.yMin), Mathf.Max(screenBounds.xMax, childBounds.xMax), Mathf.Max(screenBounds.yMax, childBounds.yMax));
                }
            }
            return screenBounds;
        }

        /// <summary>
        /// Union of the graphics below the root, skipping disabled, inactive and fully transparent
        /// ones; if none qualify, the root bounds are returned unchanged.
        /// </summary>
        private Rect GetContentScreenBounds(RectTransform tooltipRect, Camera eventCamera, Rect rootBounds)
        {
            bool hasContent = false;
            Rect result = rootBounds;
            Graphic[] graphics = tooltipRect.GetComponentsInChildren<Graphic>(false);
            foreach (Graphic graphic in graphics)
            {
                if (!(graphic.transform == tooltipRect) && graphic.enabled && !(graphic.color.a <= 0f))
                {
                    Rect screenBounds = GetScreenBounds(graphic.rectTransform, eventCamera, _cornersBufferB);
                    result = (hasContent ? Rect.MinMaxRect(Mathf.Min(result.xMin, screenBounds.xMin), Mathf.Min(result.yMin, screenBounds.yMin), Mathf.Max(result.xMax, screenBounds.xMax), Mathf.Max(result.yMax, screenBounds.yMax)) : screenBounds);
                    hasContent = true;
                }
            }
            return result;
        }

        /// <summary>
        /// Projects the four world corners to screen and takes their min and max, so rotated or
        /// tilted rects yield an enclosing axis-aligned box.
        /// </summary>
        private static Rect GetScreenBounds(RectTransform rectTransform, Camera eventCamera, Vector3[] cornersBuffer)
        {
            rectTransform.GetWorldCorners(cornersBuffer);
            Vector2 min = RectTransformUtility.WorldToScreenPoint(eventCamera, cornersBuffer[0]);
            Vector2 max = min;
            for (int i = 1; i < 4; i++)
            {
                Vector2 corner = RectTransformUtility.WorldToScreenPoint(eventCamera, cornersBuffer[i]);
                min = Vector2.Min(min, corner);
                max = Vector2.Max(max, corner);
            }
            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }

        /// <summary>
        /// Null both for overlay canvases and for targets outside any canvas, which means
        /// screen-space conversion.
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
