/*
 * Tints the materials of the mesh renderers under a chosen root to a highlight colour and later
 * restores them, either when called directly or on pointer enter and exit. Activate and Deactivate
 * both build the renderer list once, then run a per-material action over every material. Original
 * colours are recorded in a dictionary on the first highlight and read back on restore, so the two
 * actions share that state.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using TMPro;
using UnityEngine.UI;

namespace Visual
{
    public class GenericHighlightColor : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [SerializeField] private Color _highlightColor = Color.yellow;
        
        [SerializeField] private bool _activateOnOver;
        
        [SerializeField] private GameObject _rendererSourceGameObject;
        
        // Store original colors per (Material, PropertyId) so each highlighted color
        // property can be restored on its own.
        private readonly Dictionary<(Material mat, int propId), Color> _originalColors
            = new Dictionary<(Material, int), Color>();

        private static readonly int BaseColorId = Shader.PropertyToID("_BaseColor"); // URP
        private static readonly int ColorId = Shader.PropertyToID("_Color"); // legacy

        // Supported color properties - isolated here instead of a generic magic-strings list
        private static readonly int[] SupportedColorPropertyIds = { BaseColorId, ColorId };

        private List<MeshRenderer> _meshRendererList;

        private void CollectRenderers()
        {
            if (_meshRendererList != null)
            {
                return;
            }

            _meshRendererList = new List<MeshRenderer>();
            // Without a source object, the search starts at this component's own transform.
            // Inactive children are included.
            Transform rootTransform = _rendererSourceGameObject != null ? _rendererSourceGameObject.transform : transform;
            MeshRenderer[] allMeshRenderers = rootTransform.GetComponentsInChildren<MeshRenderer>(true);

            foreach (MeshRenderer meshRenderer in allMeshRenderers)
            {
                // Text meshes are skipped, so labels keep their own colours.
                if (meshRenderer.GetComponent<TMP_Text>() != null ||
                    meshRenderer.GetComponent<UnityEngine.UI.Text>() != null ||
                    meshRenderer.GetComponent<TMP_SubMesh>() != null)
                {
                    continue;
                }

                _meshRendererList.Add(meshRenderer);
            }
        }

        public void Activate()
        {
            CollectRenderers();
            ApplyToAllMaterials(HighlightMaterial);
        }

        public void Deactivate()
        {
            CollectRenderers();
            ApplyToAllMaterials(RestoreMaterialColor);
        }

        private void ApplyToAllMaterials(System.Action<Material> applyAction)
        {
            if (_meshRendererList == null)
            {
                return;
            }

            foreach (MeshRenderer meshRenderer in _meshRendererList)
            {
                // Renderer.materials returns per-renderer material instances, creating them on
                // first access, so the tint does not reach the shared material assets. The same
                // instances come back on later calls, and that is what lets the dictionary keys
                // match on restore.
                foreach (Material material in meshRenderer.materials)
                {
                    applyAction(material);
                }
            }
        }

        private void HighlightMaterial(Material mat)
        {
            if (mat == null)
            {
                return;
            }

            foreach (int colorPropertyId in SupportedColorPropertyIds)
            {
                if (!mat.HasProperty(colorPropertyId))
                {
                    continue;
                }
                
                (Material, int) key = (mat, colorPropertyId);

                // Only the first highlight records the colour, so a second Activate before
                // Deactivate cannot overwrite the original with the highlight colour.
                if (!_originalColors.ContainsKey(key))
                {
                    _originalColors[key] = mat.GetColor(colorPropertyId);
                }

                // A material that has both properties gets both set.
                mat.SetColor(colorPropertyId, _highlightColor);
            }
        }

        private void RestoreMaterialColor(Material mat)
        {
            if (mat == null)
            {
                return;
            }

            foreach (int colorPropertyId in SupportedColorPropertyIds)
            {
                // A property that was never highlighted has no entry and is left unchanged.
                // Entries stay in the dictionary after a restore, so a later highlight and restore
                // reuse the first recorded colour.
                if (mat.HasProperty(colorPropertyId)
                    && _originalColors.TryGetValue((mat, colorPropertyId), out Color originalColor))
                {
                    mat.SetColor(colorPropertyId, originalColor);
                }
            }
        }

        /// <summary>
        /// Called by the EventSystem. With _activateOnOver off, both pointer handlers do nothing.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_activateOnOver)
            {
                Activate();
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (_activateOnOver)
            {
                Deactivate();
            }
        }
    }
}
