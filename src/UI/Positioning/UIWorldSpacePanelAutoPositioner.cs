/*
 * Moves a UI panel so it sits next to the screen projection of a world object without leaving the
 * screen. It projects the target through the given camera, else Camera.main, else the canvas
 * camera. It then measures the panel's current screen size and tries Top, the side facing the
 * screen centre, Bottom and the remaining side, taking the first that fits fully; if none fits,
 * the Top position is clamped onto the screen. The chosen point is converted to a world point on
 * the parent rect's plane and assigned to the panel, and the return value tells whether that
 * happened.
 */
using UnityEngine;

namespace UI.Positioning
{
    public static class UIWorldSpacePanelAutoPositioner
    {
        private enum Placement
        {
            Top = 0,
            Left = 1,
            Right = 2,
            Bottom = 3
        }

        private static readonly Vector3[] _cornersBuffer = new Vector3[4];

        public static bool TryAutoPosition(RectTransform panelRect, Transform worldTarget, float offset, Canvas canvas = null, Camera worldCamera = null)
        {
            if (panelRect == null || worldTarget == null)
            {
                return false;
            }
            RectTransform parentRect = panelRect.parent as RectTransform;
            if (parentRect == null)
            {
                return false;
            }
            // Applies pending layout so the measured panel size is current.
            Canvas.ForceUpdateCanvases();
            Camera eventCamera = GetEventCamera(canvas);
            Camera camera = ((worldCamera != null) ? worldCamera : ((Camera.main != null) ? Camera.main : eventCamera));
            if (camera == null)
            {
                return false;
            }
            Vector3 targetScreen = camera.WorldToScreenPoint(worldTarget.position);
            Vector2 sourceScreenPoint = new Vector2(targetScreen.x, targetScreen.y);
            Rect screenBounds = GetScreenBounds(panelRect, eventCamera, _cornersBuffer);
            Vector2 size = screenBounds.size;
            Vector2 screenSize = new Vector2(Screen.width, Screen.height);
            // E.g. a target in the left half of the screen gives the order Top, Right, Bottom,
            // Left.
            Placement facingSide = ((sourceScreenPoint.x < screenSize.x * 0.5f) ? Placement.Right : Placement.Left);
            Placement[] order = new Placement[4]
            {
                Placement.Top,
                facingSide,
                Placement.Bottom,
                (facingSide == Placement.Left) ? Placement.Right : Placement.Left
            };
            // Starts at the target point; the out argument of each try overwrites it.
            Vector2 screenCenter = sourceScreenPoint;
            bool placed = false;
            foreach (Placement candidate in order)
            {
                if (TryGetCenterForPlacement(candidate, sourceScreenPoint, size, screenSize, offset, out screenCenter))
                {
                    placed = true;
                    break;
                }
            }
            if (!placed)
            {
                // The fallback clamps both axes around the Top position, so the panel may cover
                // the target.
                screenCenter = ClampCenterToScreen(GetCenterForPlacement(Placement.Top, sourceScreenPoint, size, offset), size, screenSize);
            }
            // If the screen point cannot be mapped onto the parent's plane, the panel keeps its
            // old position and false is returned.
            if (!RectTransformUtility.ScreenPointToWorldPointInRectangle(parentRect, screenCenter, eventCamera, out var worldPoint))
            {
                return false;
            }
            panelRect.position = worldPoint;
            return true;
        }

        /// <summary>
        /// The axis across the placement direction is clamped first, so only the axis pointing away
        /// from the target can make a candidate fail.
        /// </summary>
        private static bool TryGetCenterForPlacement(Placement placement, Vector2 sourceScreenPoint, Vector2 panelSize, Vector2 screenSize, float offset, out Vector2 screenCenter)
        {
            screenCenter = GetCenterForPlacement(placement, sourceScreenPoint, panelSize, offset);
            float halfWidth = panelSize.x * 0.5f;
            float halfHeight = panelSize.y * 0.5f;
            if (placement == Placement.Top || placement == Placement.Bottom)
            {
                screenCenter.x = Mathf.Clamp(screenCenter.x, halfWidth, screenSize.x - halfWidth);
            }
            else
            {
                screenCenter.y = Mathf.Clamp(screenCenter.y, halfHeight, screenSize.y - halfHeight);
            }
            return IsFullyOnScreen(screenCenter, panelSize, screenSize);
        }

        /// <summary>
        /// The offset is the gap between the target point and the panel's near edge. E.g. Top with
        /// target y 500, panel height 100 and offset 20 gives centre y 570.
        /// </summary>
        private static Vector2 GetCenterForPlacement(Placement placement, Vector2 sourceScreenPoint, Vector2 panelSize, float offset)
        {
            float halfWidth = panelSize.x * 0.5f;
            float halfHeight = panelSize.y * 0.5f;
            return placement switch
            {
                Placement.Top => new Vector2(sourceScreenPoint.x, sourceScreenPoint.y + halfHeight + offset),
                Placement.Left => new Vector2(sourceScreenPoint.x - halfWidth - offset, sourceScreenPoint.y),
                Placement.Right => new Vector2(sourceScreenPoint.x + halfWidth + offset, sourceScreenPoint.y),
                Placement.Bottom => new Vector2(sourceScreenPoint.x, sourceScreenPoint.y - halfHeight - offset),
                _ => sourceScreenPoint,
            };
        }

        /// <summary>
        /// Touching a screen edge still counts as fully on screen.
        /// </summary>
        private static bool IsFullyOnScreen(Vector2 screenCenter, Vector2 panelSize, Vector2 screenSize)
        {
            float halfWidth = panelSize.x * 0.5f;
            float halfHeight = panelSize.y * 0.5f;
            float left = screenCenter.x - halfWidth;
            float right = screenCenter.x + halfWidth;
            float bottom = screenCenter.y - halfHeight;
            float top = screenCenter.y + halfHeight;
            if (left >= 0f && right <= screenSize.x && bottom >= 0f)
            {
                return top <= screenSize.y;
            }
            return false;
        }

        private static Vector2 ClampCenterToScreen(Vector2 screenCenter, Vector2 panelSize, Vector2 screenSize)
        {
            float halfWidth = panelSize.x * 0.5f;
            float halfHeight = panelSize.y * 0.5f;
            return new Vector2(Mathf.Clamp(screenCenter.x, halfWidth, screenSize.x - halfWidth), Mathf.Clamp(screenCenter.y, halfHeight, screenSize.y - halfHeight));
        }

        /// <summary>
        /// Projects the four world corners to screen and returns the axis-aligned box around them.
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
        /// A null canvas or an overlay canvas gives a null camera, which RectTransformUtility
        /// treats as plain screen coordinates.
        /// </summary>
        private static Camera GetEventCamera(Canvas canvas)
        {
            if (canvas == null || canvas.renderMode == RenderMode.ScreenSpaceOverlay)
            {
                return null;
            }
            return canvas.worldCamera;
        }
    }
}
