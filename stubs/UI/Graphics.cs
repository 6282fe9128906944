// Stand-in for UnityEngine.UI.Graphic, Image and Text (Unity UI package): colour, sprite, fill and material kept as values; nothing is drawn.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform)), RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        static Material s_DefaultMaterial;

        [SerializeField] Material m_Material;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_RaycastTarget = true;

        public virtual Color color { get => m_Color; set => m_Color = value; }
        public virtual bool raycastTarget { get => m_RaycastTarget; set => m_RaycastTarget = value; }
        public RectTransform rectTransform => transform as RectTransform;

        public virtual Material defaultMaterial =>
            s_DefaultMaterial != null ? s_DefaultMaterial : s_DefaultMaterial = new Material(Shader.Find("UI/Default")) { name = "Default UI Material" };

        public virtual Material material
        {
            get => m_Material != null ? m_Material : defaultMaterial;
            set => m_Material = value;
        }

        public CanvasRenderer canvasRenderer
        {
            get
            {
                var renderer = GetComponent<CanvasRenderer>();
                return renderer != null ? renderer : gameObject.AddComponent<CanvasRenderer>();
            }
        }

        // Tints the CanvasRenderer (not the Graphic's own colour) at once; with useAlpha false its alpha is kept.
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            // The duration and ignoreTimeScale arguments are ignored here, whereas Unity's Graphic
            // tweens the CanvasRenderer colour over the duration.
            var renderer = canvasRenderer;
            renderer.color = useAlpha ? targetColor : new Color(targetColor.r, targetColor.g, targetColor.b, renderer.color.a);
        }
    }

    public class Image : Graphic
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] float m_FillAmount = 1f;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public float fillAmount { get => m_FillAmount; set => m_FillAmount = Mathf.Clamp01(value); }
    }

    public class Text : Graphic { }
}
