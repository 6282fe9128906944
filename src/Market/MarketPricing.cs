/*
 * Rolls market prices from an item's base gold value: the buy price varies by up to
 * PriceVariancePerc percent either way, and the sell price is SellValuePerc percent of that buy
 * price, both floored at MinimumPrice.
 */
using Inventory;
using UnityEngine;

namespace Market
{
    public static class MarketPricing
    {
        public const int MinimumPrice = 1;

        public static int RollBuyPrice(ItemDefinition definition)
        {
            if (definition == null)
            {
                return MinimumPrice;
            }

            // Example: base 100 and variance 10 roll a percent in -10..10, the +1 offsetting the
            // exclusive upper bound; -7 gives 93. A negative variance counts as 0.
            int variance = Mathf.Max(0, definition.PriceVariancePerc);
            int rolledPct = Random.Range(-variance, variance + 1);
            float modifier = 1f + rolledPct / 100f;
            return Mathf.Max(MinimumPrice, (int)(definition.BaseGoldValue * modifier));
        }

        public static int SellPriceFor(int buyPrice, ItemDefinition definition)
        {
            if (definition == null)
            {
                return MinimumPrice;
            }

            // Example: buy 93 at 40 percent gives 37.2, truncated to 37.
            return Mathf.Max(MinimumPrice, (int)(buyPrice * definition.SellValuePerc / 100f));
        }
    }
}
