using Cards;
using UI.Hero;
using UnityEngine;

namespace UI.Tooltip
{
    // Adapts a card's keyword explanations into the tooltip: title from localization, text composed
    // from the card definition.
    //
    // The definition comes from _cardUI when set (only if it explains keywords), otherwise from the
    // parent Card.
    public class TooltipDataAdapterCardTags : TooltipDataAdapter
    {
        [SerializeField]
        private CardUI _cardUI;

        private Card _card;

        public override void Refresh()
        {
            var definition = ResolveDefinition();
            // A card with no keywords yields empty, invalid data instead of a title with no body.
            if (definition == null || !CardDescriptionComposer.HasKeywords(definition))
            {
                TooltipName = string.Empty;
                TooltipText = string.Empty;
                _isDataValid = false;
                return;
            }

            TooltipName = Managers.GlobalManager.LocalizationManager.GetLocalizedStringOrDefault("card_tag_tooltip_title");
            TooltipText = CardDescriptionComposer.ComposeKeywordExplanations(definition);
            _isDataValid = true;
        }

        private CardDefinition ResolveDefinition()
        {
            if (_cardUI != null)
            {
                // When _cardUI is assigned, the parent Card is never consulted, even if the UI
                // does not explain keywords.
                return _cardUI.ExplainsKeywords ? _cardUI.Definition : null;
            }

            // The parent Card is cached on first lookup; a re-parented adapter keeps the old card.
            if (_card == null)
            {
                _card = GetComponentInParent<Card>();
            }

            return _card != null ? _card.Definition : null;
        }
    }
}
