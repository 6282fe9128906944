/*
 * Highlights a card by showing a second background image and tinting the main background toward
 * white, and undoes both on deactivation; Start caches the original colour that both states are
 * built from.
 */
using Game;
using UnityEngine;
using UnityEngine.UI;

namespace Visual.ActionVisualControllers
{
    public class CardHighlighVisualController : ActionVisualController
    {
        [SerializeField, Range(0f,1f)] private float brightenFactor = 0.5f;
        [SerializeField] private Image _backgroundImage;
        [SerializeField] private Image _backgroundHighlightImage;
        private Color _startColor;
        private Color _highlightColor;
        
        public override void Activate(GameContext gameState)
        {
            _backgroundHighlightImage.enabled = true;
            _backgroundImage.color = _highlightColor;
        }

        public override void Deactivate(GameContext gameState)
        {
            _backgroundHighlightImage.enabled = false;
            _backgroundImage.color = _startColor;
        }

        private void Start()
        {
            _startColor = _backgroundImage.color;
            // Each channel moves brightenFactor of the way to 1, so r 0.2 with factor 0.5 becomes
            // 0.2 + 0.8 × 0.5 = 0.6; alpha is kept.
            _highlightColor = new Color(
                _startColor.r + (1 - _startColor.r) * brightenFactor, 
                _startColor.g + (1 - _startColor.g) * brightenFactor, 
                _startColor.b + (1 - _startColor.b) * brightenFactor,
                _startColor.a);
        }
    }
}
