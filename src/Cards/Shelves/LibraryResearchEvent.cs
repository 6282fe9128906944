using System.Collections.Generic;
using Enums;

namespace Cards.Shelves
{
    /// <summary>Announces that a card was obtained through the library.</summary>
    /// <param name="Type">Whether the card was found at random or chosen.</param>
    /// <param name="Shelf">The shelf investigated.</param>
    /// <param name="HeroId">The hero the research was for.</param>
    /// <param name="Card">The card now unlocked.</param>
    /// <param name="Cost">What was spent, as (item, quantity) pairs.</param>
    public readonly struct LibraryResearchEvent
    {
        public LibraryResearchType Type { get; }
        public LibraryShelfDefinition Shelf { get; }
        public HeroId HeroId { get; }
        public CardDefinition Card { get; }
        /// <summary>
        /// The totals handed in by the research, not a copy of the cost asset.
        /// </summary>
        public IReadOnlyList<(ItemId item, int quantity)> Cost { get; }

        public LibraryResearchEvent(LibraryResearchType type, LibraryShelfDefinition shelf, HeroId heroId, CardDefinition card, IReadOnlyList<(ItemId item, int quantity)> cost)
        {
            Type = type;
            Shelf = shelf;
            HeroId = heroId;
            Card = card;
            Cost = cost;
        }
    }
}
