using Helpers;
using Interaction;
using UnityEngine;

namespace DecksOfCards {
    /// <summary>
    /// A fixed hover area that stands in for one hand card, forwarding interaction to the card's
    /// own controller.
    /// </summary>
    public class CardHandHoverKey : MonoBehaviour {
        private static readonly int ColorProperty = Shader.PropertyToID("_Color");

        private BoxCollider _collider;
        private InteractionController _interactionController;
        private MeshRenderer _displayRenderer;
        private MaterialPropertyBlock _propertyBlock;
        private GameObject _card;

        public GameObject Card => _card;
        public BoxCollider Collider => _collider;

        /// <summary>
        /// The display quad starts hidden and casts no shadows; it is only a debug view of the key.
        /// </summary>
        public static CardHandHoverKey Create(Transform parent, Mesh displayMesh) {
            var keyObject = new GameObject("HandHoverKey");
            keyObject.transform.SetParent(parent, false);

            var key = keyObject.AddComponent<CardHandHoverKey>();
            key._collider = keyObject.AddComponent<BoxCollider>();
            key._interactionController = keyObject.AddComponent<InteractionController>();

            var displayObject = new GameObject("Display");
            displayObject.transform.SetParent(keyObject.transform, false);
            // Lies flat, visible from above.
            displayObject.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
            displayObject.AddComponent<MeshFilter>().sharedMesh = displayMesh;

            key._displayRenderer = displayObject.AddComponent<MeshRenderer>();
            key._displayRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            key._displayRenderer.receiveShadows = false;
            key._displayRenderer.enabled = false;

            key._propertyBlock = new MaterialPropertyBlock();

            return key;
        }

        /// <summary>
        /// Makes this key the interaction for the given card by pointing its controller at
        /// the card's own controller.
        /// </summary>
        public void Bind(GameObject card) {
            _card = card;
            // Binding null clears the proxy target, so a pooled, unused key no longer forwards to
            // any card.
            var controller = card != null ? card.GetComponent<InteractionController>() : null;
            _interactionController.SetProxyTarget(controller);

            if (card != null) {
                // Names the key after its card, so the hierarchy shows which card each one belongs to.
                name = $"HandHoverKey ({card.name})";
                // The display shares the card's layer so it renders under the same camera rules as
                // the card.
                _displayRenderer.gameObject.layer = card.layer;
            }
        }

        /// <summary>
        /// localCenter is the middle of the key in the strip's own space, measured from the
        /// layout's transform; the key is child of the strip's container (a chain of
        /// identity-transform objects above the layout), so it works in the same space.
        /// </summary>
        public void Place(Vector3 localCenter, Vector3 size) {
            transform.localPosition = localCenter;
            // Always identity, not the authored Y angle, so the hand can curve without the keys curving with it.
            transform.localRotation = Quaternion.identity;

            // The collider stays centred on the key, so localCenter alone decides where the area
            // sits.
            _collider.center = Vector3.zero;
            _collider.size = size;

            var displayTransform = _displayRenderer.transform;
            // The key's own space has Y up, so the quad stands on the surface instead of floating off it.
            displayTransform.localPosition = new Vector3(0f, size.y * 0.5f, 0f);
            // The quad lies in its XY plane and is turned flat, so its Y carries the key's depth along Z.
            displayTransform.localScale = new Vector3(size.x, size.z, 1f);
        }

        public void SetDisplay(bool shown, Material material, Color color) {
            // A missing material hides the display even when asked to show it.
            bool visible = shown && material != null;
            _displayRenderer.enabled = visible;

            if (!visible) {
                return;
            }

            _displayRenderer.sharedMaterial = material;
            // A property block sets the colour per key without creating a material copy for each
            // one.
            _propertyBlock.SetColor(ColorProperty, color);
            _displayRenderer.SetPropertyBlock(_propertyBlock);
        }
    }
}
