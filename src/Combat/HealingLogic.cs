/*
 * Heals a combat unit by setting its HP to the old value plus the amount, then reading the HP back
 * so the log shows what the unit actually accepted.
 */
using UnityEngine;

namespace Combat
{
    public static class HealingLogic
    {
        public static int HealUnit(ICombatUnit healingUnit, int healAmount)
        {
            int oldHP = healingUnit.UnitHP;
            healingUnit.SetUnitHP(oldHP + healAmount);

            int newHP = healingUnit.UnitHP;
            int actualHealAmount = newHP - oldHP;

            // Debug the healing effect
            Debug.Log($"HealingLogic : Healed {healingUnit.GameObject.name} for {actualHealAmount} HP (from {oldHP} to {newHP})");

            // Returns the resulting HP, not the healed amount: from 8 HP healed by 5, if SetUnitHP
            // clamps at 10, the log shows 2 and the call returns 10.
            return newHP;
        }
    }
}
