/*
 * Combat spell that turns the player's life into damage. It drains the player down to 1 HP and
 * deals damage scaled by the HP spent, plus a flat bonus. Both playing and casting require more
 * than 1 HP, so at least 1 HP is always spent.
 */
using Cards;
using Cards.Upgrades;
using Combat;
using Encounters;
using Enums;
using Events;
using Managers;
using UnityEngine;

namespace CombatSpells
{
    public class CombatSpellDamageConsumeLife : CombatSpell
    {
        [SerializeField]
        private DamageTypeEnum _damageType;

        [SerializeField]
        [CardParameter("damage_per_hp", "ui_card_parameter_damage_per_hp")]
        private int _damagePerHp;

        [SerializeField]
        [CardParameter("bonus_damage", "ui_card_parameter_bonus_damage")]
        private int _bonusDamage;

        public override bool CanBePlayed()
        {
            return GlobalManager.GameContext.PlayerInstance.UnitHP > 1;
        }

        public override bool CanBeCasted(EncounterControllerCombat combatController)
        {
            return CanBePlayed();
        }

        public override void CastLogic(Card cardController, EncounterControllerCombat combatController)
        {
            SpawnEventPrefab(combatController);

            // Example: at 10 HP with 3 damage per HP and a bonus of 5, hpCost is 9 and the target
            // takes 3*9+5 = 32.
            int hpCost = GlobalManager.GameContext.PlayerInstance.UnitHP - 1;
            int damageAmount = _damagePerHp * hpCost + _bonusDamage;
            
            // The player's cost is dealt as PHYSICAL damage whatever _damageType is, and it is
            // applied before the target is hit.
            CombatLogic.InflictsDamageToPlayer(new Combat.Damage(DamageTypeEnum.PHYSICAL, hpCost, DamageEventSourceEnum.CARDS, null));
            GlobalManager.CombatController.InflictDamage(combatController,
                new Combat.Damage(_damageType, damageAmount, DamageEventSourceEnum.CARDS, null));
        }
    }
}
