using System.Collections.Generic;
using Helpers;
using UnityEngine;

namespace DecksOfCards {
    /// <summary>
    /// One press-area key per card in the player's hand. The owner tells it which cards make
    /// up the hand and where each one rests, through Rebuild.
    ///
    /// Each key spans from the boundary with its left neighbour to the boundary with its
    /// right one, so the space between two cards always belongs to one of their keys. While
    /// a card is in the hand its own colliders are switched off and its key stands in for it.
    /// </summary>
    public class CardHandHoverStrip : MonoBehaviour {
        private const string ContainerName = "HandHoverKeys";
        // A key never goes below this width; two cards almost exactly on top of each other
        // would otherwise produce a degenerate, point-sized key.
        private const float MinKeyWidth = 0.01f;

        [Tooltip("The transform the hand cards are children of - PlayerDeckManager's top card position. The keys live in its space, so they share the layout's coordinates.")]
        [SerializeField] private Transform _cardSpace;

        [Header("Key shape")]
        [Tooltip("The drawn width of a card. Neighbouring keys always meet between their cards, so this places only the two outer edges, half of it beyond the outer cards' centres.")]
        [Min(0.01f)]
        [SerializeField] private float _keyWidth = 11.6f;
        [Tooltip("Length of a key along the card space's Z, the card's long side.")]
        [Min(0.01f)]
        [SerializeField] private float _keyDepth = 18.6f;
        [Min(0.001f)]
        [SerializeField] private float _keyThickness = 0.1f;
        [Tooltip("Moves every key along Z from its card's resting centre. Positive is away from the player.")]
        [SerializeField] private float _depthOffset;
        [Tooltip("Moves every key along Y from its card's resting height.")]
        [SerializeField] private float _heightOffset;
        [Tooltip("Moves each boundary between two keys by this share of the distance between their cards. Positive gives more of the overlap to the card on the right, which is drawn on top.")]
        [Range(-0.5f, 0.5f)]
        [SerializeField] private float _boundaryBias;
        [Tooltip("How much longer the viewed card's key grows on its far side, so the pointer can move up onto the raised card without ending the view.")]
        [Min(0f)]
        [SerializeField] private float _viewedKeyExtension = 8f;

        [Header("Debug")]
        [SerializeField] private bool _showKeysInGame;
        [SerializeField] private Material _keyMaterial;
        [SerializeField] private Color _keyColor = new(0.2f, 0.8f, 1f, 0.25f);
        [SerializeField] private Color _viewedKeyColor = new(1f, 0.75f, 0.2f, 0.4f);

        [Helpers.ConsoleVariable("hand_keys", "Shows the hover keys of the player's hand in the Game view.", AltersState = false)]
        public bool ShowKeysInGame {
            get => _showKeysInGame;
            set {
                _showKeysInGame = value;
                ApplyKeys();
            }
        }

        private static Mesh _displayMesh;

        private readonly List<GameObject> _cards = new();
        private readonly List<Vector3> _restingPositions = new();
        private readonly List<CardHandHoverKey> _keys = new();

        private Transform _container;
        private GameObject _viewedCard;
        private Material _fallbackMaterial;
        private bool _warnedSpaceMismatch;
        private bool _warnedNoMaterial;

        /// <summary>
        /// Replaces the strip's keys so they follow the current hand. restingLocalPositions
        /// holds each card's resting local position, read by the owner, in the same order
        /// as cards.
        /// </summary>
        public void Rebuild(IReadOnlyList<GameObject> cards, IReadOnlyList<Vector3> restingLocalPositions) {
            // Outside play mode nothing is rebuilt, so edit-time layout changes leave colliders
            // and keys alone.
            if (!Application.isPlaying) {
                return;
            }

            // Cards that left the hand get their colliders back before the lists are replaced, or
            // they would stay unpointable.
            ReleaseCardsThatLeft(cards);

            _cards.Clear();
            _restingPositions.Clear();

            for (int i = 0; i < cards.Count; i++) {
                var card = cards[i];

                // Null cards are skipped along with their positions, keeping both lists aligned by
                // index.
                if (card == null) {
                    continue;
                }

                SetCardCollidersEnabled(card, false);

                _cards.Add(card);
                _restingPositions.Add(restingLocalPositions[i]);
            }

            // A viewed card that left the hand is forgotten, so no key keeps its extension.
            if (_viewedCard != null && !_cards.Contains(_viewedCard)) {
                _viewedCard = null;
            }

            ApplyKeys();
        }

        /// <summary>
        /// Marks one card of the hand as being viewed, which lengthens its key.
        /// </summary>
        public void SetViewedCard(GameObject card) {
            // Repeating the same card or naming one outside the hand does nothing and avoids a
            // rebuild.
            if (card == null || !_cards.Contains(card) || _viewedCard == card) {
                return;
            }

            _viewedCard = card;
            ApplyKeys();
        }

        public void ClearViewedCard(GameObject card) {
            // Only the currently viewed card can clear the view, so a late clear from a card
            // already replaced does nothing.
            if (_viewedCard == null || _viewedCard != card) {
                return;
            }

            _viewedCard = null;
            ApplyKeys();
        }

        private void OnValidate() {
            // Lets inspector changes move the keys while playing.
            if (Application.isPlaying && _cards.Count > 0) {
                ApplyKeys();
            }
        }

        /// <summary>
        /// Gives the colliders back to every card that is no longer part of the given hand.
        /// </summary>
        private void ReleaseCardsThatLeft(IReadOnlyList<GameObject> cards) {
            foreach (var card in _cards) {
                if (card == null) {
                    continue;
                }

                bool stillInHand = false;

                for (int i = 0; i < cards.Count && !stillInHand; i++) {
                    stillInHand = cards[i] == card;
                }

                if (!stillInHand) {
                    SetCardCollidersEnabled(card, true);
                }
            }
        }

        private static void SetCardCollidersEnabled(GameObject card, bool enabled) {
            foreach (var cardCollider in card.GetComponents<Collider>()) {
                cardCollider.enabled = enabled;
            }
        }

        private void ApplyKeys() {
            int count = _cards.Count;

            // With no container the keys cannot be placed, so the whole update stops and existing
            // keys stay as they were.
            if (count > 0 && !EnsureContainer()) {
                return;
            }

            // The pool only grows; smaller hands deactivate spare keys instead.
            while (_keys.Count < count) {
                _keys.Add(CardHandHoverKey.Create(_container, DisplayMesh));
            }

            float halfWidth = _keyWidth * 0.5f;
            // The material is resolved only when keys are shown, so the fallback is not created
            // otherwise.
            Material material = _showKeysInGame ? ResolveDisplayMaterial() : null;

            for (int i = 0; i < _keys.Count; i++) {
                var key = _keys[i];

                // Keys are pooled, so one left over from a larger hand is switched off rather
                // than destroyed.
                if (i >= count) {
                    if (key.gameObject.activeSelf) {
                        key.Bind(null);
                        key.gameObject.SetActive(false);
                    }

                    continue;
                }

                var card = _cards[i];
                var restingPosition = _restingPositions[i];

                // Each boundary is the midpoint between two cards, nudged by the bias, so a
                // pointer resting between two cards only ever has those two keys to choose from.
                bool hasLeftBoundary = i > 0;
                bool hasRightBoundary = i < count - 1;

                // Outer edges use half the card width from the outer card's centre. Example: width
                // 11.6 and an end card at x 0 give an edge at -5.8.
                float left = hasLeftBoundary ? Boundary(i - 1) : restingPosition.x - halfWidth;
                float right = hasRightBoundary ? Boundary(i) : restingPosition.x + halfWidth;

                // With a single card there are no boundaries at all, so the card stands alone
                // in the middle of its full footprint instead of at its left edge.
                float width = Mathf.Max(right - left, MinKeyWidth);

                bool isViewed = card == _viewedCard;
                // The viewed key grows by the extension and its centre moves half that amount, so
                // the near edge stays put and only the far side reaches further.
                float keyDepth = _keyDepth + (isViewed ? _viewedKeyExtension : 0f);

                var localCenter = new Vector3(
                    (left + right) * 0.5f,
                    restingPosition.y + _heightOffset,
                    restingPosition.z + _depthOffset + (isViewed ? _viewedKeyExtension * 0.5f : 0f));

                key.gameObject.SetActive(true);
                key.Bind(card);
                key.Place(localCenter, new Vector3(width, _keyThickness, keyDepth));
                key.SetDisplay(_showKeysInGame, material, isViewed ? _viewedKeyColor : _keyColor);

                WarnIfCardSpaceDiffers(card);
            }
        }

        /// <summary>
        /// The x where two neighbouring cards' keys meet, at index and index + 1. Read from the
        /// cards' resting positions, so the keys keep meeting wherever the cards sit.
        /// </summary>
        private float Boundary(int index) {
            // Example: cards at x 0 and 2 with bias 0.25 meet at 1 - 0.5 = 0.5, giving the right
            // card more of the gap.
            float leftX = _restingPositions[index].x;
            float rightX = _restingPositions[index + 1].x;

            // The bias range of plus or minus 0.5 keeps the boundary between the two card centres.
            return (leftX + rightX) * 0.5f - _boundaryBias * (rightX - leftX);
        }

        private bool EnsureContainer() {
            if (_container != null) {
                return true;
            }

            if (_cardSpace == null) {
                Debug.LogError("CardHandHoverStrip : no card space assigned, so the hand has no hover keys. Run Tools/Claude/Card Hand Hover/Apply Content.", this);
                return false;
            }

            // A plain local-identity object, so positions set on the keys inside behave the
            // same as if they were parented straight to the card space.
            var containerObject = new GameObject(ContainerName);
            _container = containerObject.transform;
            _container.SetParent(_cardSpace, false);
            _container.localPosition = Vector3.zero;
            _container.localRotation = Quaternion.identity;
            _container.localScale = Vector3.one;

            return true;
        }

        private void WarnIfCardSpaceDiffers(GameObject card) {
            // The warning is given once per strip, not once per card.
            if (_warnedSpaceMismatch || card.transform.parent == _cardSpace) {
                return;
            }

            _warnedSpaceMismatch = true;

            Debug.LogWarning($"CardHandHoverStrip : card '{card.name}' is not a child of the card space '{_cardSpace.name}', so its key is not where the card rests.", this);
        }

        private Material ResolveDisplayMaterial() {
            if (_keyMaterial != null) {
                return _keyMaterial;
            }

            if (_fallbackMaterial == null) {
                // Sprites/Default is only found if the shader is included in the build.
                var shader = Shader.Find("Sprites/Default");

                if (shader != null) {
                    _fallbackMaterial = new Material(shader) { name = "HandHoverKeyDebug (runtime)" };
                }
            }

            if (_fallbackMaterial == null && !_warnedNoMaterial) {
                _warnedNoMaterial = true;

                Debug.LogWarning("CardHandHoverStrip : no key material and no Sprites/Default shader, so the keys cannot be shown.", this);
            }

            return _fallbackMaterial;
        }

        private static Mesh DisplayMesh {
            get {
                if (_displayMesh != null) {
                    return _displayMesh;
                }

                // A unit quad in the XY plane; Place scales it to the key's width and depth.
                var mesh = new Mesh {
                    name = "HandHoverKeyQuad",
                    vertices = new[] {
                        new Vector3(-0.5f, -0.5f, 0f),
                        new Vector3(0.5f, -0.5f, 0f),
                        new Vector3(-0.5f, 0.5f, 0f),
                        new Vector3(0.5f, 0.5f, 0f)
                    },
                    uv = new[] { Vector2.zero, Vector2.right, Vector2.up, Vector2.one },
                    triangles = new[] { 0, 2, 1, 2, 3, 1 }
                };

                _displayMesh = mesh;
                _displayMesh.RecalculateNormals();
                _displayMesh.RecalculateBounds();

                return _displayMesh;
            }
        }

        private void OnDrawGizmos() {
            foreach (var key in _keys) {
                if (key == null || !key.gameObject.activeInHierarchy) {
                    continue;
                }

                var color = key.Card != null && key.Card == _viewedCard ? _viewedKeyColor : _keyColor;
                // Gizmos use full alpha so the wire boxes stay visible whatever the key colours
                // are.
                color.a = 1f;

                Gizmos.color = color;
                Gizmos.matrix = key.transform.localToWorldMatrix;
                Gizmos.DrawWireCube(key.Collider.center, key.Collider.size);
            }

            Gizmos.matrix = Matrix4x4.identity;
        }
    }
}
