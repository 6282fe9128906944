/*
 * Holds the ordered spell list for combat spell cards and reports their type as combat spell.
 */
using CombatSpells;
using Enums;
using System.Collections.Generic;
using UnityEngine;

namespace Cards
{
    public class CombatSpellCardDefinition : CardDefinition
    {
        [SerializeField] private List<CombatSpell> _combatSpellList;

        public override CardTypeEnum CardType => CardTypeEnum.COMBAT_SPELL;
        public List<CombatSpell> CombatSpellList => _combatSpellList;

        public override bool TryGetDescriptionVariable(bool useLiveValue, out CardDescriptionVariable descriptionVariable)
        {
            // Returns the variable of the first non-null spell that yields one, asking no later
            // spells; with no list or no match it reports none.
            if (_combatSpellList != null)
            {
                foreach (CombatSpell combatSpell in _combatSpellList)
                {
                    if (combatSpell != null &&
                        combatSpell.TryGetDescriptionVariable(useLiveValue, out descriptionVariable))
                    {
                        return true;
                    }
                }
            }

            descriptionVariable = default;
            return false;
        }
    }
}
