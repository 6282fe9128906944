/*
 * Keeps one object's highlight in step with three flags: activated, hovered and suppressed. The
 * highlight is the Highlight Plus effect flag, a rendering layer bit on the renderers under the
 * effect object, and an optional scale zoom of the render object. Every change goes through
 * ApplyHighlightState, which touches visuals only when the combined result differs from what was
 * last applied. Activation and hover are passed on to associated controllers found on wall
 * connections and an adjacent wall. Both those controllers and the renderer list are gathered
 * lazily, on the first apply that finds them, and a separate always-on layer stays set while not
 * suppressed.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using Game;
using Enums;
using HighlightPlus;
using Managers;
using DungeonTiles;

namespace Visual.ActionVisualControllers
{
    public class GenericHighlightVisualController : ActionVisualController, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField]
        private bool _activateOnEnable;
        [SerializeField]
        private bool _activateOnOver;
        [SerializeField]
        private float _zoomRatio = 1.0f;
        [SerializeField]
        private RenderLayerEnum _renderLayerEnum;
        [SerializeField]
        private RenderLayerEnum _renderLayerEnumAlwaysOn;
        [SerializeField]
        private HighlightEffect _highlightPlusEffectComponent;

        private bool _activated;
        private bool _hoverHighlighted;
        private bool _highlightApplied;
        private bool _suppressed;

        private Vector3 _startScale;
        private Vector3 _highlightedScale;

        private List<Renderer> _meshRendererList = new();
        private List<GenericHighlightVisualController> _associatedVisualControllerList = new();

        public override void Activate(GameContext gameState)
        {
            // Setting _activated before passing the call on lets two controllers that list each
            // other stop after one round instead of recursing forever.
            if (_activated) return;

            _activated = true;
            // This runs before the loop because it fills _associatedVisualControllerList on first
            // use; otherwise the first activation would reach no associated controller.
            ApplyHighlightState();

            _associatedVisualControllerList.ForEach(controller=> {
                controller.Activate(gameState);
            });
        }

        public override void Deactivate(GameContext gameState)
        {
            if (!_activated) return;

            _activated = false;

            ApplyHighlightState();

            _associatedVisualControllerList.ForEach(controller => {
                controller.Deactivate(gameState);
            });
        }

        public void SetHoverHighlight(bool highlighted)
        {
            // Hover is ignored unless _activateOnOver is set, and the equality check also ends
            // recursion between controllers that reference each other. Each associated controller
            // applies its own _activateOnOver check.
            if (!_activateOnOver || _hoverHighlighted == highlighted) return;

            _hoverHighlighted = highlighted;
            ApplyHighlightState();

            _associatedVisualControllerList.ForEach(controller => {
                controller.SetHoverHighlight(highlighted);
            });

            return;
        }

        public void SetSuppressed(bool suppressed)
        {
            // Suppression is not passed on to associated controllers, unlike activation and hover.
            if (_suppressed == suppressed) return;

            _suppressed = suppressed;

            ApplyHighlightState();
            // The always-on layer is only toggled once renderers are cached. If the list is still
            // empty here, SetupEffectObject adds that layer later, when it fills the list while
            // unsuppressed.
            if ((int)_renderLayerEnumAlwaysOn != 0 && _meshRendererList.Count > 0)
                SetRenderLayerEnabled(_renderLayerEnumAlwaysOn, !suppressed);
        }

        public void ResetRendererCache()
        {
            // The next ApplyHighlightState re-scans the effect object's renderers and, if not
            // suppressed, sets the always-on layer on them again.
            _meshRendererList.Clear();
        }

        private void ApplyHighlightState()
        {
            SetupEffectObject();

            // For example, suppressed false, activated false and hovered true gives true; any
            // suppression gives false whatever the other two flags are.
            var highlighted = !_suppressed && (_activated || _hoverHighlighted);
            if (highlighted == _highlightApplied)
                return;

            if (_zoomRatio != 1.0f && _renderObject != null)
            {
                // A zero start scale means the scale has not been captured yet, so it is read the
                // first time zooming is needed.
                if (_startScale == Vector3.zero)
                    SetupRenderObject();

                // For example, a start scale of (1,1,1) with _zoomRatio 1.2 becomes (1.2,1.2,1.2)
                // while highlighted.
                _renderObject.transform.localScale = highlighted ? _highlightedScale : _startScale;
            }

            SetHighlightEnabled(highlighted);
            _highlightApplied = highlighted;
        }

        protected void ActivateRenderLayer(RenderLayerEnum renderLayer)
        {
            SetRenderLayerEnabled(renderLayer, true);
        }

        protected void DeactivateRenderLayer(RenderLayerEnum renderLayer)
        {
            SetRenderLayerEnabled(renderLayer, false);
        }

        protected void SetHighlightEnabled(bool enable)
        {
            if (HasHighlightPlusEffect())
                _highlightPlusEffectComponent.highlighted = enable;

            // Layer value 0 means no layer, so only the Highlight Plus flag changes.
            if ((int)_renderLayerEnum == 0)
                return;

            if (enable)
                ActivateRenderLayer(_renderLayerEnum);
            else
                DeactivateRenderLayer(_renderLayerEnum);
        }
        protected bool HasHighlightPlusEffect()
        {
            return _highlightPlusEffectComponent != null;
        }

        protected void SetRenderLayerEnabled(RenderLayerEnum renderLayer, bool enable)
        {
            if ((int)renderLayer == 0)
                return;

            // Each layer value maps to one bit of the renderer mask; layer 3 gives 1 << 3 = 8,
            // which is OR-ed in to enable and masked out to disable.
            var renderLayerMask = (uint)(1 << (int)renderLayer);

            _meshRendererList.ForEach(meshRenderer => {
                // Unity's == reports destroyed renderers as null, so renderers destroyed since
                // caching are skipped.
                if (meshRenderer == null) return;

                if (enable)
                    meshRenderer.renderingLayerMask |= renderLayerMask;
                else
                    meshRenderer.renderingLayerMask &= ~renderLayerMask;
            });
        }

        protected override void SetupRenderObject()
        {
            _startScale = _renderObject.transform.localScale;
            _highlightedScale = _startScale * _zoomRatio;
        }

        protected override void SetupEffectObject()
        {
            if (_effectObject == null)
            {
                Debug.LogWarning("GenericHighlightVisualController SetupEffectObject effect object is null");
                return;
            }

            // Runs on every apply, but the lookup inside returns at once once any associated
            // controller has been found; if none exist, it scans again each time.
            SetupAssociatedVisualControllers();

            if (_meshRendererList.Count == 0)
            {
                SetupMeshRendererList();

                if (_meshRendererList.Count > 0 && (int)_renderLayerEnumAlwaysOn != 0 && !_suppressed)
                    ActivateRenderLayer(_renderLayerEnumAlwaysOn);
            }
        }

        private void SetupAssociatedVisualControllers()
        {
            if (_associatedVisualControllerList.Count > 0)
                return;

            _associatedVisualControllerList = new List<GenericHighlightVisualController>();
            if (TryGetComponent<DungeonTileInternalConnection>(out var dungeonTileInternalConnection))
            {
                var associatedWallConnections = dungeonTileInternalConnection.GetAssociatedWallConnections();
                foreach (var connection in associatedWallConnections)
                {
                    if (connection.TryGetComponent<GenericHighlightVisualController>(out var associatedController))
                        _associatedVisualControllerList.Add(associatedController);
                }
            }

            if (TryGetComponent<AssociatedAdjacentWall>(out var associatedAdjacentWall)
                && associatedAdjacentWall.AdjacentWall != null
                && associatedAdjacentWall.AdjacentWall.TryGetComponent<GenericHighlightVisualController>(out var adjacentWallController))
            {
                _associatedVisualControllerList.Add(adjacentWallController);
            }
        }

        private void SetupMeshRendererList()
        {
            // Passing true includes renderers on inactive children, so objects enabled later still
            // get the layer bits.
            var meshRendererArray = _effectObject.GetComponentsInChildren<Renderer>(true);
            _meshRendererList = new List<Renderer>(meshRendererArray);

            if (_meshRendererList.Count == 0)
                Debug.LogWarning("GenericHighlightVisualController SetupEffectObject no MeshRenderer found in effect object " + _effectObject.name);
        }

        private void OnDisable()
        {
            // The global game context is used because OnDisable has none of its own; this also
            // deactivates associated controllers.
            Deactivate(GlobalManager.GameContext);
            // Clearing hover and reapplying removes a hover-only highlight that Deactivate would
            // leave on.
            _hoverHighlighted = false;
            ApplyHighlightState();
            _highlightApplied = false;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Pointer events only change the highlight when _activateOnOver is set.
            SetHoverHighlight(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            SetHoverHighlight(false);
        }
    }
}
