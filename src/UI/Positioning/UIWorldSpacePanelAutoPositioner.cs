using UnityEngine;

namespace UI.Positioning
{
    /// <summary>
    /// Places a panel next to a world-space target on screen, trying sides in order until one fits
    /// fully.
    /// </summary>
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
            RectTransform rectTransform = ((Transform)panelRect).parent as RectTransform;
            if (rectTransform == null)
            {
                return false;
            }
            // Flushes pending layout so the panel size that is measured is current.
            Canvas.ForceUpdateCanvases();
            Camera eventCamera = GetEventCamera(canvas);
            // The order of preference is the explicit world camera, then the main camera, then the
            // canvas event camera.
            Camera camera = ((worldCamera != null) ? worldCamera : ((!(Camera.main != null)) ? eventCamera : Camera.main));
            if (camera == null)
            {
                return false;
            }
            Vector3 vector = camera.WorldToScreenPoint(worldTarget.position);
            Vector2 sourceScreenPoint = new Vector2(vector.x, vector.y);
            Rect screenBounds = GetScreenBounds(panelRect, eventCamera, _cornersBuffer);
            Vector2 size = screenBounds.size;
            Vector2 vector2 = new Vector2(Screen.width, Screen.height);
            // The horizontal preference faces the screen centre. The order tried is Top, the
            // facing side, Bottom, then the other side.
            Placement placement = ((sourceScreenPoint.x < vector2.x * 0.5f) ? Placement.Right : Placement.Left);
            Placement[] array = new Placement[4]
            {
                Placement.Top,
                placement,
                Placement.Bottom,
                (placement == Placement.Left) ? Placement.Right : Placement.Left
            };
            Vector2 screenCenter = sourceScreenPoint;
            bool flag = false;
            Placement[] array2 = array;
            foreach (Placement placement2 in array2)
            {
                if (TryGetCenterForPlacement(placement2, sourceScreenPoint, size, vector2, offset, out screenCenter))
                {
                    flag = true;
                    break;
                }
            }
            if (!flag)
            {
                // If no side fits, it falls back to Top clamped onto the screen. This may overlap
                // the target.
                screenCenter = ClampCenterToScreen(GetCenterForPlacement(Placement.Top, sourceScreenPoint, size, offset), size, vector2);
            }
            // Returns false without moving the panel if the screen point cannot be mapped onto the
            // parent plane.
            if (!RectTransformUtility.ScreenPointToWorldPointInRectangle(rectTransform, screenCenter, eventCamera, out var worldPoint))
            {
                return false;
            }
            ((Transform)panelRect).position = worldPoint;
            return true;
        }

        private static bool TryGetCenterForPlacement(Placement placement, Vector2 sourceScreenPoint, Vector2 panelSize, Vector2 screenSize, float offset, out Vector2 screenCenter)
        {
            screenCenter = GetCenterForPlacement(placement, sourceScreenPoint, panelSize, offset);
            float num = panelSize.x * 0.5f;
            float num2 = panelSize.y * 0.5f;
            if (placement == Placement.Top || placement == Placement.Bottom)
            {
                screenCenter.x = Mathf.Clamp(screenCenter.x, num, screenSize.x - num);
            }
            else
            {
                screenCenter.y = Mathf.Clamp(screenCenter.y, num2, screenSize.y - num2);
            }
            return IsFullyOnScreen(screenCenter, panelSize, screenSize);
        }

        private static Vector2 GetCenterForPlacement(Placement placement, Vector2 sourceScreenPoint, Vector2 panelSize, float offset)
        {
            float num = panelSize.x * 0.5f;
            float num2 = panelSize.y * 0.5f;
            return placement switch
            {
                Placement.Top => new Vector2(sourceScreenPoint.x, sourceScreenPoint.y + num2 + offset),
                Placement.Left => new Vector2(sourceScreenPoint.x - num - offset, sourceScreenPoint.y),
                Placement.Right => new Vector2(sourceScreenPoint.x + num + offset, sourceScreenPoint.y),
                Placement.Bottom => new Vector2(sourceScreenPoint.x, sourceScreenPoint.y - num2 - offset),
                _ => sourceScreenPoint,
            };
        }

        private static bool IsFullyOnScreen(Vector2 screenCenter, Vector2 panelSize, Vector2 screenSize)
        {
            float num = panelSize.x * 0.5f;
            float num2 = panelSize.y * 0.5f;
            float num3 = screenCenter.x - num;
            float num4 = screenCenter.x + num;
            float num5 = screenCenter.y - num2;
            float num6 = screenCenter.y + num2;
            if (num3 >= 0f && num4 <= screenSize.x && num5 >= 0f)
            {
                return num6 <= screenSize.y;
            }
            return false;
        }

        private static Vector2 ClampCenterToScreen(Vector2 screenCenter, Vector2 panelSize, Vector2 screenSize)
        {
            float num = panelSize.x * 0.5f;
            float num2 = panelSize.y * 0.5f;
            return new Vector2(Mathf.Clamp(screenCenter.x, num, screenSize.x - num), Mathf.Clamp(screenCenter.y, num2, screenSize.y - num2));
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
