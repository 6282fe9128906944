/*
 * On Start, spawns one card from the assigned definition as a child of this object, tagged with
 * the configured deck id.
 */
using Cards;
using Enums;
using UnityEngine;

namespace DecksOfCards
{
    public class CardSpawner : MonoBehaviour
    {
        [SerializeField] private DeckOfCardsId _deckOfCardsId;
        [SerializeField] private CardManager _cardManager;
        [SerializeField] private CardDefinition _cardDefinition;

        void Start()
        {
            _cardManager.SpawnCard(_cardDefinition, gameObject.transform, _deckOfCardsId);
        }
    }
}
