/*
 * A Unity component keeps a count per resource type in a ResourceInventory and offers set, add,
 * spend and query calls on it. Each change call reads the amount before and after and passes both
 * to the virtual OnResourceChanged. That hook runs only when the read-back amount actually moved,
 * so subclasses react only to real changes.
 */
using System.Collections.Generic;
using UnityEngine;
using Enums;

namespace Player
{
    public class ResourceData : MonoBehaviour
    {
        protected ResourceInventory inventory = new ResourceInventory();

        public void SetResources(ResourceTypeEnum type, int amount)
        {
            int previousAmount = inventory.Get(type);
            inventory.Set(type, amount);
            int currentAmount = inventory.Get(type);

            // Comparing the read-back amount, not the requested one, keeps a no-op such as setting
            // 5 on 5 from raising the hook.
            if (previousAmount == currentAmount)
            {
                return;
            }

            OnResourceChanged(type, previousAmount, currentAmount);
        }

        public void AddResource(ResourceTypeEnum type, int amount)
        {
            int previousAmount = inventory.Get(type);
            inventory.Add(type, amount);
            int currentAmount = inventory.Get(type);

            if (previousAmount == currentAmount)
            {
                return;
            }

            OnResourceChanged(type, previousAmount, currentAmount);
        }

        public bool SpendResource(ResourceTypeEnum type, int amount)
        {
            // A zero or negative spend succeeds without touching the inventory or raising the
            // hook.
            if (amount <= 0)
            {
                return true;
            }

            int previousAmount = inventory.Get(type);
            // A refused spend logs the amount read before the attempt and raises no hook.
            if (!inventory.Spend(type, amount))
            {
                Debug.Log($"Not enough {type} to spend. Required: {amount}, Available: {previousAmount}");
                return false;
            }

            int currentAmount = inventory.Get(type);
            if (previousAmount != currentAmount)
            {
                OnResourceChanged(type, previousAmount, currentAmount);
            }

            return true;
        }

        public int GetResource(ResourceTypeEnum type)
        {
            return inventory.Get(type);
        }

        public bool HasResource(ResourceTypeEnum type, int amount = 1)
        {
            return inventory.Has(type, amount);
        }

        public Dictionary<ResourceTypeEnum, int> GetAllResources()
        {
            return inventory.GetAll();
        }

        /// <summary>
        /// Empty here. It gets the type with the old and new amounts after each real change.
        /// </summary>
        protected virtual void OnResourceChanged(ResourceTypeEnum resourceType, int previousAmount, int currentAmount) { }
    }
}
