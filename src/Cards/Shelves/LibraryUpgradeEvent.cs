using System.Collections.Generic;
using Enums;

namespace Cards.Shelves
{
    /// <summary>Announces that a card was raised one level through the library.</summary>
    /// <param name="Card">The card raised.</param>
    /// <param name="Level">The new level.</param>
    /// <param name="Cost">What was spent, as (item, quantity) pairs.</param>
    public readonly struct LibraryUpgradeEvent
    {
        public CardDefinition Card { get; }
        public int Level { get; }
        public IReadOnlyList<(ItemId item, int quantity)> Cost { get; }

        public LibraryUpgradeEvent(CardDefinition card, int level, IReadOnlyList<(ItemId item, int quantity)> cost)
        {
            Card = card;
            Level = level;
            // The totals actually spent for this level.
            Cost = cost;
        }
    }
}
