/*
 * Stores a resource type and an amount to spend. Only the amount can change at runtime, and it is
 * not range-checked.
 */
using Enums;
using UnityEngine;

namespace GameEntities
{
    public class ResourceReference : MonoBehaviour
    {
        [SerializeField] private ResourceTypeEnum _resourceTypeToSpend;
        [SerializeField] private int _amountToSpend;

        public ResourceTypeEnum ResourceType => _resourceTypeToSpend;
        public int Amount => _amountToSpend;
        
        public void SetAmount(int amount)
        {
            _amountToSpend = amount;
        }
    }
}
