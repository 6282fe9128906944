/*
 * Serializable inventory: a string key plus slot stacks, each holding slot index, item, quantity
 * and run-bound flag.
 */
using Enums;
using System.Collections.Generic;

[System.Serializable]
public class ItemStackSave
{
    public int SlotIndex;
    public ItemId ItemId;
    public int Quantity;
    public bool BoundToRun;
}

[System.Serializable]
public class InventorySave
{
    public string Key;
    public List<ItemStackSave> Slots;
}
