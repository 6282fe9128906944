/*
 * Card view for combat spells: setup copies the definition's spell list, and playing checks then
 * casts each spell in turn against the combat controller.
 */
using CombatSpells;
using System.Collections.Generic;
using UnityEngine;

namespace Cards
{
    public class CombatSpellCard : Card
    {
        private List<CombatSpell> _combatSpellList = null;

        /// <summary>
        /// Hit point costed cards report no engagement discount; action point ones do.
        /// </summary>
        public override bool ReceivesEngagementDiscounts => !_hpAsCost;

        public override void SetupByDefinition(CardDefinition definition)
        {
            base.SetupByDefinition(definition);
            CombatSpellCardDefinition combatSpellCardDefinition = definition as CombatSpellCardDefinition;
            _combatSpellList = combatSpellCardDefinition.CombatSpellList;
        }

        public override bool CanBePlayed()
        {
            // An unset or empty list makes the card unplayable; otherwise every spell must agree.
            if (_combatSpellList == null || _combatSpellList.Count == 0) return false;

            return _combatSpellList.TrueForAll(spell => spell.CanBePlayed());
        }

        public bool CanBeCasted(Encounters.EncounterControllerCombat combatController)
        {
            return _combatSpellList.TrueForAll(spell => spell.CanBeCasted(combatController));
        }

        public void Play(Encounters.EncounterControllerCombat combatController)
        {
            // Spells are cast in list order, and the loop stops at the first that cannot be cast,
            // logging a warning.
            foreach (CombatSpell combatSpell in _combatSpellList)
            {
                if (!combatSpell.CanBeCasted(combatController))
                {
                    Debug.LogWarning("CombatSpellCard : Cannot cast spell " + combatSpell.name);
                    return;
                }

                combatSpell.Cast(this, combatController);
            }
        }
    }
}
