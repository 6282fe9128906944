namespace Loot
{
    /// <summary>
    /// Which of the two currencies a loot leaf banks.
    /// </summary>
    public enum LootLeafKind
    {
        /// <summary>
        /// RESOURCE banks into a resource counter, ITEM into the inventory.
        /// </summary>
        RESOURCE,
        ITEM
    }
}
