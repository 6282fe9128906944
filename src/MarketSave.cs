/*
 * Serializable market state: stock and anchor flags, a play-time generation anchor, a stock window
 * index, remaining seconds, and per-item buy and sell prices.
 */
using Enums;
using System.Collections.Generic;

[System.Serializable]
public class MarketPriceEntry
{
    public ItemId ItemId;
    public int BuyPrice;
    public int SellPrice;
}

[System.Serializable]
public class MarketSave
{
    public bool HasStock;
    public double GenerationAnchorPlayTime;
    public bool HasGenerationAnchor;
    public long StockWindowIndex;
    public bool StockSeen;
    public float RemainingSeconds;
    public List<MarketPriceEntry> Prices;
}
