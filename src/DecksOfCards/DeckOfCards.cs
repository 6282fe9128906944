/*
 * Holds an ordered list of card definitions, dealt one at a time from the front, so the first
 * element is the top of the deck. The list is filled either randomly from a CardSetSource or from
 * a fixed CardIdSet. The source and size are stored, so with looping on an empty deck rebuilds
 * itself from them on the next draw; PrepareLoopSource stores them without building. Remaining
 * cards can be exported as card ids or registry keys and rebuilt from those lists for checkpoints.
 */
using System.Collections.Generic;
using System.Linq;
using Cards;
using Enums;
using Game.Save;
using Managers;
using Player;
using UnityEngine;

namespace DecksOfCards
{
    public class DeckOfCards : MonoBehaviour
    {
        /// <summary>
        /// When set, an empty deck still counts as having cards and refills on the next draw.
        /// </summary>
        [SerializeField] protected bool _loopCards;
        protected CardSetSource _cardSetSource;
        protected CardIdSet _cardIdSet;
        protected int _numberOfCards;
        protected List<CardDefinition> _cardList = new();
        protected int _cardInDeck;

        public int CardInDeck => _cardInDeck;

        public bool HasCardLeft => _loopCards || _cardInDeck > 0;

        /// <summary>
        /// Returns the live list, not a copy, so a caller that modifies it changes the deck while
        /// _cardInDeck keeps its old value until the next draw or rebuild.
        /// </summary>
        public List<CardDefinition> GetCardList()
        {
            return _cardList;
        }

        public void Initialize(CardSetSource cardSetSource, int numberOfCards)
        {
            _cardSetSource = cardSetSource;
            _numberOfCards = numberOfCards;
            _cardList = CardSetBuilder.Build(_cardSetSource, _numberOfCards);
            _cardInDeck = _cardList.Count;
            Debug.Log($"{"DECK_OF_CARD : Initialized with "}{_cardInDeck}{" cards"}");
        }

        /// <summary>
        /// Rebuilds from the stored sources, checking the random set source first, so a stored
        /// CardSetSource wins even if a CardIdSet was also set. The rebuilt list is not shuffled
        /// here.
        /// </summary>
        protected void Initialize()
        {
            if (_cardSetSource != null)
            {
                Initialize(_cardSetSource, _numberOfCards);
            }
            else if (_cardIdSet != null)
            {
                Initialize(_cardIdSet);
            }
            else
            {
                Debug.LogError("DECK_OF_CARD : No card set source or card id set source provided for initialization");
            }
        }

        public void Initialize(CardIdSet cardSet)
        {
            _cardIdSet = cardSet;
            _cardList = CardSetBuilder.BuildFixed(cardSet);
            _cardInDeck = _cardList.Count;
            _numberOfCards = _cardInDeck;
            Debug.Log($"{"DECK_OF_CARD : Initialized with FIXED "}{_cardInDeck}{" cards"}");
        }

        public CardDefinition GetNextCard()
        {
            // With looping on, the deck is rebuilt in place and the draw continues from the new
            // list; without it, null tells the caller the deck is empty.
            if (_cardInDeck == 0)
            {
                if (_loopCards)
                {
                    Debug.Log("DECK_OF_CARD : Looping cards");
                    Initialize();
                }
                else
                {
                    return null;
                }
            }

            // Cards come off the front: a list [A, B, C] returns A and leaves [B, C] with
            // _cardInDeck at 2.
            CardDefinition cardDefinition = _cardList.First();
            _cardList.RemoveAt(0);
            _cardInDeck = _cardList.Count;

            return cardDefinition;
        }

        public List<CardId> GetRemainingCardIds()
        {
            List<CardId> cardIds = new List<CardId>(_cardList.Count);
            foreach (CardDefinition card in _cardList)
            {
                if (card != null)
                {
                    cardIds.Add(card.CardId);
                }
            }

            return cardIds;
        }

        /// <summary>
        /// Only stores the source for a later loop rebuild; the current list is untouched.
        /// </summary>
        public void PrepareLoopSource(CardIdSet cardIdSet)
        {
            _cardIdSet = cardIdSet;
        }

        public void PrepareLoopSource(CardSetSource cardSetSource, int numberOfCards)
        {
            _cardSetSource = cardSetSource;
            _numberOfCards = numberOfCards;
        }

        public List<string> GetRemainingCardKeys()
        {
            List<string> keys = new List<string>(_cardList.Count);
            RunContentRegistry registry = GlobalManager.RunContentRegistry;
            foreach (CardDefinition card in _cardList)
            {
                if (card == null)
                {
                    continue;
                }

                // Cards without a registry key are left out, so the key list can be shorter than
                // the deck.
                if (registry.TryGetKey(card.gameObject, out string key))
                {
                    keys.Add(key);
                }
                else
                {
                    Debug.LogWarning($"{"DECK_OF_CARD : Card '"}{card.name}{"' is not in the content registry"}");
                }
            }

            return keys;
        }

        /// <summary>
        /// Unknown keys and objects without a CardDefinition are skipped. _numberOfCards keeps
        /// whatever was set earlier, for example by PrepareLoopSource.
        /// </summary>
        public void RestoreFromCardKeys(List<string> cardKeyList)
        {
            _cardList = new List<CardDefinition>(cardKeyList.Count);
            RunContentRegistry registry = GlobalManager.RunContentRegistry;
            foreach (string key in cardKeyList)
            {
                if (!registry.TryResolveCardDefinition(key, out GameObject cardObject) ||
                    !cardObject.TryGetComponent(out CardDefinition cardDefinition))
                {
                    Debug.LogWarning($"{"DECK_OF_CARD : Cannot restore unknown card key '"}{key}{"'"}");
                    continue;
                }

                _cardList.Add(cardDefinition);
            }

            _cardInDeck = _cardList.Count;
            Debug.Log($"{"DECK_OF_CARD : Restored "}{_cardInDeck}{" cards from snapshot keys"}");
        }

        public void RestoreFromCardIds(List<CardId> cardIdList)
        {
            _cardList = new List<CardDefinition>(cardIdList.Count);
            PlayerInstance playerInstance = GlobalManager.GameContext.PlayerInstance;
            foreach (CardId cardId in cardIdList)
            {
                // Resolves through the player instance; ids it cannot resolve are skipped and
                // logged.
                CardDefinition cardDefinition = playerInstance.ResolveCard(cardId);
                if (cardDefinition == null)
                {
                    Debug.LogWarning($"{"DECK_OF_CARD : Cannot restore unknown card "}{cardId}");
                    continue;
                }

                _cardList.Add(cardDefinition);
            }

            _cardInDeck = _cardList.Count;
            _numberOfCards = _cardInDeck;
            Debug.Log($"{"DECK_OF_CARD : Restored "}{_cardInDeck}{" cards from snapshot"}");
        }

        public void Shuffle()
        {
            // Fisher-Yates shuffle
            for (int i = _cardList.Count - 1; i > 0; i--)
            {
                // The int overload excludes the top bound, so i + 1 lets index i swap with itself.
                // With 3 cards, i = 2 picks from 0 to 2, then i = 1 picks from 0 to 1.
                int randomIndex = Random.Range(0, i + 1);
                
                // Swap the elements
                (_cardList[i], _cardList[randomIndex]) = (_cardList[randomIndex], _cardList[i]);
            }
        }
    }
}
