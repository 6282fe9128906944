/*
 * Lists the stat bonuses authored on an item's game entity, each pairing a stat id with a float
 * value.
 */
using System.Collections.Generic;
using Inventory;
using Stats;
using UnityEngine;

namespace GameEntities
{
    public class ItemBonusSet : MonoBehaviour
    {
        [System.Serializable]
        public struct StatBonus
        {
            public StatID Stat;
            public float Value;
        }

        [SerializeField] private List<StatBonus> _bonuses = new List<StatBonus>();

        public IReadOnlyList<StatBonus> Bonuses => _bonuses;

        /// <summary>
        /// Gives false and a null result when the definition or its entity reference is missing.
        /// Otherwise it succeeds only if that entity's object carries this component.
        /// </summary>
        public static bool TryResolve(ItemDefinition itemDefinition, out ItemBonusSet itemBonusSet)
        {
            itemBonusSet = null;

            if (itemDefinition == null || itemDefinition.GameEntityReference == null)
                return false;

            return itemDefinition.GameEntityReference.TryGetComponent(out itemBonusSet);
        }
    }
}
