/*
 * Contract for a combat unit: its game object, HP, attack and armor, a player check, HP and armor
 * setters, and combat cost subtraction.
 */
using UnityEngine;

namespace Combat
{
    public interface ICombatUnit
    {
        GameObject GameObject { get; }
        int UnitHP { get; }
        int UnitAttack { get; }
        int UnitArmor { get; }
        bool IsPlayer();
        void SetUnitHP(int newHpValue);
        void SetUnitArmor(int newArmorValue);
        void SubtractCombatCost(int costValue);
    }
}
