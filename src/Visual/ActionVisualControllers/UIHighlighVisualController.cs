/*
 * Enlarges a render object by _zoomRatio and sets one rendering layer bit on the highlight mesh's
 * renderer when activated, then restores the scale and clears the bit on deactivate. Start
 * captures the base scale and the renderer, so Activate and Deactivate rely on Start having run.
 */
using Unity.VisualScripting;
using UnityEngine;
using Game;
using Enums;

namespace Visual.ActionVisualControllers
{
    public class UIHighlighVisualController : ActionVisualController
    {
        [SerializeField] 
        private float _zoomRatio;
        
        [SerializeField] 
        private GameObject _highlightMeshObject;
        
        [SerializeField]
        private RenderLayerEnum _renderLayer;

        private Vector3 _startScale;
        private Vector3 _highlitetScale;

        private MeshRenderer _meshRenderer;

        public override void Activate(GameContext gameState = null)
        {
            _renderObject.transform.localScale = _highlitetScale;

            // Layer 0 means no layer; layer 2, for example, sets mask bit 1 << 2 = 4.
            if ((int)_renderLayer != 0)
                _meshRenderer.renderingLayerMask |= (uint)1 << (int)_renderLayer;
        }

        public override void Deactivate(GameContext gameState = null)
        {
            // If the render object has been destroyed, there is nothing to restore.
            if (_renderObject.IsDestroyed())
                return;

            _renderObject.transform.localScale = _startScale;

            if ((int)_renderLayer != 0)
                _meshRenderer.renderingLayerMask &= ~((uint)1 << (int)_renderLayer);
        }

        private void Start()
        {
            _startScale = _renderObject.transform.localScale;
            // For example, a start scale of (1,1,1) with _zoomRatio 1.1 gives (1.1,1.1,1.1).
            _highlitetScale = _startScale * _zoomRatio;
            _meshRenderer = _highlightMeshObject.GetComponent<MeshRenderer>();
        }
    }
}
