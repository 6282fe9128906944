/*
 * Holds the game's shared UI and pickup colours on one scene object and exposes them through
 * static properties, so callers can read a colour without holding a reference to the board. The
 * first board whose Awake runs registers itself as the single instance, and each static getter
 * then reads that instance's Inspector values. GetColorForResourceType builds on those getters to
 * turn a resource type into one of the pickup colours.
 */
using Enums;
using UnityEngine;

namespace Visual
{
    /// <summary>
    /// Central color palette.
    /// </summary>
    public class ColorsBoard : MonoBehaviour
    {
        #region Static Fields

        /// <summary>
        /// Set by Awake, and every static getter dereferences it, so reading any colour before a
        /// board has woken, or with no board in the scene, throws. Unity's overloaded null check
        /// makes a destroyed board compare equal to null, which lets a board in a later scene
        /// register itself.
        /// </summary>
        private static ColorsBoard _instance;

        /// <summary>
        /// A field with no initializer starts as Color's default, with all channels zero, until it
        /// is set in the Inspector. Where an initializer exists, a serialized Inspector value still
        /// replaces it.
        /// </summary>
        [SerializeField] private Color _notEnoughtApTextCostColor;

        public static Color NotEnoughApTextCostColor => _instance._notEnoughtApTextCostColor;

        [SerializeField] private Color _discountedApTextCostColor = new Color(0.55f, 0.95f, 0.45f);

        public static Color DiscountedApTextCostColor => _instance._discountedApTextCostColor;

        [SerializeField] private Color _useApTextCostColor;

        public static Color UseApTextCostColor => _instance._useApTextCostColor;

        [SerializeField] private Color _pickUpIronSwordsColor;

        public static Color PickUpIronSwordsColor => _instance._pickUpIronSwordsColor;

        [SerializeField] private Color _pickUpGoldColor;

        public static Color PickUpGoldColor => _instance._pickUpGoldColor;

        [SerializeField] private Color _pickUpKeysColor;

        public static Color PickUpKeysColor => _instance._pickUpKeysColor;

        [SerializeField] private Color _pickUpCrystalsColor;

        public static Color PickUpCrystalsColor => _instance._pickUpCrystalsColor;

        [SerializeField] private Color _pickUpAzureCrystalsColor;

        public static Color PickUpAzureCrystalsColor => _instance._pickUpAzureCrystalsColor;

        [SerializeField] private Color _pickUpGemsColor;

        public static Color PickUpGemsColor => _instance._pickUpGemsColor;

        [SerializeField] private Color _pickUpTomePagesColor = new Color(0.93f, 0.86f, 0.7f);

        public static Color PickUpTomePagesColor => _instance._pickUpTomePagesColor;

        [SerializeField] private Color _craftCostAvailableColor = new Color(0.35f, 0.75f, 0.35f);

        public static Color CraftCostAvailableColor => _instance._craftCostAvailableColor;

        [SerializeField] private Color _craftCostMissingColor = new Color(0.85f, 0.3f, 0.3f);

        public static Color CraftCostMissingColor => _instance._craftCostMissingColor;

        [SerializeField] private Color _gearCarriedByRunColor = new Color(0.62f, 0.66f, 0.75f);

        public static Color GearCarriedByRunColor => _instance._gearCarriedByRunColor;

        [SerializeField] private Color _tooltipGearEquipColor = new Color(0.62f, 0.66f, 0.75f);

        public static Color TooltipGearEquipColor => _instance._tooltipGearEquipColor;

        /// <summary>
        /// Maps resource type to its display color.
        /// </summary>
        public static Color GetColorForResourceType(ResourceTypeEnum resourceType)
        {
            // All three key tiers share one colour. Any type not listed here, including one added
            // to the enum later, falls through to white.
            switch (resourceType)
            {
                case ResourceTypeEnum.WEAPONS:
                    return PickUpIronSwordsColor;
                case ResourceTypeEnum.GOLD:
                    return PickUpGoldColor;
                case ResourceTypeEnum.IRON_KEYS:
                case ResourceTypeEnum.SILVER_KEYS:
                case ResourceTypeEnum.GOLDEN_KEYS:
                    return PickUpKeysColor;
                case ResourceTypeEnum.RED_CRYSTALS:
                    return PickUpCrystalsColor;
                case ResourceTypeEnum.AZURE_CRYSTALS:
                    return PickUpAzureCrystalsColor;
                case ResourceTypeEnum.GEMS:
                    return PickUpGemsColor;
                case ResourceTypeEnum.TOME_PAGES:
                    return PickUpTomePagesColor;
                default:
                    return Color.white;
            }
        }

        #endregion

        #region Unity Lifecycle
        
        private void Awake()
        {
            // A second board keeps running but never becomes the instance, so its Inspector
            // colours are never read; the first board to register wins.
            if (_instance != null && _instance != this)
            {
                Debug.LogError(
                    "COLORS_BOARD : more than one ColorsBoard in the scene - " +
                    "this one is ignored.", this);
                return;
            }

            _instance = this;
        }

        #endregion
    }
}
