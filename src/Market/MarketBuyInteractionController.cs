/*
 * Buy side of the market. It acts on the market's stock, prices items with the market's buy price,
 * lets the quantity dialog offer the whole stack, and passes the guild's gold as the budget.
 */
using System.Collections;
using Enums;
using Inventory;
using Managers;
using UI.Dialogs;
using UnityEngine;

namespace Market
{
    public class MarketBuyInteractionController : MarketInteractionControllerBase
    {
        protected override ItemContainer Container => Market != null ? Market.StockContainer : null;

        protected override string ConfirmLabelKey => "ui_buy";

        protected override string TotalLabelKey => "ui_total_price";

        protected override string Verb => "buy";

        public override bool TryGetUnitPrice(ItemDefinition item, out int unitPrice)
        {
            var market = Market;
            if (market == null)
            {
                unitPrice = 0;
                return false;
            }

            return market.TryGetBuyPrice(item, out unitPrice);
        }

        /// <summary>
        /// The unit price is ignored here and the gold limit travels separately as Budget, so a
        /// stack of 7 offers up to 7.
        /// </summary>
        protected override int ResolveMaximum(ItemSlot slot, int unitPrice)
        {
            return slot.Stack.quantity;
        }

        /// <summary>
        /// Yields null, meaning no budget, when no guild logic exists.
        /// </summary>
        protected override int? Budget =>
            GlobalManager.GuildLogic != null ? GlobalManager.GuildLogic.GetResourceAmount(GuildResourceTypeEnum.GOLD) : null;

        protected override void Execute(int slotIndex, int quantity)
        {
            Market?.TryBuy(slotIndex, quantity);
        }
    }
}
