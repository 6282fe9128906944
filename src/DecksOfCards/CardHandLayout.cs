/*
 * Lays out hand cards on a circular arc in this object's local space. It spreads them evenly along
 * X, turns each about Y by its place on the arc plus an extra outward fan, moves outer cards to
 * lower Z, and lifts each card slightly above the one before it. Every change to the card list
 * runs UpdateLayout. That pass drops destroyed cards, then hands the resting positions to the
 * optional hover strip in the same order as the cards.
 */
using System.Collections.Generic;
using Game;
using Helpers;
using Visual;
using UnityEngine;

namespace DecksOfCards {
    public class CardHandLayout : MonoBehaviour {
        [Tooltip("Optional. Given every resting pose this layout computes, so the hand is pointed at through fixed keys rather than the cards' own colliders.")]
        [SerializeField] private CardHandHoverStrip _hoverStrip;

        /// <summary>
        /// List order is the left-to-right order of the hand. _restingPositions is rebuilt in step
        /// with it on every layout pass, and the hover strip pairs the two lists by index.
        /// </summary>
        private readonly List<GameObject> _cards = new();
        private readonly List<Vector3> _restingPositions = new();

        [Header("Layout Settings")]
        [Tooltip("Maximum distance between adjacent cards. If cards do not fit, spacing is reduced automatically.")]
        [Min(0)]
        [SerializeField] private float _spacing = 1f;
        /// <summary>
        /// Width to fit the hand into when the transform is not a RectTransform, or its rect has no
        /// positive width.
        /// </summary>
        [SerializeField] private float _fallbackLayoutWidth = 6f;
        [SerializeField] private float _maxAngle = 15f;
        [SerializeField] private float _additionalOuterAnglePerCard = 1.5f;
        /// <summary>
        /// The arc radius starts here and shrinks by _curveRadiusDecreasePerCard for each card past
        /// the first, never below _minCurveRadius. A smaller radius bends the hand more.
        /// </summary>
        [SerializeField] private float _baseCurveRadius = 10f;
        [SerializeField] private float _curveRadiusDecreasePerCard = 0.35f;
        [SerializeField] private float _minCurveRadius = 3f;
        /// <summary>
        /// Each card rests this much higher than the card before it, so later cards sit above
        /// earlier ones.
        /// </summary>
        [SerializeField] private float _layeringHeight = 0.1f;

        private Transform _transform;

        /// <summary>
        /// Number of cards currently managed by this layout.
        /// </summary>
        public int CardCount => this._cards.Count;

        /// <summary>
        /// Gets the list of all cards in the layout.
        /// </summary>
        public List<GameObject> Cards => this._cards;

        /// <summary>
        /// Lets inspector edits reposition the cards at once; an inactive object is skipped.
        /// </summary>
        private void OnValidate() {
            if (!this.gameObject.activeInHierarchy)
                return;

            this.UpdateLayout();
        }

        /// <summary>
        /// Adds a new card to the hand and updates its layout.
        /// </summary>
        public void AddCard(GameObject newCard) {
            this._cards.Add(newCard);
            this.UpdateLayout();
        }

        /// <summary>
        /// Removes a specific card from the hand.
        /// </summary>
        public void RemoveCard(GameObject cardToRemove) {
            this._cards.Remove(cardToRemove);
            this.UpdateLayout();
        }

        /// <summary>
        /// Removes a specific card from the hand by the given hand id.
        /// </summary>
        public void RemoveCardByHandId(int handId) {
            // Cards without a GameProgressiveId never match, and only the first matching card is
            // removed.
            var card = this._cards.Find(card =>
                card.TryGetComponent<GameProgressiveId>(out var id) && id.Id == handId);

            if (card != null) {
                this._cards.Remove(card);
                this.UpdateLayout();
            } else {
                Debug.LogWarning($"Card with HandId {handId} not found in hand layout.");
            }
        }

        /// <summary>
        /// Removes the first card from the hand and destroys it.
        /// </summary>
        public void RemoveFirstCard() {
            if (this._cards.Count > 0) {
                // Unity's Destroy takes effect at the end of the frame, so the reference is still
                // removed from the list right away.
                Destroy(this._cards[0]);
                this._cards.RemoveAt(0);
                this.UpdateLayout();
            }
        }

        /// <summary>
        /// Removes all cards from the hand and destroys them.
        /// </summary>
        public void Purge() {
            foreach (var card in this._cards) {
                if (card != null) {
                    Destroy(card);
                }
            }
            this._cards.Clear();
            this.UpdateLayout();
        }

        /// <summary>
        /// Checks how many cards with the given source are in the hand.
        /// </summary>
        public int ContainsCard(global::Cards.CardDefinition cardSource) {
            var found = 0;

            // Counts every copy whose CardId matches; objects without a Card component are
            // ignored.
            this._cards.ForEach(cardObject => {
                if (cardObject.TryGetComponent<global::Cards.Card>(out var card) && card.CardId == cardSource.CardId) {
                    found++;
                }
            });

            return found;
        }

        /// <summary>
        /// Recalculates the visual layout of all cards in the hand.
        /// </summary>
        public void UpdateLayout() {
            if (this._transform == null) {
                this._transform = this.transform;
            }

            // Destroyed cards compare equal to null under Unity's ==, so they are dropped here
            // before anything is indexed.
            this._cards.RemoveAll(card => card == null);
            this._restingPositions.Clear();

            if (this._cards.Count == 0) {
                // The strip still gets the empty lists so it can give colliders back to the
                // departed cards and switch off its keys.
                if (this._hoverStrip != null) {
                    this._hoverStrip.Rebuild(this._cards, this._restingPositions);
                }

                return;
            }

            int cardCount = this._cards.Count;
            float spacing = this.CalculateCardSpacing(cardCount);
            // Example: 5 cards at spacing 1 give a total width of 4, firstCardX -2, and cards at
            // -2, -1, 0, 1, 2. The half width of 2 sets a floor for the radius.
            float totalCardWidth = spacing * Mathf.Max(0, cardCount - 1);
            float curveRadius = this.CalculateCurveRadius(cardCount, totalCardWidth * 0.5f);
            float firstCardX = -totalCardWidth * 0.5f;

            for (int cardIndex = 0; cardIndex < cardCount; cardIndex++) {
                var cardObject = this._cards[cardIndex];
                float localXPosition = cardCount == 1
                    ? 0f
                    : firstCardX + cardIndex * spacing;
                float angle = this.CalculateCardAngle(localXPosition, curveRadius)
                    + this.CalculateAdditionalOuterAngle(cardIndex, cardCount);
                float depth = this.CalculateCardDepth(localXPosition, curveRadius);
                float height = cardIndex * this._layeringHeight;
                var targetPosition = new Vector3(localXPosition, height, depth);

                this.ApplyCardTransform(cardObject, targetPosition, angle);
                this._restingPositions.Add(targetPosition);
            }

            if (this._hoverStrip != null) {
                this._hoverStrip.Rebuild(this._cards, this._restingPositions);
            }
        }
        
        private void ApplyCardTransform(GameObject card, Vector3 targetPosition, float angle) {
            var targetRotation = Quaternion.Euler(0f, angle, 0f);
            
            // Cards with a PositionSmoother record the pose as their ready position and rotation
            // and move toward it through the smoother; other cards snap to it directly.
            if (card.TryGetComponent<PositionSmoother>(out var smoother)) {
                card.SetCardReadyPosition(targetPosition);
                card.SetCardReadyRotation(targetRotation);
                smoother.SetTargetLocalPosition(targetPosition, 0);
                smoother.SetTargetLocalRotation(targetRotation, 0);
            } else {
                card.transform.localPosition = targetPosition;
                card.transform.localRotation = targetRotation;
            }
        }

        /// <summary>
        /// Uses the configured spacing unless the cards would overflow the available width.
        /// Example: width 6 with 8 cards gives 6/7 ≈ 0.857, which is below 1, so 0.857 is used.
        /// With 4 cards, 6/3 = 2 is above 1, so 1 is kept.
        /// </summary>
        private float CalculateCardSpacing(int cardCount) {
            if (cardCount <= 1) {
                return 0f;
            }

            float targetSpacing = Mathf.Max(0f, this._spacing);
            float availableWidth = Mathf.Max(0f, this.GetAvailableWidth());

            if (availableWidth <= 0f) {
                return targetSpacing;
            }

            float fittedSpacing = availableWidth / (cardCount - 1);
            return fittedSpacing < targetSpacing ? fittedSpacing : targetSpacing;
        }

        private float GetAvailableWidth() {
            if (this._transform is RectTransform rectTransform) {
                float width = rectTransform.rect.width;

                if (width > 0f) {
                    return width;
                }
            }

            // Example: fallback 6 and spacing 1 give 6. The result is never below _spacing, so
            // with two cards the configured spacing always fits.
            return Mathf.Max(this._fallbackLayoutWidth, this._spacing);
        }

        /// <summary>
        /// Example: base 10 with 0.35 per card and 5 cards gives 10 - 1.4 = 8.6. The floor is
        /// max(3, 2 + 0.01) = 3, so 8.6 is kept. Keeping the radius above the half width keeps
        /// every x inside the circle, so Asin and Sqrt stay defined.
        /// </summary>
        private float CalculateCurveRadius(int cardCount, float halfWidth) {
            float decreasedRadius = this._baseCurveRadius
                                  - (cardCount - 1) * this._curveRadiusDecreasePerCard;
            float geometricMinRadius = Mathf.Max(this._minCurveRadius, halfWidth + 0.01f);

            return Mathf.Max(decreasedRadius, geometricMinRadius);
        }

        private float CalculateCardAngle(float x, float curveRadius) {
            if (curveRadius <= 0f) {
                return 0f;
            }

            // The angle is the card's bearing on the circle, asin(x / r). Example: x = 2, r = 8.6
            // gives asin(0.2326) ≈ 13.45°, under a 15° cap.
            float normalizedX = Mathf.Clamp(x / curveRadius, -1f, 1f);
            float angle = Mathf.Asin(normalizedX) * Mathf.Rad2Deg;

            return Mathf.Clamp(angle, -this._maxAngle, this._maxAngle);
        }

        private float CalculateCardDepth(float x, float curveRadius) {
            if (curveRadius <= 0f) {
                return 0f;
            }

            float clampedX = Mathf.Clamp(x, -curveRadius, curveRadius);
            float normalizedX = clampedX / curveRadius;
            // This is the sagitta, r(1 - sqrt(1 - (x/r)²)). Example: x = 2, r = 8.6 gives 8.6 × (1
            // - 0.9726) ≈ 0.236, so the card sits at z ≈ -0.236 and the middle card stays at 0.
            float yOffset = curveRadius * (1f - Mathf.Sqrt(1f - normalizedX * normalizedX));

            return -yOffset;
        }

        /// <summary>
        /// The fan grows linearly with distance from the middle index. Example: 5 cards at 1.5
        /// gives -3, -1.5, 0, 1.5 and 3 degrees. It is added after the _maxAngle clamp, so the
        /// total can go past that cap.
        /// </summary>
        private float CalculateAdditionalOuterAngle(int cardIndex, int cardCount) {
            if (cardCount <= 1 || Mathf.Approximately(this._additionalOuterAnglePerCard, 0f)) {
                return 0f;
            }

            float cardCenter = (cardCount - 1) * 0.5f;
            float offsetFromCenter = (float)cardIndex - cardCenter;
            float direction = Mathf.Sign(offsetFromCenter);
            float distanceFromCenter = Mathf.Abs(offsetFromCenter);

            return direction * distanceFromCenter * this._additionalOuterAnglePerCard;
        }
    }
}
