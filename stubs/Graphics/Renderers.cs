// Stand-in for UnityEngine.Renderer, MeshRenderer, SpriteRenderer, SpriteMask, MeshFilter, Light and Animator (Unity engine): the values a renderer keeps (materials, property block, layers, bounds from the transform); nothing is drawn.
// UnityStandIn.RendererOutput lets the host read what the game set on a renderer.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = new Material[0];
        [SerializeField] uint m_RenderingLayerMask = 1;
        [SerializeField] ShadowCastingMode m_ShadowCastingMode = (ShadowCastingMode)1;
        [SerializeField] bool m_ReceiveShadows = true;
        readonly Dictionary<int, object> m_Block = new Dictionary<int, object>();
        bool m_Instanced;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public uint renderingLayerMask { get => m_RenderingLayerMask; set => m_RenderingLayerMask = value; }
        public ShadowCastingMode shadowCastingMode { get => m_ShadowCastingMode; set => m_ShadowCastingMode = value; }
        public bool receiveShadows { get => m_ReceiveShadows; set => m_ReceiveShadows = value; }

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set
            {
                if (m_Materials.Length == 0) m_Materials = new Material[1];
                m_Materials[0] = value;
                m_Instanced = false;
            }
        }

        public Material[] sharedMaterials
        {
            get => (Material[])m_Materials.Clone();
            set { m_Materials = value == null ? new Material[0] : (Material[])value.Clone(); m_Instanced = false; }
        }

        // The first read gives this renderer its own copies of its materials, as Unity does.
        public Material[] materials
        {
            // This stub offers no setter; Unity's materials can also be assigned, so here an array
            // can only be set through sharedMaterials.
            get
            {
                if (!m_Instanced)
                {
                    for (var i = 0; i < m_Materials.Length; i++)
                    {
                        if (m_Materials[i] != null) m_Materials[i] = new Material(m_Materials[i]) { name = m_Materials[i].name + " (Instance)" };
                    }
                    m_Instanced = true;
                }
                return (Material[])m_Materials.Clone();
            }
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties)
        {
            properties.Values.Clear();
            foreach (var pair in m_Block) properties.Values[pair.Key] = pair.Value;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            m_Block.Clear();
            if (properties == null) return;
            foreach (var pair in properties.Values) m_Block[pair.Key] = pair.Value;
        }

        internal IEnumerable<Color> BlockColors => m_Block.Values.OfType<Color>();

        internal virtual Bounds LocalBounds => new Bounds(Vector3.zero, Vector3.zero);

        public Bounds localBounds => LocalBounds;
        public Matrix4x4 localToWorldMatrix => transform.localToWorldMatrix;

        // The world box around the local box's eight corners.
        public Bounds bounds
        {
            get
            {
                var local = LocalBounds;
                var matrix = localToWorldMatrix;
                var min = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
                var max = -min;
                for (var i = 0; i < 8; i++)
                {
                    var e = local.extents;
                    var corner = matrix.MultiplyPoint3x4(local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z));
                    min = new Vector3(Mathf.Min(min.x, corner.x), Mathf.Min(min.y, corner.y), Mathf.Min(min.z, corner.z));
                    max = new Vector3(Mathf.Max(max.x, corner.x), Mathf.Max(max.y, corner.y), Mathf.Max(max.z, corner.z));
                }
                return new Bounds((min + max) * 0.5f, max - min);
            }
        }
    }

    public class MeshRenderer : Renderer
    {
        internal override Bounds LocalBounds
        {
            get
            {
                var filter = GetComponent<MeshFilter>();
                return filter != null && filter.sharedMesh != null ? filter.sharedMesh.Bounds : base.LocalBounds;
            }
        }
    }

    public class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] Color m_Color = Color.white;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Color color { get => m_Color; set => m_Color = value; }

        internal override Bounds LocalBounds => m_Sprite != null ? m_Sprite.bounds : base.LocalBounds;
    }

    public class SpriteMask : Renderer
    {
        [SerializeField] Sprite m_Sprite;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }

        internal override Bounds LocalBounds => m_Sprite != null ? m_Sprite.bounds : base.LocalBounds;
    }

    public class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;

        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
    }

    public class Light : Behaviour
    {
        [SerializeField] LightShadows m_Shadows;

        public LightShadows shadows { get => m_Shadows; set => m_Shadows = value; }
    }

    public class Animator : Behaviour
    {
        // No animation runs; the state name is only accepted.
        public void Play(string stateName) { }
    }
}

namespace UnityStandIn
{
    using UnityEngine;

    // Host hook: what the game set on a shown renderer (rendering layers beyond the default one, property block colours, its
    // material's base colour), or null.
    public static class RendererOutput
    {
        public static string Describe(Renderer renderer)
        {
            var material = renderer.sharedMaterial;
            var baseColor = Shader.PropertyToID("_BaseColor");
            var colors = renderer.BlockColors.Concat(material != null && material.HasProperty(baseColor) ? new[] { material.GetColor(baseColor) } : new Color[0])
                .Select(c => string.Format(CultureInfo.InvariantCulture, "colour {0:0.00} {1:0.00} {2:0.00} {3:0.00}", c.r, c.g, c.b, c.a)).ToList();
            if (!renderer.enabled || (renderer.renderingLayerMask == 1 && colors.Count == 0)) return null;
            return string.Join(", ", new[] { "layers " + renderer.renderingLayerMask }.Concat(colors));
        }
    }
}
