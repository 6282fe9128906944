using Inventory;

namespace UI.Inventory
{
    /// <summary>
    /// Supplies the unit price the inventory slot surfaces over an item: the money a sale
    /// banks for it before charges, in maintenance, and what a purchase spends on it. Not
    /// for reward arithmetic, which takes no charge: a reward pays the unit price whole.
    /// </summary>
    public interface IInventorySlotPriceProvider
    {
        /// <summary>
        /// `unitPrice` is the whole unit price when this returns true. Returns false when the item
        /// carries no price the holder determines, so the caller falls back to the item's
        /// own definition.
        /// </summary>
        bool TryGetUnitPrice(ItemDefinition item, out int unitPrice);
    }
}
