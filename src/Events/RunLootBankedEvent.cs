/*
 * Payload listing the item stacks banked from a run, exposed through a read-only list interface.
 */
using System.Collections.Generic;
using Inventory;

namespace Events
{
    public struct RunLootBankedEvent
    {
        public readonly IReadOnlyList<ItemStack> BankedLoot;

        public RunLootBankedEvent(IReadOnlyList<ItemStack> bankedLoot)
        {
            BankedLoot = bankedLoot;
        }
    }
}
