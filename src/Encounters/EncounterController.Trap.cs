/*
 * Trap encounter built on the creature controller. A buff that prevents triggering jams it, and
 * triggering deals physical damage to the player equal to the trap entity's level.
 */
using UnityEngine;
using GameEntities;
using Combat;
using Events;
using Enums;

namespace Encounters
{
    public class EncounterControllerTrap : EncounterControllerCreature
    {
        public int TrapDamage
        {
            get
            {
                // Deals no damage before an entity has spawned.
                if (_gameEntity == null) return 0;
                return _gameEntity.GetLevel();
            }
        }

        public bool IsJammed
        {
            get
            {
                return TryGetComponent<Buffs.BuffManager>(out var buffManager) && buffManager.AnyPreventsTrigger();
            }
        }

        protected override bool TriggerRequirementsAreMet(bool onExploration)
        {
            // A jammed trap fails before the base requirements are checked.
            if (IsJammed) return false;
            return base.TriggerRequirementsAreMet(onExploration);
        }

        protected override bool TriggerLogic(bool onExploration)
        {
            // The damage is sourced as card damage, with the trap entity as its origin object.
            CombatLogic.InflictsDamageToPlayer(new Damage(DamageTypeEnum.PHYSICAL, TrapDamage, DamageEventSourceEnum.CARDS, _gameEntity.gameObject));
            return true;
        }
    }
}
