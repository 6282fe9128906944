/*
 * Pairs an item definition with a quantity and a flag that binds the stack to a run.
 */
using System;
using UnityEngine;

namespace Inventory
{
    [Serializable]
    public class ItemStack
    {
        public ItemDefinition definition;
        public int quantity;
        public bool boundToRun;

        public ItemStack(ItemDefinition def, int qty = 1)
        {
            definition = def;
            // Zero or negative requests become 1, so a newly constructed stack never starts empty.
            quantity = Mathf.Max(qty, 1);
        }

        public ItemStack CloneWith(int qty) => new(definition, qty) { boundToRun = boundToRun };

        public bool HasTag(string tag)
        {
            // Parses tag by enum member name, and Enum.Parse throws for an unknown name; the
            // result is true if any parsed bit is set.
            return (definition.Tags & (Enums.ItemTagEnum)Enum.Parse(typeof(Enums.ItemTagEnum), tag)) != 0;
        }
    }
}
