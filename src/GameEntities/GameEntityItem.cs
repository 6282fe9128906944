/*
 * Pickable entity that carries a pickable kind, a resource type and an amount. Each of the three
 * Is checks compares the kind to a single enum value, so at most one of them is true.
 */
using Enums;
using UnityEngine;

namespace GameEntities
{
    public class GameEntityItem : GameEntity
    {
        [SerializeField] protected PickableTypeEnum _pickableTypeEnum;
        [SerializeField] protected ResourceTypeEnum _resourceTypeEnum;
        [SerializeField] protected int _amount;

        public PickableTypeEnum PickableTypeEnum => _pickableTypeEnum;
        public ResourceTypeEnum ResourceTypeEnum => _resourceTypeEnum;
        public int Amount => _amount;

        public bool IsResource()
        {
            return _pickableTypeEnum.Equals(PickableTypeEnum.RESOURCE);
        }

        public bool IsInventory()
        {
            return _pickableTypeEnum.Equals(PickableTypeEnum.INVENTORY);
        }

        public bool IsLoot()
        {
            return _pickableTypeEnum.Equals(PickableTypeEnum.LOOT);
        }

        /// <summary>
        /// The amount is the only field here that can be set at runtime, and no range check is
        /// applied.
        /// </summary>
        public void SetAmount(int amount)
        {
            _amount = amount;
        }
    }
}
