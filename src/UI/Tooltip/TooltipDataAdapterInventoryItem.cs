/*
 * Fills the tooltip fields for an inventory slot: name, description, illustration and family
 * label. It takes them either from custom content on the slot or from the item definition behind
 * the slot's stack. The description is extended with bonus lines, then with a block of notes about
 * where the item sits (gear container, run-bound slot, guild mission backpack or vault) and
 * right-click hints. Where the item sits is found by comparing the slot reference against each
 * slot of a container reached through GlobalManager's game context or guild logic. Refresh always
 * sets _isDataValid, so a caller can skip tooltips with nothing to show.
 */
using System.Collections.Generic;
using Enums;
using GameEntities;
using Guild;
using Helpers;
using Inventory;
using Managers;
using Player;
using UI.Inventory;
using UnityEngine;

namespace UI.Tooltip
{
    public class TooltipDataAdapterInventoryItem : TooltipDataAdapter
    {
        /// <summary>
        /// Localization keys resolved through GetLocalizedStringOrDefault; CountToken is the
        /// placeholder replaced only in the guild item count template.
        /// </summary>
        private const string EquipHintKey = "tooltip_rmb_to_equip";
        private const string UnequipHintKey = "tooltip_rmb_to_unequip";
        private const string CarriedByRunKey = "tooltip_carried_by_run";
        private const string FromVaultKey = "tooltip_item_from_vault";
        private const string GuildItemCountKey = "tooltip_guild_item_count";
        private const string CountToken = "{0}";
        private const string MissionItemReturnsKey = "tooltip_mission_item_returns";
        private const string MissionItemConsumedKey = "tooltip_mission_item_consumed";
        private const string LoadHintKey = "tooltip_rmb_to_load";
        private const string UnloadHintKey = "tooltip_rmb_to_unload";
        private const string LineBreak = "\n";

        [SerializeField] private InventorySlotController _iconSlotController;

        public override void Refresh()
        {
            // A slot may carry tooltip content of its own; that content is shown as given and the
            // item branch below is skipped.
            if (_iconSlotController != null && _iconSlotController.HasCustomContent)
            {
                TooltipName = _iconSlotController.CustomTooltipName;
                TooltipText = _iconSlotController.CustomTooltipText;
                TooltipIllustration = _iconSlotController.CustomIcon;
                ClearFamily();
                // Custom content counts as valid only when it has a name.
                _isDataValid = !string.IsNullOrEmpty(TooltipName);
                return;
            }
            // With no controller, no item, or an empty item, placeholder text is set and the data
            // is marked invalid.
            if (_iconSlotController == null || _iconSlotController.InventoryItem == null || _iconSlotController.InventoryItem.IsEmpty)
            {
                TooltipName = "#NAME";
                TooltipText = "#DESCRIPTION";
                TooltipIllustration = null;
                ClearFamily();
                _isDataValid = false;
                return;
            }

            ItemStack itemStack = _iconSlotController.InventoryItem.Stack;
            GameEntity gameEntity = itemStack.definition.GameEntityReference;
            // The stack quantity is passed to the name lookup, while the description lookup below
            // passes 0; the localized name is then coloured by ItemQualityHelper from the
            // definition.
            TooltipName = ItemQualityHelper.ColorName(GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(gameEntity.Name, itemStack.quantity), itemStack.definition);

            string text = GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(gameEntity.Description, 0);
            text = ItemBonusTextHelper.AppendBonusLines(text, itemStack.definition);
            // The order is description, then bonus lines, then the notes block.
            TooltipText = AppendNotes(text, itemStack.definition);

            TooltipIllustration = gameEntity.InventoryIconIllustration;
            SetFamily(itemStack.definition);
            _isDataValid = true;
        }

        private void SetFamily(ItemDefinition itemDefinition)
        {
            if (EntityFamilyHelper.TryGetFamilyLabel(itemDefinition, out string label, out Color color))
            {
                TooltipFamily = label;
                TooltipFamilyColor = color;
                return;
            }

            ClearFamily();
        }

        private void ClearFamily()
        {
            TooltipFamily = null;
            TooltipFamilyColor = Color.white;
        }

        private string AppendNotes(string text, ItemDefinition itemDefinition)
        {
            string result = text;
            bool first = true;
            // The where-is-this-item notes come first, then a mission item's fate line, and the
            // right-click hints close the block.
            foreach (string note in new[] { BuildCarriedByRunLine(itemDefinition), BuildFromVaultLine(itemDefinition), BuildMissionFateLine(itemDefinition), BuildGearHintLine(itemDefinition), BuildMissionHintLine(itemDefinition) })
            {
                if (string.IsNullOrEmpty(note))
                {
                    continue;
                }

                // The first note gets a blank line before it and later notes a single break; for
                // example, description "A" with notes X and Y gives "A\n\nX\nY". With no notes the
                // text is returned unchanged.
                result += first ? LineBreak + LineBreak : LineBreak;
                result += note;
                first = false;
            }

            return result;
        }

        // Marks an item that sits in the gear container and is locked there.
        private string BuildCarriedByRunLine(ItemDefinition itemDefinition)
        {
            PlayerGearInventoryController gearController = ResolveGearController();
            if (gearController == null)
            {
                return null;
            }

            // All three checks must pass: a gear controller exists, the slot is one of its
            // container's slots, and the controller reports the item locked.
            if (!IsInGearContainer(_iconSlotController.InventoryItem))
            {
                return null;
            }

            if (!gearController.IsLocked(itemDefinition))
            {
                return null;
            }

            return ItemBonusTextHelper.StyleGearStateLine(GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(CarriedByRunKey, 0));
        }

        // Shown on run-bound slots only: an artifact says it comes from the vault, any other item
        // gives how many copies the guild holds.
        private string BuildFromVaultLine(ItemDefinition itemDefinition)
        {
            if (!_iconSlotController.IsRunBound)
            {
                return null;
            }

            // Tags is tested as a bit flag, so an item carrying ARTIFACT among other tags still
            // counts as an artifact.
            if ((itemDefinition.Tags & ItemTagEnum.ARTIFACT) != 0)
            {
                return ItemBonusTextHelper.StyleGearStateLine(GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(FromVaultKey, 0));
            }

            PlayerInstance player = GlobalManager.GameContext != null ? GlobalManager.GameContext.PlayerInstance : null;
            // With no game context, player or inventory controller, the count falls back to 0 and
            // the line is still shown.
            int guildCount = player != null && player.InventoryController != null ? player.InventoryController.GetGuildQuantity(itemDefinition) : 0;
            string template = GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(GuildItemCountKey, 0);
            // The count replaces "{0}" in the localized template; for example, a guild holding 3
            // copies gives "3" in its place.
            return ItemBonusTextHelper.StyleGearStateLine(template.Replace(CountToken, guildCount.ToString()));
        }

        // A mission item's fate, on run-bound slots and in the guild's mission containers. Reads the
        // definition's own link, so whether the item returns is decided by the run item it resolves to.
        private string BuildMissionFateLine(ItemDefinition itemDefinition)
        {
            if (!itemDefinition.IsMissionItem)
            {
                return null;
            }

            // A mission item outside a run-bound slot gets a fate line only if it sits in the
            // mission backpack or the vault.
            if (!_iconSlotController.IsRunBound && !IsInGuildMissionContainer(_iconSlotController.InventoryItem, out _))
            {
                return null;
            }

            // Resolved with a quantity of 1; the line is chosen from ReturnsFromMission on the
            // resolved run item, not on the definition being shown.
            ItemDefinition runItem = itemDefinition.ResolveRunItem(1, out int stackSize);
            return ItemBonusTextHelper.StyleGearStateLine(runItem.ReturnsFromMission
                ? GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(MissionItemReturnsKey, 0)
                : GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(MissionItemConsumedKey, 0));
        }

        // Load or unload, chosen by the container the slot sits in: a slot in the mission backpack
        // unloads, a slot in the vault loads, and a slot in neither gets no hint.
        private string BuildMissionHintLine(ItemDefinition itemDefinition)
        {
            if (!itemDefinition.IsMissionItem)
            {
                return null;
            }

            if (!IsInGuildMissionContainer(_iconSlotController.InventoryItem, out bool inMissionBackpack))
            {
                return null;
            }

            return ItemBonusTextHelper.StyleGearHintLine(GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(inMissionBackpack ? UnloadHintKey : LoadHintKey, 0));
        }

        /// <summary>
        /// The mission backpack is checked first and sets inMissionBackpack; a slot found only in
        /// the vault returns true with the flag false, and missing guild logic returns false.
        /// </summary>
        private static bool IsInGuildMissionContainer(ItemSlot slot, out bool inMissionBackpack)
        {
            inMissionBackpack = false;
            GuildLogic guildLogic = GlobalManager.GuildLogic;
            if (guildLogic == null)
            {
                return false;
            }

            GuildMissionBackpackInventoryController missionBackpack = guildLogic.MissionBackpack;
            if (missionBackpack != null && ContainsSlot(missionBackpack.ItemContainer, slot))
            {
                inMissionBackpack = true;
                return true;
            }

            return ContainsSlot(guildLogic.VaultItemContainer, slot);
        }

        /// <summary>
        /// Matches by reference over every slot index; a null container holds nothing.
        /// </summary>
        private static bool ContainsSlot(ItemContainer container, ItemSlot slot)
        {
            if (container == null)
            {
                return false;
            }

            for (int i = 0; i < container.SlotCount; i++)
            {
                if (container.GetSlot(i) == slot)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Only artifacts get an equip hint: in the gear container it reads unequip, anywhere else
        /// it reads equip.
        /// </summary>
        private string BuildGearHintLine(ItemDefinition itemDefinition)
        {
            if ((itemDefinition.Tags & ItemTagEnum.ARTIFACT) == 0)
            {
                return null;
            }

            bool inGear = IsInGearContainer(_iconSlotController.InventoryItem);

            // A locked artifact in the gear container gets no hint line at all.
            if (inGear && IsLockedInGear(itemDefinition))
            {
                return null;
            }

            return ItemBonusTextHelper.StyleGearHintLine(GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(inGear ? UnequipHintKey : EquipHintKey, 0));
        }

        private static bool IsLockedInGear(ItemDefinition itemDefinition)
        {
            PlayerGearInventoryController gearController = ResolveGearController();
            return gearController != null && gearController.IsLocked(itemDefinition);
        }

        /// <summary>
        /// Returns null when there is no game context or player, and each caller treats null as not
        /// in gear and not locked.
        /// </summary>
        private static PlayerGearInventoryController ResolveGearController()
        {
            PlayerInstance player = GlobalManager.GameContext != null ? GlobalManager.GameContext.PlayerInstance : null;
            if (player == null)
            {
                return null;
            }

            return player.GearInventoryController;
        }

        /// <summary>
        /// The same reference search as ContainsSlot, run against the player's gear container.
        /// </summary>
        private static bool IsInGearContainer(ItemSlot slot)
        {
            PlayerGearInventoryController gearController = ResolveGearController();
            ItemContainer gearContainer = gearController != null ? gearController.ItemContainer : null;
            if (gearContainer == null)
            {
                return false;
            }

            for (int i = 0; i < gearContainer.SlotCount; i++)
            {
                if (gearContainer.GetSlot(i) == slot)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
