/*
 * Tells the market manager when the market section opens or closes, and makes sure a current stock
 * exists on opening.
 */
using Managers;
using UnityEngine;

namespace Market
{
    public class MarketSectionController : MonoBehaviour
    {
        private void OnEnable()
        {
            if (GlobalManager.Instance == null || GlobalManager.MarketManager == null)
            {
                Debug.LogWarning("MARKET : Section opened with no MarketManager wired.", this);
                return;
            }

            // Order matters: marking the section open lets Update reroll live, and EnsureStock
            // must run before MarkStockSeen, which does nothing without a stock, so the
            // first-sight hold applies to the stock just ensured.
            GlobalManager.MarketManager.SetSectionOpen(true);
            GlobalManager.MarketManager.EnsureStock();
            GlobalManager.MarketManager.MarkStockSeen();
        }

        private void OnDisable()
        {
            if (GlobalManager.Instance == null || GlobalManager.MarketManager == null)
            {
                return;
            }

            GlobalManager.MarketManager.SetSectionOpen(false);
        }
    }
}
