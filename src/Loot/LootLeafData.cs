/*
 * Describes one loot entry, either a resource type or an item id, with a quantity range that can
 * widen per level. Equality and hashing use only the kind and that payload, never the quantities,
 * so SomeSlot's Distinct merges entries for the same resource or item. CalculateAmount corrects
 * invalid bounds, scales them by level and rolls an amount. It stores the adjusted bounds back in
 * the fields, which is why LeafSlot hands out copies.
 */
using System;
using Enums;
using UnityEngine;

namespace Loot
{
    /// <summary>
    /// Chooses which payload field counts. RESOURCE is the default value, so a parameterless
    /// instance is a resource entry.
    /// </summary>
    public enum LootLeafKind
    {
        RESOURCE,
        ITEM
    }

    [Serializable]
    public class LootLeafData : IEquatable<LootLeafData>
    {
        [SerializeField]
        private LootLeafKind _kind;

        [SerializeField]
        private ResourceTypeEnum _resourceType;

        [SerializeField]
        private ItemId _itemId;

        [SerializeField]
        private int _minQuantity = 1;

        [SerializeField]
        private int _maxQuantity = 1;

        [SerializeField]
        private float _minQuantityPerLevel;

        [SerializeField]
        private float _maxQuantityPerLevel;

        public LootLeafKind Kind => _kind;
        public ResourceTypeEnum ResourceType => _resourceType;
        public ItemId ItemId => _itemId;
        public int MinQuantity => _minQuantity;
        public int MaxQuantity => _maxQuantity;
        public float MinQuantityPerLevel => _minQuantityPerLevel;
        public float MaxQuantityPerLevel => _maxQuantityPerLevel;
        public bool IsItem => _kind == LootLeafKind.ITEM;

        public LootLeafData()
        {
        }

        public LootLeafData(ResourceTypeEnum resourceType, int minQu = 1, int maxQu = 1, float minQuPerLevel = 0, float maxQuPerLevel = 0)
        {
            _kind = LootLeafKind.RESOURCE;
            _resourceType = resourceType;
            _minQuantity = minQu;
            _maxQuantity = maxQu;

            _minQuantityPerLevel = minQuPerLevel;
            _maxQuantityPerLevel = maxQuPerLevel;
        }

        public LootLeafData(ItemId itemId, int minQu = 1, int maxQu = 1, float minQuPerLevel = 0, float maxQuPerLevel = 0)
        {
            _kind = LootLeafKind.ITEM;
            _itemId = itemId;
            _minQuantity = minQu;
            _maxQuantity = maxQu;

            _minQuantityPerLevel = minQuPerLevel;
            _maxQuantityPerLevel = maxQuPerLevel;
        }

        /// <summary>
        /// A null source leaves the field defaults: resource kind, quantity 1 to 1 and no growth
        /// per level.
        /// </summary>
        public LootLeafData(LootLeafData source)
        {
            if (source == null)
            {
                return;
            }

            _kind = source._kind;
            _resourceType = source._resourceType;
            _itemId = source._itemId;
            _minQuantity = source._minQuantity;
            _maxQuantity = source._maxQuantity;
            _minQuantityPerLevel = source._minQuantityPerLevel;
            _maxQuantityPerLevel = source._maxQuantityPerLevel;
        }

        /// <summary>
        /// Treats level as at least 1, raises each bound to at least 1 and max to at least min,
        /// adds the floored growth for each level above 1, then returns an integer in the inclusive
        /// range. Example: min 2, max 4, per level 0.5 and 1.5, level 3 gives min 3 and max 7, so a
        /// value from 3 to 7.
        /// </summary>
        public int CalculateAmount(int level)
        {
            if (level < 1)
            {
                Debug.LogWarning($"LootLeafData: Level {level} is less than 1. Using level 1 for calculation.");
                level = 1;
            }

            if (_minQuantity <= 0)
            {
                Debug.LogWarning($"LootLeafData: Min quantity {_minQuantity} is less than 1. Using 1 as min quantity.");
                _minQuantity = 1;
            }

            if (_maxQuantity <= 0)
            {
                Debug.LogWarning($"LootLeafData: Max quantity {_maxQuantity} is less than 1. Using 1 as max quantity.");
                _maxQuantity = 1;
            }

            if (_maxQuantity < _minQuantity)
            {
                Debug.LogWarning($"LootLeafData: Max quantity {_maxQuantity} is less than or equal to min quantity {_minQuantity}. Using min quantity as max.");
                _maxQuantity = _minQuantity;
            }

            Debug.Log($"Calculating loot amount for {PayloadLabel} at level {level}. Base min: {_minQuantity}, Base max: {_maxQuantity}, Min per level: {_minQuantityPerLevel:0.###}, Max per level: {_maxQuantityPerLevel:0.###}");

            // These sums are stored in the fields, so a later call on the same instance starts
            // from the grown bounds and grows them again.
            _minQuantity += Mathf.FloorToInt(_minQuantityPerLevel * (level - 1));
            _maxQuantity += Mathf.FloorToInt(_maxQuantityPerLevel * (level - 1));
            // The +1 makes the max reachable, since integer Random.Range excludes its upper bound;
            // Max(0) keeps both bounds from going below zero.
            return UnityEngine.Random.Range(Mathf.Max(0, _minQuantity), Mathf.Max(0, _maxQuantity) + 1);
        }

        /// <summary>
        /// Equal when the kinds match and then the resource type, for resources, or the item id,
        /// for items, matches; quantity fields play no part.
        /// </summary>
        public bool Equals(LootLeafData other)
        {
            if (other == null || _kind != other._kind)
            {
                return false;
            }

            if (!IsItem)
            {
                return _resourceType == other._resourceType;
            }

            return _itemId == other._itemId;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as LootLeafData);
        }

        /// <summary>
        /// Built from the kind and the same payload Equals compares, so equal entries share a hash,
        /// as Distinct and hash sets need.
        /// </summary>
        public override int GetHashCode()
        {
            int payloadHash = IsItem ? _itemId.GetHashCode() : _resourceType.GetHashCode();
            return (((int)_kind) * 397) ^ payloadHash;
        }

        public override string ToString()
        {
            return $"({PayloadLabel}, Qu{_minQuantity}-{_maxQuantity})";
        }

        /// <summary>
        /// Name of the resource type or item id, used by ToString and the CalculateAmount log.
        /// </summary>
        private string PayloadLabel
        {
            get
            {
                if (!IsItem)
                {
                    return _resourceType.ToString();
                }

                return _itemId.ToString();
            }
        }
    }
}
