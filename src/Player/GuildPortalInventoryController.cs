/*
 * Inherits all behaviour from InventoryControllerLogic unchanged, as a separate type.
 */
namespace Player
{
    public class GuildPortalInventoryController : Inventory.InventoryControllerLogic
    {
    }
}
