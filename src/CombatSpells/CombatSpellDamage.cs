/*
 * Combat spell that spawns its event prefab and then deals a fixed amount of damage of one
 * configured type to the target through the global combat controller, marked as coming from cards.
 * It can always be cast.
 */
using Managers;
using Cards;
using Combat;
using Cards.Upgrades;
using Encounters;
using Enums;
using Events;
using UnityEngine;

namespace CombatSpells
{
    public class CombatSpellDamage : CombatSpell
    {
        [SerializeField]
        private DamageTypeEnum _damageType;

        [SerializeField]
        [CardParameter("damage", "ui_card_parameter_damage")]
        private int _damage;

        public override bool CanBeCasted(EncounterControllerCombat combatController)
        {
            return true;
        }

        public override void CastLogic(Card cardController, EncounterControllerCombat combatController)
        {
            SpawnEventPrefab(combatController);
            GlobalManager.CombatController.InflictDamage(combatController,
                new Combat.Damage(_damageType, _damage, DamageEventSourceEnum.CARDS, null));
        }
    }
}
