/*
 * Counts card plays toward its step by listening to GameEventDispatcher.OnPlayedCard. It listens
 * only between Subscribe and Unsubscribe, and an optional list of card types narrows which plays
 * count. Each accepted play goes through RegisterMatch, which raises the count and notifies the
 * step.
 */
using System;
using System.Collections.Generic;
using Enums;
using Events;

namespace Tutorial.Conditions
{
    /// <summary>
    /// Satisfied when a card is played. Optionally only certain card types - leave the list empty for any
    /// card, which is the common case.
    /// </summary>
    [Serializable]
    public class TutorialConditionCardPlayed : TutorialCondition
    {
        [UnityEngine.Tooltip("Only cards of these types match. Leave empty to match any card.")]
        [UnityEngine.SerializeField] private List<CardTypeEnum> _cardTypes = new List<CardTypeEnum>();

        protected override void OnSubscribe()
        {
            GameEventDispatcher.OnPlayedCard += OnPlayedCard;
        }

        protected override void OnUnsubscribe()
        {
            GameEventDispatcher.OnPlayedCard -= OnPlayedCard;
        }

        private void OnPlayedCard(PlayedCardEvent eventData)
        {
            // A null or empty list means no filter, so every play registers a match.
            if (_cardTypes != null && _cardTypes.Count > 0)
            {
                // When a filter is set, an event whose CardType has no value is always skipped,
                // because it cannot be shown to belong to a listed type.
                if (!eventData.CardType.HasValue || !_cardTypes.Contains(eventData.CardType.Value))
                    return;
            }

            RegisterMatch();
        }

        /// <summary>
        /// Listed types are joined with a bar, so the log shows the exact filter in use.
        /// </summary>
        public override string Describe() =>
            _cardTypes == null || _cardTypes.Count == 0
                ? $"TutorialConditionCardPlayed(any card, x{_repetitionCount})"
                : $"TutorialConditionCardPlayed({string.Join("|", _cardTypes)}, x{_repetitionCount})";
    }
}
