/*
 * Combat entity whose HP and armor live in a UnitStats component. The setters clamp values to the
 * max stats. Each HP change replaces a floating health number, and that number fades when the
 * object is destroyed. Attack always reads 0, and the entity never reports itself as the player.
 */
using Combat;
using DamageNumbersPro;
using Enums;
using Stats;
using UnityEngine;
using Visual.DamageNumbers;

namespace GameEntities
{
    public class GameEntityCreature : GameEntity, ICombatUnit
    {
        [SerializeField] protected UnitStats _unitStats;
        [SerializeField] protected DamageNumberSpawner _healthNumberSpawner;

        private DamageNumber _healthNumber;

        public UnitStats UnitStats => _unitStats;

        /// <summary>
        /// HP is read from the current-HP stat and truncated to an int, so a stored 0.9 counts as
        /// dead.
        /// </summary>
        public bool IsAlive => UnitHP > 0;

        public GameObject GameObject => gameObject;

        public bool IsPlayer() => false;

        public int UnitHP => (int)_unitStats.GetValue(StatID.HP_CURRENT);

        public int UnitAttack => 0;

        public int UnitArmor => (int)_unitStats.GetValue(StatID.ARMOR_CURRENT);

        private void OnDestroy()
        {
            ShutDownHealthNumber();
        }

        public void SetUnitArmor(int newArmorValue)
        {
            // Caps only the upper end. With ARMOR_MAX at 5, a request of 8 stores 5, while
            // negative values pass through unchanged.
            newArmorValue = Mathf.Min(newArmorValue, (int)_unitStats.GetValue(StatID.ARMOR_MAX));

            _unitStats.SetStat(StatID.ARMOR_CURRENT, newArmorValue);
        }

        public void SetUnitHP(int newHpValue)
        {
            newHpValue = Mathf.Min(newHpValue, (int)_unitStats.GetValue(StatID.HP_MAX));

            _unitStats.SetStat(StatID.HP_CURRENT, newHpValue);

            UpdateHealthNumber(newHpValue);
        }

        public void SubtractCombatCost(int damageValue)
        {
        }

        public void SetLevel(int level)
        {
            _level = level;

            SetupStats(level);
        }

        public void SetupStats(int level)
        {
            UnitStatsBuillder.BuildByLevel(_unitStats, level);
        }

        protected void UpdateHealthNumber(int newHpValue)
        {
            if (_healthNumberSpawner == null)
                return;

            if (_healthNumber != null)
            {
                _healthNumber.FadeOut();
                _healthNumber = null;
            }

            // No number is shown at zero HP or below, or at full health. In those cases the
            // previous number has already been faded above.
            if (newHpValue <= 0 || newHpValue == (int)_unitStats.GetValue(StatID.HP_MAX))
                return;

            _healthNumber = _healthNumberSpawner.SpawnNumber(UnitHP.ToString(), gameObject.transform);
        }

        protected void ShutDownHealthNumber()
        {
            if (_healthNumber == null)
                return;

            _healthNumber.FadeOut();
            _healthNumber = null;
        }
    }
}
