/*
 * Reads and writes card data held on components of card GameObjects, and picks the highest-cost
 * cards from a list or from the player's hand. The component helpers look up a CardReadyPosition,
 * Card or EntityType component. When the object lacks it they return false or do nothing, and the
 * Try methods leave their out value at a default: zero vector, identity rotation or 0. The two
 * setters are extension methods on GameObject.
 */
using Cards;
using DecksOfCards;
using Enums;
using System.Collections.Generic;
using UnityEngine;

namespace Helpers
{
    public static class CardHelper
    {
        /// <summary>
        /// An object without an EntityType component never matches any type.
        /// </summary>
        public static bool IsType(GameObject cardObject, EntityTypeEnum entityTypeEnum)
        {
            Entities.EntityType entityType;
            if (!cardObject.TryGetComponent(out entityType))
            {
                return false;
            }

            return entityType.Type == entityTypeEnum;
        }

        public static bool TryGetCardReadyPosition(GameObject cardObject, out Vector3 readyPosition)
        {
            readyPosition = Vector3.zero;

            CardReadyPosition cardReadyPosition;
            if (!cardObject.TryGetComponent(out cardReadyPosition))
            {
                return false;
            }

            readyPosition = cardReadyPosition.ReadyPosition;
            return true;
        }

        public static bool TryGetCardReadyRotation(GameObject cardObject, out Quaternion readyRotation)
        {
            readyRotation = Quaternion.identity;

            CardReadyPosition cardReadyPosition;
            if (!cardObject.TryGetComponent(out cardReadyPosition))
            {
                return false;
            }

            readyRotation = cardReadyPosition.ReadyRotation;
            return true;
        }

        public static void SetCardReadyPosition(this GameObject cardObject, Vector3 position)
        {
            CardReadyPosition cardReadyPosition;
            if (!cardObject.TryGetComponent(out cardReadyPosition))
            {
                return;
            }
            cardReadyPosition.SetReadyPosition(position);
        }

        public static void SetCardReadyRotation(this GameObject cardObject, Quaternion rotation)
        {
            CardReadyPosition cardReadyPosition;
            if (!cardObject.TryGetComponent(out cardReadyPosition))
            {
                return;
            }
            cardReadyPosition.SetReadyRotation(rotation);
        }

        /// <summary>
        /// Applies the same selection to the hand list from the player deck manager.
        /// </summary>
        public static List<Cards.Card> GetMostCostlyCardsInPlayerHand()
        {
            return GetMostCostlyCards(Managers.GlobalManager.PlayerDeckManager.GetHandCardList());
        }

        /// <summary>
        /// Makes a single pass and keeps every card tied for the highest PointCost. For costs 2, 5,
        /// 5, 3 the list is reset on the first 5 and the second 5 is appended, so both 5-cost cards
        /// are returned in list order. An empty list returns an empty list. Starting from
        /// int.MinValue lets even the lowest cost become the first maximum.
        /// </summary>
        public static List<Cards.Card> GetMostCostlyCards(List<Cards.Card> cardList)
        {
            List<Cards.Card> mostCostlyCards = new List<Cards.Card>();
            int maxPointCost = int.MinValue;

            foreach (Cards.Card card in cardList)
            {
                if (card.PointCost > maxPointCost)
                {
                    maxPointCost = card.PointCost;
                    mostCostlyCards.Clear();
                    mostCostlyCards.Add(card);
                }
                else if (card.PointCost == maxPointCost)
                {
                    mostCostlyCards.Add(card);
                }
            }
            return mostCostlyCards;
        }

        public static bool TryGetCardPointCost(GameObject cardObject, out int pointCost)
        {
            pointCost = 0;

            Card card;
            if (!cardObject.TryGetComponent(out card))
            {
                return false;
            }

            pointCost = card.PointCost;
            return true;
        }
    }
}
