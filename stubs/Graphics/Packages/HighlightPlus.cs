// Stand-in for the HighlightPlus package: the highlight state and glow colour kept; nothing is outlined.
using UnityEngine;

namespace HighlightPlus
{
    public class HighlightEffect : MonoBehaviour
    {
        [SerializeField] bool m_Highlighted;
        public Color glowHQColor = Color.white;

        public bool highlighted { get => m_Highlighted; set => m_Highlighted = value; }

        public void Refresh(bool discardCachedMeshes = false) { }
        public void UpdateMaterialProperties(bool forceNow = false) { }
    }
}
