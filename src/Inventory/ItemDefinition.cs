/*
 * Asset holding one item's data: ids linking it to resources and game entities, stack size, tags,
 * market and mission settings, plus flags derived from those fields.
 */
using UnityEngine;

namespace Inventory
{
    [CreateAssetMenu(menuName = "DcgAssets/Item")]
    public class ItemDefinition : ScriptableObject
    {
        public Enums.ItemId                 Id;
        public Enums.ResourceTypeEnum       ResourceId;
        public Enums.GameEntityId           GameEntityId;
        public GameEntities.GameEntity      GameEntityReference;
        /// <summary>
        /// 0 or less means unlimited: EffectiveMaxStackSize then returns int.MaxValue and
        /// IsStackable is true.
        /// </summary>
        public int                          MaxStackSize;
        public Enums.ItemTagEnum            Tags;
        public bool                         MoveToGuildVault;
        public Enums.ItemQualityEnum        Quality;
        public bool                         OverridePickupMessageColor;
        public Color                        PickupMessageColor = Color.white;

        [Header("Market")]
        public int BaseGoldValue;
        public int SellValuePerc = 50;
        public int PriceVariancePerc;
        
        [Header("Mission")]
        public bool ReturnsFromMission;
        [Min(1)] public int MissionStackLimit = 1;
        public ItemDefinition TurnsInto;
        [Min(1)] public int TurnsIntoQuantity = 1;

        /// <summary>
        /// False only when MaxStackSize is exactly 1.
        /// </summary>
        public bool IsStackable => MaxStackSize <= 0 || MaxStackSize > 1;
        public int EffectiveMaxStackSize => MaxStackSize > 0 ? MaxStackSize : int.MaxValue;
        /// <summary>
        /// Needs a positive BaseGoldValue and no NOT_SELLABLE tag.
        /// </summary>
        public bool IsPriced => BaseGoldValue > 0 && (Tags & Enums.ItemTagEnum.NOT_SELLABLE) == 0;
        /// <summary>
        /// An ARTIFACT tag overrides MISSION.
        /// </summary>
        public bool IsMissionItem => (Tags & Enums.ItemTagEnum.MISSION) != 0 && (Tags & Enums.ItemTagEnum.ARTIFACT) == 0;
        public bool HasTurnsInto => TurnsInto != null;

        /// <summary>
        /// Maps held units to what they become for a run. Example: with TurnsInto set,
        /// TurnsIntoQuantity 3 and quantity 4, it returns TurnsInto and 12; without TurnsInto it
        /// returns itself and the same quantity. Max guards against a value below 1, because the
        /// Min attribute only limits inspector input.
        /// </summary>
        public ItemDefinition ResolveRunItem(int quantity, out int runQuantity)
        {
            if (!HasTurnsInto)
            {
                runQuantity = quantity;
                return this;
            }

            runQuantity = quantity * Mathf.Max(1, TurnsIntoQuantity);
            return TurnsInto;
        }

        public bool MirrorsRunTrackedCounter =>
            ResourceId == Enums.ResourceTypeEnum.GOLD
            || ResourceId == Enums.ResourceTypeEnum.UNREGISTERED_COINS
            || ResourceId == Enums.ResourceTypeEnum.XP
            || ResourceId == Enums.ResourceTypeEnum.ACTION_POINTS;

        /// <summary>
        /// ItemSlot.CanAccept rejects these, so they can never be stored in a container slot.
        /// </summary>
        public bool IsSpendableXp => Id == Enums.ItemId.ITEM_PRESTIGE_XP;
    }
}
