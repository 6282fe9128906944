using Events;
using Enums;
using Traits;
using UnityEngine;
using Managers;
using Helpers;
using Player;
using Buffs;

namespace Combat
{
    public static class CombatLogic
    {
        [ConsoleVariable("god", "1 makes the player take no damage: every hit on the player resolves as 0.")]
        public static bool GodMode;

        public static CombatOutcomeEnum EngageCombat(ICombatUnit encounterUnit)
        {
            // Opens a swing so deaths during this exchange are queued; the finally closes it even
            // if the logic throws.
            GlobalManager.ChainDeathSequencer?.BeginCombatSwing();

            try
            {
                return EngageCombatLogic(encounterUnit);
            }
            finally
            {
                GlobalManager.ChainDeathSequencer?.EndCombatSwing();
            }
        }

        private static CombatOutcomeEnum EngageCombatLogic(ICombatUnit encounterUnit)
        {
            PlayerInstance playerInstance = GlobalManager.GameContext.PlayerInstance;
            CombatOutcomeEnum combatOutcome = CombatOutcomeEnum.NONE;

            // What the exchange costs the player: their attack, capped at the defender's HP plus
            // armour, e.g. attack 7 against 3 HP and 2 armour costs 5.
            int combatCost = Mathf.Min(encounterUnit.UnitHP + encounterUnit.UnitArmor, playerInstance.UnitAttack);
            Damage playerToCreatureDamage = new Damage(DamageTypeEnum.PHYSICAL, playerInstance.UnitAttack, DamageEventSourceEnum.COMBAT, playerInstance.GameObject);

            // Fires before the player's own hit resolves so a handler can still change
            // `Amount` before `InflictsDamage` absorbs it.
            GameEventDispatcher.InvokeOnBeforePlayerDealDamageEvent(new BeforePlayerDealDamageEvent(playerToCreatureDamage, DamageEventSourceEnum.COMBAT));
            // Holds the defender's remaining HP, not the damage dealt, despite the name.
            int damageInflictedToEncounterUnit = InflictsDamage(playerToCreatureDamage, encounterUnit);
            playerInstance.SubtractCombatCost(combatCost);
            Debug.Log($" {playerInstance} attacks {encounterUnit} for potential {playerInstance.UnitAttack} damage. Defender HP is now {damageInflictedToEncounterUnit}");

            if (encounterUnit.UnitHP <= 0)
            {
                Debug.Log($"COMBAT LOGIC : {encounterUnit} has been defeated!");
                combatOutcome |= CombatOutcomeEnum.DEFENDER_DEAD;
                // The death is queued now, while the player's card is still swinging -
                // see ChainDeathSequencer.
                ReserveStruckCreature(encounterUnit);
            }
            else
            {
                // The counter-attack equals the defender's remaining HP after the first strike,
                // before trait and buff changes.
                Damage creatureToPlayerDamage = new Damage(DamageTypeEnum.PHYSICAL, encounterUnit.UnitHP, DamageEventSourceEnum.COMBAT, encounterUnit.GameObject);
                // The counter-attack is the *defender's* attack, so its traits may modify it.
                TraitManager counterResponder = FindTraitManager(encounterUnit.GameObject);
                counterResponder?.ProcessCounterAttackDamage(creatureToPlayerDamage);

                // Buffs on the defender may modify its counter-attack too.
                if (encounterUnit.GameObject != null)
                {
                    BuffManager buffManager = encounterUnit.GameObject.GetComponentInParent<BuffManager>();
                    buffManager?.ProcessCounterAttackDamage(creatureToPlayerDamage);
                }

                int unmodifiedCreatureDamageAmount = creatureToPlayerDamage.Amount;
                damageInflictedToEncounterUnit = InflictsDamageToPlayer(creatureToPlayerDamage);
                
                Debug.Log($" {encounterUnit} counter-attacks {playerInstance} for potential {unmodifiedCreatureDamageAmount} damage. Attacker HP is now {damageInflictedToEncounterUnit}");

                // Only a surviving player strikes again; a dead player leaves the creature alive.
                if(playerInstance.UnitHP <= 0)
                {
                    Debug.Log($"COMBAT LOGIC : {playerInstance} has been defeated!");
                    combatOutcome |= CombatOutcomeEnum.ATTACKER_DEAD;
                }
                else
                {
                    // Second strike for the defender's remaining HP plus armour.
                    Damage playerToCreatureDamage2 = new Damage(DamageTypeEnum.PHYSICAL, encounterUnit.UnitHP + encounterUnit.UnitArmor, DamageEventSourceEnum.COMBAT, playerInstance.GameObject);
                    InflictsDamage(playerToCreatureDamage2, encounterUnit);

                    Debug.Log($"COMBAT LOGIC : {encounterUnit} has been defeated after counter-attack!");
                    combatOutcome |= CombatOutcomeEnum.DEFENDER_DEAD;
                    ReserveStruckCreature(encounterUnit);
                }
            }

            return combatOutcome;
        }

        /// <summary>
        /// Reserves the head of <see cref="ChainDeathSequencer"/>'s queue for a creature
        /// that has just been killed by a strike. A no-op when there is no sequencer.
        /// </summary>
        private static void ReserveStruckCreature(ICombatUnit encounterUnit)
        {
            GlobalManager.ChainDeathSequencer?.ReserveDeathSlot(encounterUnit.GameObject);
        }
        
        public static int InflictsDamageToPlayer(Damage damage)
        {
            // Fires ahead of every hit on the player, so a handler can still adjust the
            // amount before `InflictsDamage` absorbs it.
            GameEventDispatcher.InvokeOnBeforePlayerTakeDamageEvent(new BeforePlayerTakeDamageEvent(damage));
            return InflictsDamage(damage, GlobalManager.GameContext.PlayerInstance);
        }
        
        public static int InflictsDamage(Damage damage, ICombatUnit defender)
        {
            int totalArmorLoss = 0;
            int totalHPLoss = 0;
            // Found once so traits see the hit both before and after it lands.
            Traits.TraitManager defenderTraitManager = FindTraitManager(defender.GameObject);

            // The defender's traits may change the incoming amount first.
            defenderTraitManager?.ProcessIncomingDamage(damage);
            
            if (damage.Type.HasFlag(DamageTypeEnum.PHYSICAL))
            {
                // Only PHYSICAL damage reaches armour; other types go straight to HP.
                totalArmorLoss = Mathf.Min(damage.Amount, defender.UnitArmor);
            }

            // Check again as ShieldManager + Three-Strike? can change damage amount
            if (totalArmorLoss > 0)
            {
                defender.SetUnitArmor(defender.UnitArmor - totalArmorLoss);
            }
            // HP loss is what armour did not absorb, capped at current HP, e.g. 6 damage, 2
            // armour, 3 HP: 2 armour lost, 3 HP lost, 1 wasted.
            totalHPLoss = Mathf.Min(damage.Amount - totalArmorLoss, defender.UnitHP);
            
            int hpReset = defender.UnitHP - totalHPLoss;
            // Amount is rewritten to what actually landed, so events and traits see 5 rather than
            // 6 in that example.
            damage.Amount = totalArmorLoss + totalHPLoss;
            
            defender.SetUnitHP(hpReset);
            GameEventDispatcher.InvokeOnDamageDealt(new DamageDealtEvent(defender.GameObject, damage, defender.IsPlayer()));
            Debug.Log($"InflictsDamage to {defender} for {damage.Amount} Dmg. Hp left {hpReset}");

            // Let the defender's traits react to the hit.
            defenderTraitManager?.NotifyDamageTaken(damage, defender);

            if (damage.Attacker != null)
            {
                FindTraitManager(damage.Attacker)?.NotifyDamageInflicted(damage, defender);
            }

            return hpReset;
        }

        private static Traits.TraitManager FindTraitManager(GameObject owner)
        {
            return owner == null ? null : owner.GetComponent<Traits.TraitManager>();
        }
    }
}
