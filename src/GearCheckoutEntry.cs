/*
 * Serializable pair of an item id and a run tag.
 */
using Enums;

[System.Serializable]
public class GearCheckoutEntry
{
    public ItemId ItemId;
    public string RunTag;
}
