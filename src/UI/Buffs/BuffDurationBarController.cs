/*
 * Rebuilds a centred row of bubble copies from a template each time the turn status is set, fading
 * the leading bubbles that stand for used turns. SetTurnStatus destroys the bubbles it spawned
 * last time before spawning new ones, so the list holds only the current row.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UI.Buffs
{
    /// <summary>
    /// Displays the duration of a buff as a horizontal list of round bubbles.
    /// Each bubble represents one remaining turn; used turns are faded out.
    /// </summary>
    public class BuffDurationBarController : MonoBehaviour
    {
        [SerializeField]
        private GameObject _roundBubbleReference;
        [SerializeField]
        private float _spacing = 6f;
        [SerializeField]
        private float _passedAlpha = 0.3f;

        private readonly List<GameObject> _spawnedBubbles = new();

        public void SetTurnStatus(int totalTurns, int turnsRemaining)
        {
            if (totalTurns <= 0 || _roundBubbleReference == null)
                return;

            // Clamping keeps the faded count within 0 to totalTurns, e.g. 5 remaining of 3 shows
            // all three at full alpha.
            turnsRemaining = Mathf.Clamp(turnsRemaining, 0, totalTurns);
            ClearBubbles();

            float width = _roundBubbleReference.GetComponent<RectTransform>().rect.width;
            // Centres the row on this transform: with 3 turns, width 20 and spacing 6 the row
            // spans 72, so startX is -36 + 10 = -26 and bubbles sit at -26, 0 and 26.
            float startX = -(totalTurns * width + (totalTurns - 1) * _spacing) / 2f + width / 2f;

            for (int i = 0; i < totalTurns; i++)
            {
                GameObject bubble = Instantiate(_roundBubbleReference, transform);
                bubble.SetActive(true);

                RectTransform rect = bubble.GetComponent<RectTransform>();
                rect.anchoredPosition = new Vector2(startX + i * (width + _spacing), 0f);

                // Used turns come first: 3 total with 1 remaining fades indexes 0 and 1 and leaves
                // only index 2 at full alpha.
                bool isActive = i >= totalTurns - turnsRemaining;
                SetBubbleAlpha(bubble, isActive ? 1f : _passedAlpha);

                _spawnedBubbles.Add(bubble);
            }
        }

        private void SetBubbleAlpha(GameObject bubble, float alpha)
        {
            // A CanvasGroup is added when the bubble lacks one, so the alpha covers the whole
            // bubble.
            CanvasGroup group = bubble.GetComponent<CanvasGroup>();
            if (group == null)
                group = bubble.AddComponent<CanvasGroup>();

            group.alpha = alpha;
        }

        private void ClearBubbles()
        {
            foreach (GameObject bubble in _spawnedBubbles)
            {
                if (bubble != null)
                    Destroy(bubble);
            }

            _spawnedBubbles.Clear();
        }
    }
}
