/*
 * Casts a drain: spawns the event prefab, deals a fixed amount of the configured damage type to
 * the encounter through the global combat controller, then heals the player by a fixed amount. The
 * action-point bonus is paid only when the player was already at maximum HP before the heal.
 */
using Cards.Upgrades;
using Combat;
using Encounters;
using Managers;
using UnityEngine;
using Enums;
using Player;
using Stats;

namespace CombatSpells
{
    public class CombatSpellLifeDrain : CombatSpell
    {
        [SerializeField] DamageTypeEnum _damageType;
        [SerializeField][CardParameter("damage", "ui_card_parameter_damage")] int _damage;
        [SerializeField][CardParameter("heal", "ui_card_parameter_heal")] int _healAmount;
        [SerializeField] [CardParameter("ap_gain_at_full_hp", "ui_card_parameter_ap_gain_at_full_hp")] int _apGainAtFullHp;
        public override bool CanBeCasted(EncounterControllerCombat combatController)
        {
            return true;
        }

        public override void CastLogic(Cards.Card cardController, EncounterControllerCombat combatController)
        {
            SpawnEventPrefab(combatController);
            
            Debug.Log($"DungeonSpellDamage.Cast: Inflicting {_damage} {_damageType} damage to {combatController.EncounterGameEntity}");
            GlobalManager.CombatController.InflictDamage(combatController, new Damage(_damageType, _damage, Events.DamageEventSourceEnum.CARDS));
            
            //check if player is full hp
            PlayerInstance playerInstance = GlobalManager.GameContext.PlayerInstance;
            // Read before HealUnit runs; checked afterwards, the bonus would also go to a player
            // the heal had just filled to maximum.
            bool isPlayerFullHp = playerInstance.UnitHP >= (int)playerInstance.UnitStats.GetValue(StatID.HP_MAX);
            // heal player
            HealingLogic.HealUnit(playerInstance, _healAmount);
            // Both operands are plain bools, so & gives the same result as &&. A zero or negative
            // _apGainAtFullHp never grants points.
            if(_apGainAtFullHp > 0 & isPlayerFullHp)
                playerInstance.AddActionPoints(_apGainAtFullHp);

        }
    }
}
