/*
 * Manages the player's side: a shuffled deck built from a fixed card id set, the hand as card
 * objects in a CardHandLayout, and per-card counts of Exhaust cards dealt since the last
 * ResetCardLimit. Drawing pulls cards off the deck until one passes the optional tag filter, the
 * per-hand cap and the Exhaust rule, then spawns it into the hand. Played player cards leave the
 * hand through the played-card event, and discarded ones through DiscardCard. For checkpoints it
 * exports deck order, hand and Exhaust counts as card ids and rebuilds all three, also rewriting
 * the player's card set.
 */
using System.Collections.Generic;
using Cards;
using Enums;
using Events;
using Game.Save;
using Managers;
using Telemetry;
using UnityEngine;

namespace DecksOfCards
{
    /// <summary>
    /// The player side of the board: the player's card deck, the hand and the cards already played.
    /// </summary>
    public class PlayerDeckManager : MonoBehaviour
    {
        [SerializeField] private CardHandLayout _cardHandLayout;
        [SerializeField] private DeckOfCardsId _deckOfCardsId;
        [SerializeField] private DeckOfCards _deckOfCards;
        [SerializeField] private Transform _topCardPosition;
        /// <summary>
        /// Keyed by card id. CardIsAllowed lets an Exhaust card through only while its count is 0.
        /// </summary>
        private Dictionary<CardId, int> _cardsFlippedDuringThisLevel = new();

        public List<CardDefinition> GetDeckCardList()
        {
            return _deckOfCards.GetCardList();
        }

        public List<Card> GetHandCardList()
        {
            // Every layout entry yields one element, which is null where the object has no Card
            // component.
            List<GameObject> cards = _cardHandLayout.Cards;
            List<Card> cardList = new List<Card>(cards.Count);
            foreach (GameObject cardObject in cards)
            {
                cardList.Add(cardObject.GetComponent<Card>());
            }

            return cardList;
        }

        public int GetHandCardCount()
        {
            return _cardHandLayout.CardCount;
        }

        private void Start()
        {
            // Subscribed in Start and removed in OnDestroy, so the static dispatcher keeps no
            // handler for a destroyed manager.
            GameEventDispatcher.OnPlayedCard += OnPlayedCard;
        }

        private void OnDestroy()
        {
            GameEventDispatcher.OnPlayedCard -= OnPlayedCard;
        }

        /// <summary>
        /// Order: purge the hand, reset Exhaust counts, build the fixed deck, shuffle. No cards are
        /// drawn here.
        /// </summary>
        public void Initialize(CardIdSet cardSetSource)
        {
            ClearDeck();
            Debug.Log($"{"PLAYER DECK MANAGER : Initializing deck with card set source "}{cardSetSource.name}");
            ResetCardLimit();
            _deckOfCards.Initialize(cardSetSource);
            _deckOfCards.Shuffle();
        }

        public void ResetCardLimit()
        {
            _cardsFlippedDuringThisLevel = new Dictionary<CardId, int>();
            Debug.Log("PLAYER DECK MANAGER : Reset card limit");
        }

        /// <summary>
        /// Clears the hand
        /// </summary>
        private void ClearDeck()
        {
            _cardHandLayout.Purge();
        }

        public void PrepareHand()
        {
            // Draws StartingCardCount times without checking HandIsFull, then raises the hand
            // reset event once. A draw may add nothing if the deck yields no allowed card.
            for (int i = 0; i < GlobalManager.GameContext.PlayerInstance.StartingCardCount; i++)
            {
                TurnOneCard();
            }

            GameEventDispatcher.InvokeOnPlayerHandReset(new PlayerCardHandReset());
        }

        public void TurnOneCardIfMissing(CardTagEnum? cardTag = null)
        {
            if (!HandIsFull())
            {
                TurnOneCard(cardTag);
            }
        }

        public bool HandIsFull()
        {
            // A missing layout counts as full, so TurnOneCardIfMissing draws nothing.
            if (_cardHandLayout == null)
            {
                return true;
            }

            if (_cardHandLayout.CardCount >= GlobalManager.GameContext.PlayerInstance.CardHandSize)
            {
                Debug.Log($"{"PLAYER DECK MANAGER : Hand is full "}{_cardHandLayout.CardCount}{"/"}{GlobalManager.GameContext.PlayerInstance.CardHandSize}");
                return true;
            }

            return false;
        }

        public void TurnOneCard(CardTagEnum? cardTag = null)
        {
            if (!_deckOfCards.HasCardLeft)
            {
                Debug.LogWarning("PLAYER DECK MANAGER : No card left");
                return;
            }

            CardDefinition cardDefinition = null;
            bool cardFound = false;
            // Each pass removes the drawn card from the deck even when it is rejected, so filtered
            // cards are used up rather than put back. Example: a non-looping deck of 3 cards with
            // none matching the tag empties after 3 passes, later passes get null, and nothing is
            // dealt.
            for (int i = 0; i < 100; i++)
            {
                cardDefinition = _deckOfCards.GetNextCard();
                // HasFlag passes when the card's tags include every bit of cardTag.
                if (cardTag != null && cardDefinition != null && !cardDefinition.CardTag.HasFlag(cardTag))
                {
                    continue;
                }
                if (cardDefinition != null && CardIsAllowed(cardDefinition))
                {
                    cardFound = true;
                    break;
                }
            }

            // Reached when the deck ran dry or no drawn card fit within the max iterations.
            if (cardDefinition == null || !cardFound)
            {
                Debug.LogWarning("PLAYER DECK MANAGER : No card definition found for the top card after max iterations");
                return;
            }
            // The card is spawned at the deck's top position and then handed to the layout.
            GameObject cardObject = GlobalManager.CardManager.SpawnCard(cardDefinition, _topCardPosition, _deckOfCardsId);
            _cardHandLayout.AddCard(cardObject);
        }

        private bool CardIsAllowed(CardDefinition cardDefinition)
        {
            // ContainsCard gives how many copies are in the hand: with MaxPerHand 2 and two in
            // hand, a third is refused. Zero or less means no cap.
            if (cardDefinition.MaxPerHand > 0 && _cardHandLayout.ContainsCard(cardDefinition) >= cardDefinition.MaxPerHand)
            {
                Debug.Log($"PLAYER DECK MANAGER : Card {cardDefinition.Title} is not allowed in hand because it has already reached its max per hand limit ({cardDefinition.MaxPerHand})");
                return false;
            }
            
            // This check also records the deal: the first Exhaust card of an id is allowed and its
            // count becomes 1, and later ones are refused until ResetCardLimit. It runs after the
            // hand cap, so a card refused there keeps its Exhaust allowance.
            if (cardDefinition.Exhaust)
            {
                if (!_cardsFlippedDuringThisLevel.ContainsKey(cardDefinition.CardId))
                {
                    _cardsFlippedDuringThisLevel[cardDefinition.CardId] = 0;
                }
                if (_cardsFlippedDuringThisLevel[cardDefinition.CardId] >= 1)
                {
                    Debug.Log($"PLAYER DECK MANAGER : Card {cardDefinition.Title} is not allowed in hand because it has Exhaust and was already dealt since the last reset");
                    return false;
                }
                _cardsFlippedDuringThisLevel[cardDefinition.CardId]++;
            }
            
            return true;
        }

        public List<CardId> GetDeckCardIds()
        {
            return _deckOfCards.GetRemainingCardIds();
        }

        public List<CardId> GetHandCardIds()
        {
            // Objects that are null or lack a Card component are skipped.
            List<CardId> cardIds = new(_cardHandLayout.CardCount);
            foreach (GameObject cardObject in _cardHandLayout.Cards)
            {
                if (cardObject != null && cardObject.TryGetComponent(out Card card))
                {
                    cardIds.Add(card.CardId);
                }
            }

            return cardIds;
        }

        public List<CardFlipEntry> GetCardsFlippedDuringThisLevel()
        {
            List<CardFlipEntry> entries = new(_cardsFlippedDuringThisLevel.Count);
            foreach (KeyValuePair<CardId, int> entry in _cardsFlippedDuringThisLevel)
            {
                entries.Add(new CardFlipEntry { CardId = entry.Key, Count = entry.Value });
            }

            return entries;
        }

        /// <summary>
        /// Rebuilds this manager from a checkpoint snapshot.
        /// </summary>
        public void RestoreFromSnapshot(DeckSnapshot deckSnapshot)
        {
            // Order: clear the hand, restore Exhaust counts, rewrite the player's card set, set it
            // as the loop source, restore deck order, respawn the hand, then raise the hand reset
            // event.
            ClearDeck();

            _cardsFlippedDuringThisLevel = new Dictionary<CardId, int>();
            // Counts are replaced with the saved ones, not merged.
            foreach (CardFlipEntry entry in deckSnapshot.CardsFlippedDuringThisLevel)
            {
                _cardsFlippedDuringThisLevel[entry.CardId] = entry.Count;
            }

            RestorePlayerDeckSource(deckSnapshot.PlayerDeckSource);
            _deckOfCards.PrepareLoopSource(GlobalManager.GameContext.PlayerInstance.CardSet);
            _deckOfCards.RestoreFromCardIds(deckSnapshot.PlayerDeckOrder);

            // Hand cards go through AddCardById, which skips CardIsAllowed, so respawning them
            // leaves the restored Exhaust counts unchanged.
            foreach (CardId cardId in deckSnapshot.Hand)
            {
                AddCardById(cardId);
            }

            GameEventDispatcher.InvokeOnPlayerHandReset(new PlayerCardHandReset());
        }

        /// <summary>
        /// Replaces the card ids of the player's card set with the recorded ones, dropping ids
        /// the card database no longer loads.
        /// </summary>
        private static void RestorePlayerDeckSource(List<CardId> recorded)
        {
            CardIdSet cardIdSet = GlobalManager.GameContext.PlayerInstance.CardSet;
            if (cardIdSet == null)
            {
                return;
            }

            if (recorded == null || recorded.Count == 0)
            {
                Debug.Log("PLAYER DECK MANAGER : snapshot records no run deck; keeping the account's current deck for this run.");
                return;
            }

            // Example: recorded [A, B, C] with B no longer in the database writes [A, C].
            List<CardId> resolved = new List<CardId>(recorded.Count);
            foreach (CardId cardId in recorded)
            {
                if (GlobalManager.CardDatabase.GetPrefab(cardId) == null)
                {
                    Debug.LogWarning($"PLAYER DECK MANAGER : snapshot's run deck names {cardId}, which the card database no longer loads; dropped.");
                    continue;
                }

                resolved.Add(cardId);
            }

            // Writes into the player's own CardIdSet object, so later loop rebuilds and anything
            // else reading that set see the filtered list.
            cardIdSet.SetCardIdList(resolved);
        }

        public void AddCardById(CardId cardId)
        {
            // Resolution and spawning bypass the deck and every hand rule.
            CardDefinition cardDefinition = GlobalManager.GameContext.PlayerInstance.ResolveCard(cardId);
            if (cardDefinition == null)
            {
                Debug.LogWarning($"PLAYER DECK MANAGER : No card definition found for CardId {cardId}");
                return;
            }

            GameObject cardObject = GlobalManager.CardManager.SpawnCard(cardDefinition, _topCardPosition, _deckOfCardsId);
            _cardHandLayout.AddCard(cardObject);
        }

        /// <summary>
        /// The way a card leaves the hand unplayed. Records the discard, then removes the card from the hand.
        /// </summary>
        public void DiscardCard(GameObject cardObject)
        {
            RunTelemetryCollector telemetry = RunTelemetryCollector.Current;
            // Telemetry is recorded only when a collector is active; the card is removed either
            // way.
            if (telemetry != null)
            {
                telemetry.RecordDiscard(cardObject);
            }

            RemoveCardFromHand(cardObject);
        }

        public void OnPlayedCard(PlayedCardEvent eventData)
        {
            if (eventData.DeckOfCardsId.Equals(DeckOfCardsId.PLAYER_DECK))
            {
                // Only player-deck events apply. The card leaves the layout here, but DespawnCard
                // is not called, unlike in RemoveCardFromHand.
                _cardHandLayout.RemoveCard(eventData.PlayedCardObject);
            }
        }

        public void RemoveFirstCard()
        {
            _cardHandLayout.RemoveFirstCard();
        }

        public void RemoveCardFromHand(GameObject cardObject)
        {
            if (cardObject == null)
            {
                return;
            }

            _cardHandLayout.RemoveCard(cardObject);
            GlobalManager.CardManager.DespawnCard(cardObject);
        }
    }
}
