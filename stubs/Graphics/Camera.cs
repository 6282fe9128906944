// Stand-in for UnityEngine.Camera, Screen, Resolution, QualitySettings and Gizmos (Unity engine): lens values, a plain perspective/orthographic projection from the camera transform, and the display settings kept as values.
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        [SerializeField] float m_FieldOfView = 60f;
        [SerializeField] float m_NearClipPlane = 0.3f;
        [SerializeField] float m_FarClipPlane = 1000f;
        [SerializeField] bool m_Orthographic;
        [SerializeField] float m_OrthographicSize = 5f;

        public static Camera main => FindObjectsByType<Camera>(FindObjectsInactive.Exclude)
            .FirstOrDefault(c => c.enabled && c.gameObject.tag == "MainCamera");

        public float fieldOfView { get => m_FieldOfView; set => m_FieldOfView = value; }
        public float nearClipPlane { get => m_NearClipPlane; set => m_NearClipPlane = value; }
        public float farClipPlane { get => m_FarClipPlane; set => m_FarClipPlane = value; }
        public bool orthographic { get => m_Orthographic; set => m_Orthographic = value; }
        public float orthographicSize { get => m_OrthographicSize; set => m_OrthographicSize = value; }

        float Aspect => Screen.height > 0 ? (float)Screen.width / Screen.height : 1f;

        // Half extents of the view at distance 1 (perspective) or of the view box (orthographic).
        Vector2 HalfView => m_Orthographic
            ? new Vector2(m_OrthographicSize * Aspect, m_OrthographicSize)
            : new Vector2(Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad) * Aspect, Mathf.Tan(m_FieldOfView * 0.5f * Mathf.Deg2Rad));

        public Ray ScreenPointToRay(Vector3 position) =>
            ViewportPointToRay(new Vector3(position.x / Screen.width, position.y / Screen.height, 0f));

        // The ray starts on the near plane, as Unity's does.
        public Ray ViewportPointToRay(Vector3 position)
        {
            var half = HalfView;
            var x = (position.x * 2f - 1f) * half.x;
            var y = (position.y * 2f - 1f) * half.y;
            var rotation = transform.rotation;
            if (m_Orthographic)
            {
                return new Ray(transform.position + rotation * new Vector3(x, y, m_NearClipPlane), rotation * Vector3.forward);
            }
            var direction = new Vector3(x, y, 1f);
            return new Ray(transform.position + rotation * (direction * m_NearClipPlane), rotation * direction);
        }

        // x and y in pixels, z the distance in front of the camera.
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            var half = HalfView;
            var depth = m_Orthographic || Mathf.Approximately(local.z, 0f) ? 1f : local.z;
            return new Vector3((local.x / (depth * half.x) + 1f) * 0.5f * Screen.width,
                (local.y / (depth * half.y) + 1f) * 0.5f * Screen.height, local.z);
        }
    }

    public struct Resolution
    {
        internal Resolution(int width, int height) { this.width = width; this.height = height; }

        public int width { get; }
        public int height { get; }
    }

    public static class Screen
    {
        /// <summary>
        /// The display is fixed at 1920 by 1080 here, and resolutions always lists the same four
        /// sizes, whereas Unity reads both from the actual monitor.
        /// </summary>
        static readonly Resolution s_Display = new Resolution(1920, 1080);

        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;
        public static FullScreenMode fullScreenMode { get; set; } = FullScreenMode.FullScreenWindow;
        public static Resolution currentResolution => s_Display;

        public static Resolution[] resolutions => new[]
        {
            new Resolution(1280, 720), new Resolution(1366, 768), new Resolution(1600, 900), s_Display,
        };

        public static void SetResolution(int width, int height, FullScreenMode fullscreenMode)
        {
            // Width and height change at once here, whereas Unity applies a resolution change only
            // after the current frame has finished.
            Screen.width = width;
            Screen.height = height;
            fullScreenMode = fullscreenMode;
        }
    }

    public static class QualitySettings
    {
        public static int vSyncCount { get; set; } = 1;
        public static int globalTextureMipmapLimit { get; set; }
        public static RenderPipelineAsset renderPipeline { get; set; }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;
        public static Matrix4x4 matrix { get; set; } = Matrix4x4.identity;

        /// <summary>
        /// Nothing is drawn here, whereas Unity draws a wireframe box in the Scene view when gizmos
        /// are drawn.
        /// </summary>
        public static void DrawWireCube(Vector3 center, Vector3 size) { }
    }
}
