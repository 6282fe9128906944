namespace Market
{
    /// <summary>
    /// Result of a transactional market sale or purchase.
    /// </summary>
    public enum MarketTradeResult
    {
        /// <summary>
        /// COMPLETED at zero is the only success value; every other member names why the trade did
        /// not go through.
        /// </summary>
        COMPLETED,
        EMPTY_SLOT,
        INSUFFICIENT_QUANTITY,
        UNPRICED_ITEM,
        INSUFFICIENT_GOLD,
        NO_ROOM_IN_VAULT,
        NO_ROOM_IN_STOCK,
        GOLD_DID_NOT_FIT,
        /// <summary>
        /// The trade was undone after a partial step, leaving gold and stock as before.
        /// </summary>
        ROLLED_BACK
    }
}
