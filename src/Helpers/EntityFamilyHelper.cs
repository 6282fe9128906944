using Stats;
using UnityEngine;
using Visual;
using Enums;


namespace Helpers
{
    /// <summary>
    /// Resolves the display metadata (color, localized label) of an entity family
    /// from the central <see cref="EntityFamilyPalette"/> and <see cref="GlobalLabels"/>.
    /// Used by every UI that labels entities by family so color and translation
    /// stay consistent across the inventory, popups, alerts and tooltips.
    /// </summary>
    public static class EntityFamilyHelper
    {
        private const string PaletteResourcePath = "EntityFamilyPalette";

        private static EntityFamilyPalette _palette;
        /// <summary>
        /// Loaded lazily and cached. If the Resources asset is missing, a fresh default instance is
        /// created once and cached, so the warning appears only once per session.
        /// </summary>
        private static EntityFamilyPalette Palette
        {
            get
            {
                if(_palette != null)
                {
                    return _palette;
                }
                _palette = Resources.Load<EntityFamilyPalette>(PaletteResourcePath);
                if(_palette == null)
                {
                    Debug.LogWarning("ENTITY_FAMILY : No palette asset at Resources/" + PaletteResourcePath + " - using defaults.");
                    _palette = ScriptableObject.CreateInstance<EntityFamilyPalette>();
                }
                return _palette;
            }
        }

        /// <summary>
        /// The display color assigned to a family.
        /// </summary>
        public static Color GetColor(EntityFamilyTypeEnum family) => Palette.GetColor(family);

        /// <summary>
        /// The singular, localized display name of a family.
        /// </summary>
        public static string GetLabel(EntityFamilyTypeEnum family) => GlobalLabels.GetTranslatedLabel(family, 1);

        /// <summary>
        /// Resolves the family color and localized label of an <see cref="Inventory.ItemDefinition"/>.
        /// </summary>
        /// <returns><c>true</c> when the item belongs to a known family; <c>false</c> otherwise (caller should keep its default styling).</returns>
        public static bool TryGetFamilyLabel(Inventory.ItemDefinition itemDefinition, out string label, out Color color)
        {
            if(itemDefinition == null)
            {
                label = null;
                color = default;
                return false;
            }
            // The family is decided by the entity id, not by anything stored on the item
            // definition itself.
            return TryGetFamilyLabel(ResolveEntityId(itemDefinition), out label, out color);
        }

        /// <summary>
        /// Returns the <see cref="GameEntityId"/> backing an <see cref="Inventory.ItemDefinition"/>.
        /// Prefers the resolved <see cref="Inventory.ItemDefinition.GameEntityReference"/> so the
        /// family is driven by the GameEntity data; falls back to the serialized GameEntityId.
        /// </summary>
        public static GameEntityId ResolveEntityId(Inventory.ItemDefinition itemDefinition)
        {
            if(itemDefinition == null)
            {
                return GameEntityId.NONE;
            }
            // The linked entity's id is preferred when it is set and not NONE; otherwise the
            // serialized id is used, so the two can disagree.
            GameEntities.GameEntity reference = itemDefinition.GameEntityReference;
            if(reference != null && reference.ID != GameEntityId.NONE)
            {
                return reference.ID;
            }
            return itemDefinition.GameEntityId;
        }

        /// <summary>
        /// Resolves the family color and localized label of a game entity id.
        /// </summary>
        /// <returns><c>true</c> when the entity belongs to a known family; <c>false</c> otherwise.</returns>
        public static bool TryGetFamilyLabel(GameEntityId entityId, out string label, out Color color)
        {
            label = null;
            color = default;
            // An id outside every range gives false, and the outputs stay null and default.
            if(!GameEntityHelper.TryGetFamily(entityId, out EntityFamilyTypeEnum family))
            {
                return false;
            }
            string familyLabel = GetLabel(family);
            // A family with no translated label counts as unknown, so the caller keeps its default
            // styling rather than showing a blank label.
            if(string.IsNullOrEmpty(familyLabel))
            {
                return false;
            }
            label = familyLabel;
            color = GetColor(family);
            return true;
        }
    }
}
