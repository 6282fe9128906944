/*
 * Drives the sell side of the market UI: shows the priced vault slots, prices them at the market's
 * sell price and passes the confirmed quantity to TrySell.
 */
using Inventory;
using Managers;
using UI.Dialogs;
using UI.Inventory;

namespace Market
{
    public class MarketSellInteractionController : MarketInteractionControllerBase, IInventorySlotVisibilityFilter
    {
        /// <summary>
        /// Hides empty slots and items without a price, so only stacks the market could buy are
        /// listed.
        /// </summary>
        public bool IsSlotVisible(ItemSlot slot)
        {
            return slot != null && !slot.IsEmpty && slot.Stack.definition != null && slot.Stack.definition.IsPriced;
        }

        protected override ItemContainer Container =>
            GlobalManager.Instance != null && GlobalManager.GuildLogic != null
                ? GlobalManager.GuildLogic.VaultItemContainer
                : null;

        protected override string ConfirmLabelKey => "ui_sell";
        protected override string TotalLabelKey => "ui_total_value";
        protected override string Verb => "sell";

        public override bool TryGetUnitPrice(ItemDefinition item, out int unitPrice)
        {
            MarketManager market = Market;
            if (market == null)
            {
                unitPrice = 0;
                return false;
            }

            return market.TryGetSellPrice(item, out unitPrice);
        }

        /// <summary>
        /// Selling costs the player nothing, so the cap is the whole stack whatever the unit price.
        /// </summary>
        protected override int ResolveMaximum(ItemSlot slot, int unitPrice)
        {
            return slot.Stack.quantity;
        }

        protected override void Execute(int slotIndex, int quantity)
        {
            // The trade result is not used here; the manager logs refusals, and a completed sale
            // raises OnStockChanged.
            Market?.TrySell(slotIndex, quantity);
        }
    }
}
