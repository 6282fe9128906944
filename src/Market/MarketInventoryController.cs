/*
 * Market inventory controller that adds no members to InventoryControllerLogic.
 */
using Enums;
using Stats;
using UnityEngine;

namespace Market
{
    public class MarketInventoryController : Inventory.InventoryControllerLogic
    {
    }
}
