/*
 * Combat spell that, when cast, logs the request and asks the player deck manager to turn one card
 * carrying _cardTagToDraw. It does not use the target encounter and never blocks casting.
 */
using Cards;
using Encounters;
using Enums;
using Managers;
using UnityEngine;

namespace CombatSpells
{
    public class CombatSpellDrawCard : CombatSpell
    {
        [SerializeField]
        private CardTagEnum _cardTagToDraw;

        public override bool CanBeCasted(EncounterControllerCombat combatController)
        {
            return true;
        }

        public override void CastLogic(Card cardController, EncounterControllerCombat combatController)
        {
            Debug.Log($"CombatSpellDrawCard : Casting spell to draw card with tag {_cardTagToDraw.ToString()}");
            GlobalManager.PlayerDeckManager.TurnOneCard(_cardTagToDraw);
        }
    }
}
