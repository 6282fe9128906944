/*
 * Combat spell that removes the most costly other card from the player's hand and deals damage
 * equal to that card's point cost plus a bonus. Hand cards are told apart by their
 * GameProgressiveId, so the casting card is left out of the candidates by id.
 */
using System.Collections.Generic;
using Cards;
using Combat;
using Encounters;
using Enums;
using Events;
using Game;
using Helpers;
using Managers;
using UnityEngine;
using UnityEngine.Assertions;

namespace CombatSpells
{
    public class CombatSpellLastWord : CombatSpell
    {
        [SerializeField]
        private DamageTypeEnum _damageType;

        [SerializeField]
        [Cards.Upgrades.CardParameter("bonus_damage", "ui_card_parameter_bonus_damage")]
        private int _bonusDamage;

        public override bool CanBeCasted(EncounterControllerCombat combatController)
        {
            // Two cards are needed: the casting card plus at least one other card that can be
            // discarded.
            return GlobalManager.PlayerDeckManager.GetHandCardCount() >= 2;
        }

        public override void CastLogic(Card cardController, EncounterControllerCombat combatController)
        {
            int myCardHandId = cardController.GetComponent<GameProgressiveId>().Id;
            List<Card> handCardList = GlobalManager.PlayerDeckManager.GetHandCardList();
            
            // Every hand card needs a GameProgressiveId component, because the casting card's
            // position is found by comparing ids.
            int myCardHandIndex = handCardList.FindIndex(card => card.GetComponent<GameProgressiveId>().Id == myCardHandId);
            if (myCardHandIndex < 0)
            {
                Debug.LogWarning("CombatSpellLastWord : Could not find card in player's hand to remove for last word effect.");
                return;
            }
            Debug.Log($"CombatSpellLastWord : Removing card with CardHandId {myCardHandId} from eligible targets");
            handCardList.RemoveAt(myCardHandIndex);

            // With only the casting card in hand there is nothing to discard, so no prefab is
            // shown and no damage is dealt.
            if (handCardList.Count == 0)
            {
                return;
            }
            
            List<Card> mostCostlyCards = CardHelper.GetMostCostlyCards(handCardList);

            if (mostCostlyCards.Count == 0)
            {
                return;
            }

            // Ties between equally costly cards go to the first one GetMostCostlyCards returns.
            // Example: other cards costing 2, 4 and 4 with a bonus of 1 pick the first 4-cost card
            // and deal 5 damage.
            Card selectedCard = mostCostlyCards[0];
            int cost = selectedCard.PointCost + _bonusDamage;
            Debug.Log($"CombatSpellLastWord : Selected card CardHandId [{selectedCard.GetComponent<GameProgressiveId>().Id}] {selectedCard.name} with cost {cost}");

            SpawnEventPrefab(combatController);
            
            // The chosen card leaves the hand before the damage is inflicted.
            GlobalManager.PlayerDeckManager.RemoveCardFromHand(selectedCard.gameObject);
            GlobalManager.CombatController.InflictDamage(combatController,
                new Combat.Damage(_damageType, cost, DamageEventSourceEnum.CARDS, null));
        }
    }
}
