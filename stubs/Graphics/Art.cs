// Stand-in for UnityEngine.Texture, Texture2D, Sprite and Mesh (Unity engine): sizes, rects and vertex data kept as values.

namespace UnityEngine
{
    public class Texture : Object
    {
        [SerializeField] int m_Width;
        [SerializeField] int m_Height;

        public int width => m_Width;
        public int height => m_Height;
    }

    public class Texture2D : Texture
    {
    }

    public sealed class Sprite : Object
    {
        [SerializeField] Rect m_Rect;
        [SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        [SerializeField] float m_PixelsPerUnit = 100f;

        Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { m_Rect = rect, m_Pivot = pivot, m_PixelsPerUnit = pixelsPerUnit };

        public Rect rect => m_Rect;

        // In units, around the pivot.
        public Bounds bounds
        {
            get
            {
                var size = m_Rect.size / m_PixelsPerUnit;
                return new Bounds(new Vector3((0.5f - m_Pivot.x) * size.x, (0.5f - m_Pivot.y) * size.y, 0f), new Vector3(size.x, size.y, 0f));
            }
        }
    }

    public sealed class Mesh : Object
    {
        [SerializeField] Vector3[] m_Vertices = new Vector3[0];
        [SerializeField] int[] m_Triangles = new int[0];
        [SerializeField] Vector2[] m_Uv = new Vector2[0];
        [SerializeField] Bounds m_Bounds;

        public Mesh() { }

        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => m_Vertices = (Vector3[])value.Clone(); }
        /// <summary>
        /// Setting triangles leaves the stored bounds as they were here, unlike Unity, which
        /// recalculates the bounds on that assignment, so call RecalculateBounds after changing the
        /// mesh.
        /// </summary>
        public int[] triangles { get => (int[])m_Triangles.Clone(); set => m_Triangles = (int[])value.Clone(); }
        public Vector2[] uv { get => (Vector2[])m_Uv.Clone(); set => m_Uv = (Vector2[])value.Clone(); }

        /// <summary>
        /// Unity exposes a public bounds property that can be read and set; here the bounds are
        /// internal and read-only, and change only through RecalculateBounds.
        /// </summary>
        internal Bounds Bounds => m_Bounds;

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Vector3 min = m_Vertices[0], max = m_Vertices[0];
            foreach (var v in m_Vertices)
            {
                min = new Vector3(Mathf.Min(min.x, v.x), Mathf.Min(min.y, v.y), Mathf.Min(min.z, v.z));
                max = new Vector3(Mathf.Max(max.x, v.x), Mathf.Max(max.y, v.y), Mathf.Max(max.z, v.z));
            }
            m_Bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        // Normals only matter to lighting, which nothing does here.
        public void RecalculateNormals() { }
    }
}
