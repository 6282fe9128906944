using Game;
using Managers;
using Player;
using System.Collections.Generic;
using UnityEngine;

namespace Helpers
{
    /// <summary>
    /// Maps entity ids to families through inclusive id ranges, and spawns the pickup popups.
    /// </summary>
    public static class GameEntityHelper
    {
        private static readonly Dictionary<Enums.EntityFamilyTypeEnum, (Enums.GameEntityIdRange first, Enums.GameEntityIdRange last)> _entityFamilyRanges;

        static GameEntityHelper()
        {
            // Each family owns the inclusive span first..last of GameEntityIdRange values. Adding
            // a family means adding its range here, or TryGetFamily will never report it.
            _entityFamilyRanges = new Dictionary<Enums.EntityFamilyTypeEnum, (Enums.GameEntityIdRange, Enums.GameEntityIdRange)>()
            {
                { Enums.EntityFamilyTypeEnum.KEYS, (Enums.GameEntityIdRange.KEY_FIRST_ID, Enums.GameEntityIdRange.KEY_LAST_ID) },
                { Enums.EntityFamilyTypeEnum.COINS, (Enums.GameEntityIdRange.COIN_FIRST_ID, Enums.GameEntityIdRange.COIN_LAST_ID) },
                { Enums.EntityFamilyTypeEnum.DOORS, (Enums.GameEntityIdRange.DOOR_FIRST_ID, Enums.GameEntityIdRange.DOOR_LAST_ID) },
                { Enums.EntityFamilyTypeEnum.WEAPONS, (Enums.GameEntityIdRange.WEAPON_FIRST_ID, Enums.GameEntityIdRange.WEAPON_LAST_ID) },
                { Enums.EntityFamilyTypeEnum.CREATURES, (Enums.GameEntityIdRange.CREATURE_FIRST_ID, Enums.GameEntityIdRange.CREATURE_LAST_ID) },
                { Enums.EntityFamilyTypeEnum.TRAPS, (Enums.GameEntityIdRange.TRAP_FIRST_ID, Enums.GameEntityIdRange.TRAP_LAST_ID) },
                { Enums.EntityFamilyTypeEnum.MATERIALS, (Enums.GameEntityIdRange.MATERIAL_FIRST_ID, Enums.GameEntityIdRange.MATERIAL_LAST_ID) },
                { Enums.EntityFamilyTypeEnum.ARTIFACTS, (Enums.GameEntityIdRange.ARTIFACTS_FIRST_ID, Enums.GameEntityIdRange.ARTIFACTS_LAST_ID) },
                { Enums.EntityFamilyTypeEnum.CHESTS, (Enums.GameEntityIdRange.CHEST_FIRST_ID, Enums.GameEntityIdRange.CHEST_LAST_ID) },
                { Enums.EntityFamilyTypeEnum.QUEST_ITEMS, (Enums.GameEntityIdRange.QUEST_ITEM_FIRST_ID, Enums.GameEntityIdRange.QUEST_ITEM_LAST_ID) },
                { Enums.EntityFamilyTypeEnum.SPROUTS, (Enums.GameEntityIdRange.SPROUT_FIRST_ID, Enums.GameEntityIdRange.SPROUT_LAST_ID) }
            };
        }

        /// <summary>
        /// Determines whether a game entity belongs to the specified family.
        /// </summary>
        /// <param name="entityId">The game entity identifier.</param>
        /// <param name="family">The target family.</param>
        /// <returns><c>true</c> if the id falls within the family range, <c>false</c> otherwise.</returns>
        public static bool IsInFamily(Enums.GameEntityId entityId, Enums.EntityFamilyTypeEnum family)
        {
            if(!_entityFamilyRanges.TryGetValue(family, out var range))
            {
                Debug.LogWarning($"GameEntityHelper: No GameEntityId range defined for family {family}.");
                return false;
            }
            // Both bounds are inclusive, so for a range 100..199, the ids 100 and 199 both belong
            // to the family.
            return (int)entityId >= (int)range.first && (int)entityId <= (int)range.last;
        }

        /// <summary>
        /// Tries to resolve the family a game entity belongs to from its id.
        /// </summary>
        /// <returns><c>true</c> when the id falls within a known family range.</returns>
        public static bool TryGetFamily(Enums.GameEntityId entityId, out Enums.EntityFamilyTypeEnum family)
        {
            // Dictionary iteration order is not guaranteed, so if ranges overlap, the family
            // reported for an id in the overlap is unspecified.
            foreach(var pair in _entityFamilyRanges)
            {
                if((int)entityId >= (int)pair.Value.first && (int)entityId <= (int)pair.Value.last)
                {
                    family = pair.Key;
                    return true;
                }
            }
            // On failure, KEYS is only a placeholder for the out parameter; callers must check the
            // return value.
            family = Enums.EntityFamilyTypeEnum.KEYS;
            return false;
        }

        /// <summary>
        /// Determines whether a game entity leads to a level exit (exit door or stairs up).
        /// </summary>
        /// <param name="entityId">The game entity identifier.</param>
        /// <returns><c>true</c> if the entity is a level exit, <c>false</c> otherwise.</returns>
        public static bool IsLevelExit(Enums.GameEntityId entityId)
        {
            return entityId == Enums.GameEntityId.EXIT_DOOR ||
                   entityId == Enums.GameEntityId.EXIT_STAIRS_UP;
        }


        public static bool IsEntity(GameObject gameObject, Enums.GameEntityId gameEntityId)
        {
            if(!gameObject.TryGetComponent<GameEntities.GameEntity>(out var gameEntity))
            {
                return false;
            }
            // Objects without a GameEntity component never match any id.
            return gameEntity.ID.Equals(gameEntityId);
        }

        public static bool IsTileElementType(this GameObject gameObject, Enums.TileElementEnum TileElementId)
        {
            if(!gameObject.TryGetComponent<Visual.DungeonTileVisual.DungeonTileElementType>(out var tileElementType))
            {
                return false;
            }
            return tileElementType.Type.Equals(TileElementId);
        }

        /// <summary>
        /// Spawns a damage number display on the player when picking up an item.
        /// </summary>
        /// <param name="eventGameObject">The game object that triggered the pickup event.</param>
        /// <param name="resourceType">The type of resource being picked up.</param>
        /// <param name="amount">The amount of resource being picked up.</param>
        public static void SpawnPickupMessage(GameObject eventGameObject, Enums.ResourceTypeEnum resourceType, int amount)
        {
            if(eventGameObject == null) return;
            string entityLabel = Stats.GlobalLabels.GetLabel(resourceType);
            Color color = Visual.ColorsBoard.GetColorForResourceType(resourceType);
            GameEntityHelper.SpawnPickupMessage(eventGameObject, entityLabel, color, amount);
        }

        /// <summary>
        /// Spawns a damage number display on the player when picking up an item.
        /// </summary>
        /// <param name="eventGameObject">The game object that triggered the pickup event.</param>
        /// <param name="gameEntityItem">The game entity being picked up.</param>
        public static void SpawnPickupMessage(GameObject eventGameObject, GameEntities.GameEntityItem gameEntityItem)
        {
            if(eventGameObject == null) return;
            // Resource items take the resource label and resource colour path, skipping the item
            // definition lookup.
            if(gameEntityItem.IsResource())
            {
                SpawnPickupMessage(eventGameObject, gameEntityItem.ResourceTypeEnum, gameEntityItem.Amount);
                return;
            }
            Inventory.ItemDefinition itemDefinition = ResolveItemDefinition(gameEntityItem.ID);
            SpawnPickupMessage(eventGameObject, gameEntityItem.Name, GetPickupMessageColor(itemDefinition), gameEntityItem.Amount);
        }

        /// <summary>
        /// Spawns a damage number display on the player when picking up a non-resource inventory item,
        /// resolving the display name and color from the inventory item definition.
        /// </summary>
        /// <param name="eventGameObject">The game object that triggered the pickup event.</param>
        /// <param name="itemId">The inventory item being picked up.</param>
        /// <param name="amount">The amount of the item being picked up.</param>
        public static void SpawnPickupMessage(GameObject eventGameObject, Enums.ItemId itemId, int amount)
        {
            if(eventGameObject == null) return;
            Inventory.ItemDefinition itemDefinition = ResolveItemDefinition(itemId);
            // The label falls back to the enum name when there is no definition or no linked
            // entity, so some popup always appears.
            string entityLabel = itemDefinition != null && itemDefinition.GameEntityReference != null
                ? itemDefinition.GameEntityReference.Name
                : itemId.ToString();
            SpawnPickupMessage(eventGameObject, entityLabel, GetPickupMessageColor(itemDefinition), amount);
        }

        /// <summary>
        /// Resolves the pickup message color for an inventory item definition.
        /// Uses the definition's custom color override when enabled; otherwise derives the
        /// color from the item's resource type, defaulting to the silver key color for non-resource items.
        /// </summary>
        /// <param name="itemDefinition">The inventory item definition (may be null).</param>
        private static Color GetPickupMessageColor(Inventory.ItemDefinition itemDefinition)
        {
            // A missing definition, or one with no resource, falls back to the silver key colour.
            // The override flag takes priority over the resource colour.
            if(itemDefinition == null)
            {
                return Visual.ColorsBoard.GetColorForResourceType(Enums.ResourceTypeEnum.SILVER_KEYS);
            }
            if(itemDefinition.OverridePickupMessageColor)
            {
                return itemDefinition.PickupMessageColor;
            }
            if(itemDefinition.ResourceId == Enums.ResourceTypeEnum.NONE)
            {
                return Visual.ColorsBoard.GetColorForResourceType(Enums.ResourceTypeEnum.SILVER_KEYS);
            }
            return Visual.ColorsBoard.GetColorForResourceType(itemDefinition.ResourceId);
        }

        private static Inventory.ItemDefinition ResolveItemDefinition(Enums.ItemId itemId)
        {
            // The player instance is dereferenced without a check, so this requires a player to
            // exist; only a missing inventory controller gives null.
            PlayerInventoryController inventoryController = GlobalManager.GameContext.PlayerInstance.InventoryController;
            return inventoryController == null ? null : inventoryController.ResolveItemDefinition(itemId);
        }

        private static Inventory.ItemDefinition ResolveItemDefinition(Enums.GameEntityId gameEntityId)
        {
            PlayerInventoryController inventoryController = GlobalManager.GameContext.PlayerInstance.InventoryController;
            return inventoryController == null ? null : inventoryController.ResolveItemDefinition(gameEntityId);
        }

        public static void SpawnPickupMessage(GameObject eventGameObject, string entityLabel, Color color, int amount)
        {
            if(eventGameObject == null) return;
            // The amount is passed for plural selection of the label. The label is then stored as
            // the picked_item global variable, which must be set before popup_pickup is localized
            // so the message can reference it.
            string pickedItemColoredText = GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(entityLabel, amount);
            GlobalManager.LocalizationManager.SetGlobalVariable("picked_item", pickedItemColoredText);
            string pickupMessage = GlobalManager.LocalizationManager.GetLocalizedStringOrDefault("popup_pickup", "picked_amount", amount);
            Helpers.DamageNumberHelper.SpawnDamageNumber(eventGameObject, pickupMessage, eventGameObject.transform, color);
        }
    }

}
