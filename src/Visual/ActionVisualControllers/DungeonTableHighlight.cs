/*
 * Marks a table mesh as highlighted by setting one bit in its renderer's rendering layer mask on
 * activation and clearing that bit on deactivation, leaving the other bits as they are.
 */
using Game;
using UnityEngine;

namespace Visual.ActionVisualControllers
{
    public class DungeonTableHighlight : ActionVisualController
    {
        private const uint HighlightLayer = 1u << 7;

        [SerializeField] GameObject _highlightMeshObject;
        private MeshRenderer _meshRenderer;

        public override void Activate(GameContext gameState)
        {
            _meshRenderer.renderingLayerMask |= HighlightLayer;
        }

        public override void Deactivate(GameContext gameState)
        {
            _meshRenderer.renderingLayerMask &= ~HighlightLayer;
        }

        void Start()
        {
            // The renderer is looked up here, so Activate and Deactivate rely on Start having run.
            _meshRenderer = _highlightMeshObject.GetComponent<MeshRenderer>();
        }
    }
}
