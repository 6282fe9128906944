/*
 * Fills one ingredient row of a recipe cost: the ingredient's inventory icon, its localized name
 * colored by item quality, and an owned/required count whose color shows whether enough is owned.
 */
using Cards.Progression;
using Managers;
using TMPro;
using UnityEngine;
using Visual;
using UnityEngine.UI;

namespace UI.Guild
{
    public class CostWidgetController : MonoBehaviour
    {
        [SerializeField] private Image _iconImage;
        [SerializeField] private TMP_Text _nameText;
        [SerializeField] private TMP_Text _quantityText;

        public void Setup(global::Guild.Alchemy.RecipeIngredient ingredient, int ownedQuantity)
        {
            var gameEntity = ingredient.Item != null ? ingredient.Item.GameEntityReference : null;
            var icon = gameEntity != null ? gameEntity.InventoryIconIllustration : null;
            // A missing item or icon only logs a warning; the image is then disabled rather than
            // drawn without a sprite.
            if (icon == null)
            {
                Debug.LogWarning($"COST_WIDGET : No inventory icon for ingredient {(ingredient.Item != null ? ingredient.Item.name : "<null>")}.", this);
            }
            _iconImage.sprite = icon;
            _iconImage.enabled = icon != null;

            // The required quantity goes to the localization lookup with the name key; with no
            // game entity the name is left empty.
            _nameText.text = gameEntity != null ? Helpers.ItemQualityHelper.ColorName(GlobalManager.LocalizationManager.GetLocalizedStringOrDefault(gameEntity.Name, ingredient.Quantity), ingredient.Item) : string.Empty;

            // Owning exactly the required amount counts as available: 3 owned of 3 required gives
            // "3/3" in the available color.
            bool available = ownedQuantity >= ingredient.Quantity;
            _quantityText.text = $"{FormatOwnedQuantity(ownedQuantity, ingredient.Quantity)}/{ingredient.Quantity}";
            _quantityText.color = available ? ColorsBoard.CraftCostAvailableColor : ColorsBoard.CraftCostMissingColor;
        }

        // Caps the owned number so it stays short beside the required one.
        private static string FormatOwnedQuantity(int owned, int required)
        {
            // For example, 150 owned of 20 required shows "99+/20", 150 of 200 shows "150/200",
            // and 12000 of 1000 shows "9999+/1000".
            if (required <= 50 && owned >= 100) return "99+";
            if (required <= 500 && owned >= 1000) return "999+";
            if (owned >= 10000) return "9999+";
            return owned.ToString();
        }
    }
}
