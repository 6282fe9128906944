/*
 * Spawns card prefabs, tracks the spawned objects, and removes them one at a time or all at once.
 * SpawnCard instantiates under the given parent, sets the deck id before initializing the card,
 * and tags the card's interaction controllers by deck. DespawnCard hands cards with a
 * ModularEffectController to that effect instead of destroying them. DestroyAllCards destroys
 * everything still tracked.
 */
using System.Collections.Generic;
using Cards;
using Enums;
using Helpers;
using Interaction;
using Visual.ModularEffect;
using UnityEngine;

namespace DecksOfCards
{
    public class CardManager : MonoBehaviour
    {
        private List<GameObject> _spawnedCards = new();

        public GameObject SpawnCard(CardDefinition cardDefinition, Transform parent, DeckOfCardsId deckOfCardsId)
        {
            GameObject newCardObject = Instantiate(cardDefinition.CardPrefab, parent);
            _spawnedCards.Add(newCardObject);

            // Without a CardController the instance is destroyed and null is returned, so callers
            // must check the result.
            if (!newCardObject.TryGetComponent<CardController>(out var cardController))
            {
                Debug.LogError($"CARD_MANAGER : Missing CardController component");
                Destroy(newCardObject);
                return null;
            }
            
            cardController.SetDeckOfCardsId(deckOfCardsId); 
            cardController.InitializeCard(cardDefinition);
            ApplyInteractionCategory(newCardObject, deckOfCardsId);

            return newCardObject;
        }

        private void ApplyInteractionCategory(GameObject cardObject, DeckOfCardsId deckOfCardsId)
        {
            // Only dungeon and player decks map to a category. Any other deck id leaves the
            // controllers' existing categories untouched.
            InteractionCategoryEnum category = deckOfCardsId switch
            {
                DeckOfCardsId.DUNGEON_DECK => InteractionCategoryEnum.DUNGEON_CARD,
                DeckOfCardsId.PLAYER_DECK => InteractionCategoryEnum.PLAYER_HAND_CARD,
                _ => InteractionCategoryEnum.NONE
            };

            if (category == InteractionCategoryEnum.NONE)
                return;

            foreach (var interaction in cardObject.GetComponents<InteractionController>())
            {
                interaction.SetCategory(category);
            }
        }

        public void DespawnCard(GameObject cardObject)
        {
            _spawnedCards.Remove(cardObject);
            // Smoothing is turned off first, so the card stops moving toward its last target
            // whichever branch follows.
            PositionHelper.DisableSmoothPosition(cardObject);

            // Cards with a modular effect have it activated instead, and this method does not
            // destroy them.
            if(cardObject.TryGetComponent<ModularEffectController>(out var modularEffectController))
            {
                modularEffectController.ActivateEffect();
                return;
            }

            Destroy(cardObject);
        }

        public void DestroyAllCards()
        {
            Debug.Log($"CardManager : Destroying {_spawnedCards.Count} cards");
            foreach (var cardObject in _spawnedCards)
            {
                Destroy(cardObject);
            }
            _spawnedCards.Clear();
        }
    }
}
