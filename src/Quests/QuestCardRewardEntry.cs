using Enums;
using UnityEngine;

namespace Quests
{
    /// <summary>
    /// One card a quest's completion makes owned, shown with an optional icon in the quest's reward row.
    /// </summary>
    [System.Serializable]
    public struct QuestCardRewardEntry
    {
        [Tooltip("The card to make owned.")]
        [SerializeField] private CardId _cardId;

        [Tooltip("Shown in the quest's reward row. Left empty, the overlay's default card icon is used.")]
        [SerializeField] private Sprite _icon;

        public CardId CardId => _cardId;
        public Sprite Icon => _icon;

        /// <summary>False until a card has been chosen.</summary>
        public bool IsValid => _cardId != CardId.NONE;

        public QuestCardRewardEntry(CardId cardId, Sprite icon = null)
        {
            _cardId = cardId;
            _icon = icon;
        }

        public override string ToString()
        {
            if (!IsValid)
                return "invalid (no card)";

            return $"card {_cardId}";
        }
    }
}
