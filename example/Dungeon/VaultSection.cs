// The hub's vault: its tab and page with three panels of the inventory slot prefab (the gear's two slots laid out by
// hand). A right click on a vault slot goes to VaultSlotClickRouter, which equips an artifact into the gear or loads a mission item into the mission
// backpack; a right click on a gear slot takes the artifact back to the vault, one on a backpack slot a unit back.
// Also the containers they show: the hero's gear under the board's player (one artifact a slot, artifacts only), and the
// guild portal's beside the vault and the backpack, as GuildLogic keeps it; and on the run's HUD the run's backpack.
using Guild;
using Inventory;
using Player;
using UI.Inventory;
using UnityEngine;
using static Example.SceneBuilder;
using Assets = UnityStandIn.Assets;

namespace Example
{
    static class VaultSection
    {
        public static void Build(GameObject game, GameObject canvas, GameObject board)
        {
            var items = Assets.Load<ItemRegistry>("Assets/Items/ItemRegistry.json");
            var guild = game.GetComponentInChildren<GuildLogic>(true);
            var portal = Node("Portal", guild.transform, typeof(ItemContainer), typeof(GuildPortalInventoryController));
            Set(guild, "_portalInventoryController", DungeonScene.Inventory<GuildPortalInventoryController>(portal, items));

            var player = board.transform.Find("Player");
            var gear = Node("Gear", player, typeof(ItemContainer), typeof(PlayerGearInventoryController));
            Set(Get<ItemContainer>(gear), "_slotCount", 2);
            Set(Get<ItemContainer>(gear), "_maxStackOverride", 1);
            Set(Get<ItemContainer>(gear), "_multiStack", false);
            Set(Get<ItemContainer>(gear), "_allowedTags", Enums.ItemTagEnum.ARTIFACT);
            var gearController = DungeonScene.Inventory<PlayerGearInventoryController>(gear, items);
            Set(player.GetComponent<PlayerInstance>(), "_gearInventoryController", gearController);

            var vaultController = guild.transform.Find("Vault").GetComponent<GuildVaultInventoryController>();
            var backpackController = guild.MissionBackpack;
            var page = HubTabs.Add(canvas.transform, "Vault", "ui_hub_tab_vault");
            var vault = MarketSection.Panel("Vault", page.transform, vaultController.ItemContainer, "ui_market_vault",
                typeof(VaultSlotClickRouter), typeof(GearEquipInteractionController), typeof(MissionBackpackInteractionController));
            var equip = Get<GearEquipInteractionController>(vault);
            Set(equip, "_side", GearEquipInteractionController.SideEnum.SOURCE);
            Set(equip, "_sourceInventoryController", vaultController);
            Set(equip, "_gearInventoryController", gearController);
            var load = Get<MissionBackpackInteractionController>(vault);
            Set(load, "_side", MissionBackpackInteractionController.SideEnum.VAULT);
            Set(load, "_vaultInventoryController", vaultController);
            Set(load, "_missionBackpackInventoryController", backpackController);
            var router = Get<VaultSlotClickRouter>(vault);
            Set(router, "_vaultInventoryController", vaultController);
            Set(router, "_gearHandler", equip);
            Set(router, "_missionHandler", load);

            var unequip = Get<GearEquipInteractionController>(GearPanel(page.transform, gearController.ItemContainer));
            Set(unequip, "_side", GearEquipInteractionController.SideEnum.GEAR);
            Set(unequip, "_sourceInventoryController", vaultController);
            Set(unequip, "_gearInventoryController", gearController);

            var unload = Get<MissionBackpackInteractionController>(MarketSection.Panel("Backpack", page.transform, backpackController.ItemContainer,
                "ui_vault_backpack", typeof(MissionBackpackInteractionController)));
            Set(unload, "_side", MissionBackpackInteractionController.SideEnum.MISSION);
            Set(unload, "_vaultInventoryController", vaultController);
            Set(unload, "_missionBackpackInventoryController", backpackController);

            MarketSection.Panel("Backpack", board.transform.Find("Dungeon/HUD"), player.GetComponent<ItemContainer>(), "ui_hud_backpack");
        }

        // The gear's panel, whose two artifact slots are laid out by hand (prefab instances in the scene) and filled by
        // FixedSlotInventoryController.
        static GameObject GearPanel(Transform page, ItemContainer container)
        {
            var panel = Node("Gear", page, typeof(GearEquipInteractionController), typeof(FixedSlotInventoryController));
            Localized(Text("Title", panel.transform), "ui_vault_gear");
            var slots = Node("Slots", panel.transform);
            for (var i = 1; i <= 2; i++)
            {
                Object.Instantiate(Assets.Load<GameObject>("Assets/UI/Inventory/InventorySlot.json"), slots.transform).name = "Artifact" + i;
            }
            var inventory = Get<FixedSlotInventoryController>(panel);
            Set(inventory, "_itemContainer", container);
            Set(inventory, "_slotClickHandlerObject", Get<GearEquipInteractionController>(panel));
            Set(inventory, "_slotAreaContainer", (RectTransform)slots.transform);
            return panel;
        }
    }
}
