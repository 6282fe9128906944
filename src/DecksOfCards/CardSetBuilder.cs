/*
 * Draws a random list of card definitions from a card set source, or resolves a fixed list from
 * card ids. Build picks random entries and keeps one only if its chance roll passes and its
 * per-deck cap is not reached. It stops at the wanted count or after about ten attempts per wanted
 * card. Per-entry counts live in a static dictionary that each Build call replaces. BuildFixed
 * keeps the id order and drops ids that do not resolve.
 */
using System.Collections.Generic;
using Cards;
using Enums;
using Managers;
using Player;
using UnityEngine;

namespace DecksOfCards
{
    public class CardSetBuilder
    {
        /// <summary>
        /// Counts how often each source entry was accepted during the current Build call. It is
        /// keyed by the CardSource object, so two entries sharing one definition are capped
        /// separately.
        /// </summary>
        private static Dictionary<CardSource, int> _extractedCardsMapping;

        public static List<CardDefinition> Build(CardSetSource cardSetSource, int num)
        {
            List<CardDefinition> cardDefinitions = new List<CardDefinition>();
            _extractedCardsMapping = new Dictionary<CardSource, int>();
            int sanityCheck = num * 10; // Add a sanity check, the total number of iterations is ten times the number of wanted cards
            do
            {
                int index = Random.Range(0, cardSetSource.CardSourceList.Count);
                CardSource cardSource = cardSetSource.CardSourceList[index];
                // The && means the cap check, which also records the pick, runs only after the
                // chance roll passes, so failed rolls use none of a card's quota.
                if (ChanceSucceded(cardSource) && ThisCardIsAllowed(cardSource))
                {
                    cardDefinitions.Add(cardSource.CardDefinition);
                }

                if (cardDefinitions.Count >= num) 
                    break;
            } while (sanityCheck-- > 0);

            return cardDefinitions;
        }

        private static bool ChanceSucceded(CardSource cardSource)
        {
            // The int overload of Random.Range excludes the top, giving 0 to 100. Chance 100
            // always passes, Chance 50 passes on 51 of the 101 rolls, and Chance 0 passes only on
            // a roll of 0.
            return Random.Range(0, 101) <= cardSource.Chance;
        }

        private static bool ThisCardIsAllowed(CardSource cardSource)
        {
            // A MaxPerDeck of zero or less means no cap, and such cards are not counted.
            if (cardSource.CardDefinition.MaxPerDeck <= 0) 
                return true;
            if (!_extractedCardsMapping.ContainsKey(cardSource))
            {
                _extractedCardsMapping.Add(cardSource, 1);
                return true;
            }

            // Example with MaxPerDeck 2: the first pick stores 1, the second raises it to 2, and
            // the third is refused here.
            if (_extractedCardsMapping[cardSource] >= cardSource.CardDefinition.MaxPerDeck)
            {
                Debug.Log($"{"CardSetBuilder : Skipped card "}{cardSource.CardDefinition.Illustration.name}{" max reached : "}{cardSource.CardDefinition.MaxPerDeck}");
                return false;
            }

            _extractedCardsMapping[cardSource]++;
            return true;
        }

        public static List<CardDefinition> BuildFixed(CardIdSet cardSet)
        {
            List<CardDefinition> cardDefinitions = new List<CardDefinition>();
            Debug.Log($"{"CardSetBuilder : Building fixed card set with "}{cardSet.CardIdList.Count}{" cards"}");

            PlayerInstance playerInstance = GlobalManager.GameContext.PlayerInstance;
            cardSet.CardIdList.ForEach(cardId =>
            {
                // Ids resolve through the player instance when one exists, otherwise straight from
                // the card database; unresolved ids are logged and left out, so the list can be
                // shorter than the id set.
                CardDefinition cardDefinition = playerInstance != null
                    ? playerInstance.ResolveCard(cardId)
                    : GlobalManager.CardDatabase.GetPrefab(cardId);
                if (cardDefinition != null)
                {
                    cardDefinitions.Add(cardDefinition);
                }
                else
                {
                    Debug.LogError($"CardSetBuilder : Card with id {cardId} not found in database");
                }
            });
            return cardDefinitions;
        }
    }
}
