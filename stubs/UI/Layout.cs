// Stand-in for UnityEngine.UI layout, scrolling and canvas helpers (Unity UI package): ScrollRect, layout groups, fitters, CanvasScaler, GraphicRaycaster; values kept, layout is inert.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        public enum ScrollbarVisibility { Permanent = 0 }

        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] float m_ScrollSensitivity = 1f;
        [SerializeField] RectTransform m_Viewport;
        [SerializeField] Scrollbar m_VerticalScrollbar;
        [SerializeField] ScrollbarVisibility m_VerticalScrollbarVisibility;

        public bool horizontal { get => m_Horizontal; set => m_Horizontal = value; }
        public bool vertical { get => m_Vertical; set => m_Vertical = value; }
        public float scrollSensitivity { get => m_ScrollSensitivity; set => m_ScrollSensitivity = value; }
        public RectTransform viewport { get => m_Viewport; set => m_Viewport = value; }
        public Scrollbar verticalScrollbar { get => m_VerticalScrollbar; set => m_VerticalScrollbar = value; }
        public ScrollbarVisibility verticalScrollbarVisibility { get => m_VerticalScrollbarVisibility; set => m_VerticalScrollbarVisibility = value; }
    }

    public class LayoutElement : UIBehaviour
    {
        [SerializeField] bool m_IgnoreLayout;

        public virtual bool ignoreLayout { get => m_IgnoreLayout; set => m_IgnoreLayout = value; }
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        [SerializeField] RectOffset m_Padding = new RectOffset();
        [SerializeField] TextAnchor m_ChildAlignment;

        public RectOffset padding { get => m_Padding ??= new RectOffset(); set => m_Padding = value; }
        public TextAnchor childAlignment { get => m_ChildAlignment; set => m_ChildAlignment = value; }
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        [SerializeField] float m_Spacing;

        public float spacing { get => m_Spacing; set => m_Spacing = value; }
    }

    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup { }

    public class GridLayoutGroup : LayoutGroup
    {
        public enum Corner { UpperLeft = 0 }
        public enum Axis { Horizontal = 0 }
        /// <summary>
        /// This enum declares no members, so the default 0 has no name; Unity's enum names 0
        /// Flexible and also has fixed column and fixed row counts.
        /// </summary>
        public enum Constraint { }

        [SerializeField] Corner m_StartCorner;
        [SerializeField] Axis m_StartAxis;
        [SerializeField] Vector2 m_CellSize = new Vector2(100f, 100f);
        [SerializeField] Constraint m_Constraint;
        [SerializeField] int m_ConstraintCount = 2;

        public Corner startCorner { get => m_StartCorner; set => m_StartCorner = value; }
        public Axis startAxis { get => m_StartAxis; set => m_StartAxis = value; }
        public Vector2 cellSize { get => m_CellSize; set => m_CellSize = value; }
        public Constraint constraint { get => m_Constraint; set => m_Constraint = value; }
        public int constraintCount { get => m_ConstraintCount; set => m_ConstraintCount = Mathf.Max(1, value); }
    }

    public class AspectRatioFitter : UIBehaviour
    {
        [SerializeField] float m_AspectRatio = 1f;

        public float aspectRatio { get => m_AspectRatio; set => m_AspectRatio = value; }
    }

    [RequireComponent(typeof(Canvas))]
    public class CanvasScaler : UIBehaviour
    {
        /// <summary>
        /// Only ScaleWithScreenSize is named, so the field's default 0 has no name here; in Unity,
        /// 0 is ConstantPixelSize, which is CanvasScaler's default mode.
        /// </summary>
        public enum ScaleMode { ScaleWithScreenSize = 1 }

        [SerializeField] ScaleMode m_UiScaleMode;
        [SerializeField] Vector2 m_ReferenceResolution = new Vector2(800f, 600f);

        public ScaleMode uiScaleMode { get => m_UiScaleMode; set => m_UiScaleMode = value; }
        public Vector2 referenceResolution { get => m_ReferenceResolution; set => m_ReferenceResolution = value; }
    }

    // Marks a Canvas whose Graphics the host's pointer can hit (see UnityStandIn.PointerTarget).
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : UIBehaviour { }

    public static class LayoutRebuilder
    {
        /// <summary>
        /// This does nothing in the stub; Unity recalculates the layout of the given root and its
        /// children at once.
        /// </summary>
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}
