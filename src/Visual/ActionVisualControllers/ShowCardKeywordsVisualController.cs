using UI.Tooltip;
using UI.Positioning;
using Game;
using UnityEngine;

namespace Visual.ActionVisualControllers
{
    /// <summary>
    /// Shows a card's keyword tooltip by starting hover on a tooltip trigger and ending it on
    /// deactivate, with _shown keeping those calls paired. Awake points the tooltip positioning at
    /// _positionSource.
    /// </summary>
    public class ShowCardKeywordsVisualController : ActionVisualController
    {
        [SerializeField]
        private TooltipTrigger _tooltipTrigger;
        [SerializeField]
        private UIAdaptivePositioning _tooltipPositioning;
        [SerializeField]
        private Transform _positionSource;

        private bool _shown;

        private void Awake()
        {
            if (_tooltipPositioning != null && _positionSource != null)
                _tooltipPositioning.SetSourceTransform(_positionSource);
        }

        public override void Activate(GameContext gameState = null)
        {
            // Without a trigger nothing is shown, and _shown stays false so Deactivate does
            // nothing.
            if (_shown || _tooltipTrigger == null)
                return;

            _shown = true;
            _tooltipTrigger.BeginHover();
        }

        public override void Deactivate(GameContext gameState = null)
        {
            if (!_shown)
                return;

            _shown = false;

            if (_tooltipTrigger != null)
                _tooltipTrigger.EndHover();
        }

        private void OnDisable()
        {
            // EndHover is not called here; clearing the flag only lets the next Activate begin
            // hover again.
            _shown = false;
        }
    }
}
