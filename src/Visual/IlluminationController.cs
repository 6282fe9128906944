/*
 * Marks every renderer under this object with one rendering-layer bit to illuminate it, and clears
 * that bit to stop. Refresh clears the bit on the renderers already known and then rebuilds the
 * list. As a result, EnableIllumination works on the current hierarchy, while DisableIllumination
 * works on the list from the last collection.
 */
using System.Collections.Generic;
using Unity.VisualScripting;
using UnityEngine;

namespace Visual
{
    public class IlluminationController : MonoBehaviour
    {
        #region Serialized Fields

        [SerializeField] private bool _enableIlluminationOnStart;

        #endregion
        
        private List<Renderer> _meshRendererList = new List<Renderer>();

        private RenderingLayerMask _illuminatedRenderingLayer;

        #region Unity Lifecycle

        private void Awake()
        {
            // Bit 1, value 2. Awake sets it before Start can call EnableIllumination.
            _illuminatedRenderingLayer = 1u << 1;
        }

        private void Start()
        {
            if (_enableIlluminationOnStart)
            {
                EnableIllumination();
            }
        }

        #endregion

        #region Public Methods

        public void Refresh()
        {
            // Clearing first means renderers that have left the hierarchy since the last
            // collection lose the bit before they are dropped from the list.
            DisableIllumination();
            CollectMeshRenderers(transform);
        }

        public void EnableIllumination()
        {
            Refresh();
            List<Renderer> destroyedRendererList = new List<Renderer>();
            
            foreach (Renderer meshRenderer in _meshRendererList)
            {
                if (meshRenderer.IsDestroyed())
                {
                    destroyedRendererList.Add(meshRenderer);
                }
                else
                {
                    meshRenderer.renderingLayerMask |= _illuminatedRenderingLayer;
                }
            }
            
            // Removal waits until after the loop because a List cannot be changed while it is
            // being enumerated.
            for (int i = 0; i < destroyedRendererList.Count; i++)
            {
                _meshRendererList.Remove(destroyedRendererList[i]);
            }
        }

        public void DisableIllumination()
        {
            List<Renderer> destroyedRendererList = new List<Renderer>();
            
            foreach (Renderer meshRenderer in _meshRendererList)
            {
                if (meshRenderer.IsDestroyed())
                {
                    destroyedRendererList.Add(meshRenderer);
                }
                else
                {
                    meshRenderer.renderingLayerMask &= ~_illuminatedRenderingLayer.value;
                }
            }
            
            for (int i = 0; i < destroyedRendererList.Count; i++)
            {
                _meshRendererList.Remove(destroyedRendererList[i]);
            }
        }

        #endregion

        #region Private Methods

        private void CollectMeshRenderers(Transform childTransform)
        {
            // Includes inactive children and every Renderer type, not only mesh renderers, as well
            // as a renderer on this object itself.
            Renderer[] newMeshRendererList = childTransform.GetComponentsInChildren<Renderer>(true);
            
            _meshRendererList = new List<Renderer>(newMeshRendererList);
        }
        
        #endregion
    }
}
