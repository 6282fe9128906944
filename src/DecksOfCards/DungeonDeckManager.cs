/*
 * Runs the dungeon tile deck: it builds and shuffles a random deck and flips cards one at a time
 * into a single spawned card object at the top card position. It remembers that card's definition.
 * For checkpoints it exports the remaining deck as registry keys and the flipped tile's encounters
 * as a snapshot. It restores both, respawning the flipped card and reapplying its encounters.
 */
using System.Collections.Generic;
using Cards;
using DungeonTiles;
using Enums;
using Game;
using Game.Save;
using Managers;
using UnityEngine;

namespace DecksOfCards
{
    /// <summary>
    /// The dungeon side of the board. Holds the deck of tile cards and the spawned flip card.
    /// </summary>
    public class DungeonDeckManager : MonoBehaviour
    {
        [SerializeField] private DeckOfCardsId _deckOfCardsId;
        [SerializeField] private DeckOfCards _deckOfCards;
        [SerializeField] private Transform _topCardPosition;
        /// <summary>
        /// At most one flipped card object exists; ClearDeck destroys it before a new one is
        /// spawned.
        /// </summary>
        private GameObject _flippedCardObject;
        private CardDefinition _flippedCardDefinition;

        public CardDefinition FlippedCardDefinition => _flippedCardDefinition;

        public void Initialize(CardSetSource cardSetSource, int numberOfCards)
        {
            ClearDeck();
            _deckOfCards.Initialize(cardSetSource, numberOfCards);
            _deckOfCards.Shuffle();
        }

        public List<CardDefinition> PeekNextCards(int count)
        {
            List<CardDefinition> cards = _deckOfCards.GetCardList();
            // GetRange returns a copy, and Mathf.Min clamps the count: asking for 5 with 3 cards
            // left returns those 3 in draw order.
            return cards.GetRange(0, Mathf.Min(count, cards.Count));
        }

        /// <summary>
        /// Only the spawned flipped card is destroyed; the deck's card list is untouched and
        /// _flippedCardDefinition keeps its value.
        /// </summary>
        public void ClearDeck()
        {
            if (_flippedCardObject != null)
            {
                Destroy(_flippedCardObject);
                _flippedCardObject = null;
            }
        }

        public List<string> GetDeckCardKeys()
        {
            return _deckOfCards.GetRemainingCardKeys();
        }

        /// <summary>
        /// Snapshots the encounter set rendered on the dungeon tile currently faced.
        /// </summary>
        public TileSnapshot CaptureFlippedCardEncounters()
        {
            // Returns null when nothing is flipped or the card has no DungeonTileCard or tile
            // controller.
            DungeonTileCard tileCard = _flippedCardObject == null
                ? null
                : _flippedCardObject.GetComponent<DungeonTileCard>();
            DungeonTileController tileController = tileCard == null ? null : tileCard.DungeonTileController;
            if (tileController == null)
            {
                return null;
            }

            tileController.EnsureRoomsKnowTheirTile();
            return tileController.CaptureSnapshot(null, 0);
        }

        /// <summary>
        /// Rebuilds this manager from a checkpoint snapshot.
        /// </summary>
        public void RestoreFromSnapshot(DeckSnapshot deckSnapshot)
        {
            ClearDeck();
            _flippedCardDefinition = null;

            GameSetupData gameSetupData = GlobalManager.GameManager.CurrentGameSetupData;
            if (gameSetupData != null)
            {
                // Stores the random set source and size from the current setup so a looping deck
                // can refill later, since the restored key list carries no source.
                _deckOfCards.PrepareLoopSource(gameSetupData.DungeonCardSetSource, gameSetupData.NumberOfDungeonCards);
            }

            _deckOfCards.RestoreFromCardKeys(deckSnapshot.DungeonDeckKeys);

            // A null or empty key leaves no card flipped.
            if (string.IsNullOrEmpty(deckSnapshot.FlippedDungeonCardKey))
            {
                return;
            }

            if (!GlobalManager.RunContentRegistry.TryResolveCardDefinition(
                    deckSnapshot.FlippedDungeonCardKey, out GameObject cardObject) ||
                !cardObject.TryGetComponent(out CardDefinition cardDefinition))
            {
                Debug.LogError($"{"DUNGEON DECK MANAGER : Cannot restore flipped card '"}{deckSnapshot.FlippedDungeonCardKey}{"'"}");
                return;
            }

            _flippedCardDefinition = cardDefinition;
            _flippedCardObject = GlobalManager.CardManager.SpawnCard(cardDefinition, _topCardPosition, _deckOfCardsId);

            // Encounters are applied only when the snapshot holds them and the spawned object is a
            // dungeon tile card.
            if (deckSnapshot.FlippedCardEncounters != null &&
                _flippedCardObject.TryGetComponent(out DungeonTileCard tileCard))
            {
                tileCard.RestoreEncountersFromSnapshot(deckSnapshot.FlippedCardEncounters);
            }
        }

        public void TurnOneCard()
        {
            if (!_deckOfCards.HasCardLeft)
            {
                Debug.LogWarning("DUNGEON DECK MANAGER : No card left");
                return;
            }

            CardDefinition cardDefinition = _deckOfCards.GetNextCard();
            // The previous flipped card is destroyed only after a card was drawn; the HasCardLeft
            // early return leaves it in place.
            ClearDeck();
            _flippedCardDefinition = cardDefinition;
            _flippedCardObject = GlobalManager.CardManager.SpawnCard(cardDefinition, _topCardPosition, _deckOfCardsId);
        }
    }
}
