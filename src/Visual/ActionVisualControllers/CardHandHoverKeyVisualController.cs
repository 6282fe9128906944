using DecksOfCards;
using Game;
using Managers;
using UnityEngine;

namespace Visual.ActionVisualControllers
{
    /// While active, reports this object to the hand hover strip as the viewed card;
    /// the report is cleared again when it is deactivated or disabled.
    public class CardHandHoverKeyVisualController : ActionVisualController
    {
        private bool _reported;

        public override void Activate(GameContext gameState = null)
        {
            CardHandHoverStrip strip = ResolveStrip();
            if (strip == null)
                return;

            // Marked only when a strip took the report, so Deactivate does nothing for a report
            // never made.
            _reported = true;
            strip.SetViewedCard(gameObject);
        }

        public override void Deactivate(GameContext gameState = null)
        {
            if (!_reported)
                return;

            _reported = false;
            CardHandHoverStrip strip = ResolveStrip();
            if (strip != null)
                strip.ClearViewedCard(gameObject);
        }

        private void OnDisable()
        {
            // A card disabled while viewed would otherwise stay reported as viewed.
            Deactivate();
        }

        private static CardHandHoverStrip ResolveStrip()
        {
            return GlobalManager.Instance != null ? GlobalManager.CardHandHoverStrip : null;
        }
    }
}
