/*
 * Combat spell that, when cast, registers a discount of _discount with the global combat
 * controller for cards carrying _tag. It ignores the target encounter and never blocks casting.
 */
using Cards;
using Encounters;
using Enums;
using Managers;
using UnityEngine;

namespace CombatSpells
{
    public class CombatSpellAddCostDiscount : CombatSpell
    {
        [SerializeField]
        private CardTagEnum _tag = CardTagEnum.COMBO;

        [SerializeField]
        [Cards.Upgrades.CardParameter("cost_discount", "ui_card_parameter_cost_discount", 1)]
        private int _discount = 1;

        public override bool CanBeCasted(EncounterControllerCombat combatController)
        {
            return true;
        }

        public override void CastLogic(Card cardController, EncounterControllerCombat combatController)
        {
            GlobalManager.CombatController.AddCostDiscount(_tag, _discount);
        }
    }
}
