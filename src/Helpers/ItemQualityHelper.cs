using UnityEngine;

namespace Helpers
{
    /// <summary>
    /// Colours item and gear names by quality tier, reading the shared palette at
    /// Resources/ItemQualityPalette.
    /// </summary>
    public static class ItemQualityHelper
    {
        private const string PaletteResourcePath = "ItemQualityPalette";

        /// <summary>
        /// Cached after the first load; Unity's null check makes a destroyed asset load again.
        /// </summary>
        private static Visual.ItemQualityPalette _palette;

        private static Visual.ItemQualityPalette Palette
        {
            get
            {
                if (_palette != null)
                {
                    return _palette;
                }

                _palette = Resources.Load<Visual.ItemQualityPalette>(PaletteResourcePath);
                if (_palette == null)
                {
                    Debug.LogWarning("ITEM_QUALITY : No palette asset at Resources/ItemQualityPalette - using defaults.");
                    // The palette's own defaults then decide every tier colour.
                    _palette = ScriptableObject.CreateInstance<Visual.ItemQualityPalette>();
                }
                return _palette;
            }
        }

        /// <summary>Colour for a quality tier - delegates to the shared palette asset.</summary>
        public static Color GetColor(Enums.ItemQualityEnum quality)
        {
            return Palette.GetColor(quality);
        }

        /// <summary>Wraps a name in rich text colouring by the given tier.</summary>
        public static string ColorName(string name, Enums.ItemQualityEnum quality)
        {
            // Null or empty names come back as they were, with no empty colour tags around them.
            if (string.IsNullOrEmpty(name))
            {
                return name;
            }
            return $"<color=#{ColorUtility.ToHtmlStringRGBA(GetColor(quality))}>{name}</color>";
        }

        /// <summary>Wraps a name in rich text colouring by the item definition's tier.</summary>
        public static string ColorName(string name, Inventory.ItemDefinition itemDefinition)
        {
            return ColorName(name, ResolveQuality(itemDefinition));
        }

        /// <summary>Quality of an item definition, or COMMON when there is none.</summary>
        public static Enums.ItemQualityEnum ResolveQuality(Inventory.ItemDefinition itemDefinition)
        {
            // A null definition falls back to COMMON, so callers never need their own null check.
            return itemDefinition != null ? itemDefinition.Quality : Enums.ItemQualityEnum.COMMON;
        }

        public static Enums.ItemQualityEnum ResolveQuality(GameEntities.GameEntity gameEntity)
        {
            // Anything but an item held in the inventory counts as COMMON.
            if (!(gameEntity is GameEntities.GameEntityItem gameEntityItem) || !gameEntityItem.IsInventory())
            {
                return Enums.ItemQualityEnum.COMMON;
            }

            // Each link in the chain may be missing, for example before the global manager exists,
            // and any gap gives COMMON.
            Game.GameContext gameContext = Managers.GlobalManager.Instance != null ? Managers.GlobalManager.GameContext : null;
            Player.PlayerInstance playerInstance = gameContext != null ? gameContext.PlayerInstance : null;
            Player.PlayerInventoryController inventoryController = playerInstance != null ? playerInstance.InventoryController : null;

            if (inventoryController == null)
            {
                return Enums.ItemQualityEnum.COMMON;
            }

            // Quality comes from the player's inventory definition for this ID, not from the
            // entity itself.
            return ResolveQuality(inventoryController.ResolveItemDefinition(gameEntityItem.ID));
        }
    }
}
