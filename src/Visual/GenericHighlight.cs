/*
 * Highlights every mesh renderer under this object by setting bits in its rendering layer mask. It
 * either adds one layer or, in switch mode, swaps one layer for another, and Deactivate reverses
 * the same steps.
 */
using System.Collections.Generic;
using Enums;
using UnityEngine;

namespace Visual
{
    public class GenericHighlight : MonoBehaviour
    {
        [SerializeField] private RenderLayerEnum _renderLayer;

        [SerializeField] private RenderLayerEnum _switchToRenderLayer;

        [SerializeField] private bool _switchMode;

        private List<MeshRenderer> _meshRendererList;

        /// <summary>
        /// Caches the renderers on first use, inactive ones included. Renderers added to the
        /// hierarchy later are not picked up.
        /// </summary>
        private void CollectRenderes()
        {
            if (_meshRendererList == null)
            {
                _meshRendererList = new List<MeshRenderer>(GetComponentsInChildren<MeshRenderer>(true));
            }
        }

        public void Activate()
        {
            CollectRenderes();

            if (_switchMode)
            {
                RemoveLayer(_renderLayer);
                AddLayer(_switchToRenderLayer);
            }
            else
            {
                AddLayer(_renderLayer);
            }
        }

        public void Deactivate()
        {
            CollectRenderes();

            if (_switchMode)
            {
                RemoveLayer(_switchToRenderLayer);
                AddLayer(_renderLayer);
            }
            else
            {
                RemoveLayer(_renderLayer);
            }
        }
        
        /// <summary>
        /// The enum value is the bit index: layer 2 turns mask 0b0001 into 0b0101, and
        /// RemoveLayer's AND with the inverted bit turns it back into 0b0001.
        /// </summary>
        private void AddLayer(RenderLayerEnum layer)
        {
            _meshRendererList.ForEach(meshRenderer =>
                meshRenderer.renderingLayerMask |= 1u << (int)layer);
        }

        private void RemoveLayer(RenderLayerEnum layer)
        {
            _meshRendererList.ForEach(meshRenderer =>
                meshRenderer.renderingLayerMask &= ~(1u << (int)layer));
        }
    }
}
