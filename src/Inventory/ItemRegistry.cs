/*
 * Builds three lookup tables from one serialized list of definitions: by ItemId, by GameEntityId
 * and, for RESOURCE-tagged items, by resource type. OnEnable rebuilds the tables from scratch, and
 * the TryGetItemDefinition overloads only read them, so edits to the list show up after the next
 * rebuild. Conflicts are settled in list order, with the first entry kept and a warning logged for
 * each rejected one.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Inventory
{
    [CreateAssetMenu(menuName = "DcgAssets/ItemRegistry")]
    public class ItemRegistry : ScriptableObject
    {
        /// <summary>
        /// Source for all three maps; its order matters because the first definition wins any
        /// duplicate key.
        /// </summary>
        [FormerlySerializedAs("_resourceItemDefinitions")] [SerializeField] private List<ItemDefinition> _itemDefinitions = new();

        /// <summary>
        /// Unity does not serialize these dictionaries, so they start empty on load and must be
        /// filled by RebuildMaps.
        /// </summary>
        private readonly Dictionary<Enums.ResourceTypeEnum, ItemDefinition> _resourceItemMap = new();
        private readonly Dictionary<Enums.ItemId, ItemDefinition> _itemMap = new();
        private readonly Dictionary<Enums.GameEntityId, ItemDefinition> _gameEntityItemMap = new();
        public IReadOnlyDictionary<Enums.ResourceTypeEnum, ItemDefinition> ResourceItemMap => _resourceItemMap;
        public IReadOnlyList<ItemDefinition> Items => _itemDefinitions;

        private void OnEnable()
        {
            RebuildMaps();
        }

        public bool TryGetItemDefinition(Enums.ResourceTypeEnum resourceType, out ItemDefinition itemDefinition)
        {
            return _resourceItemMap.TryGetValue(resourceType, out itemDefinition);
        }

        public bool TryGetItemDefinition(Enums.ItemId itemId, out ItemDefinition itemDefinition)
        {
            return _itemMap.TryGetValue(itemId, out itemDefinition);
        }

        /// <summary>
        /// Unlike the other overloads, a miss logs a warning, so each failed entity lookup shows up
        /// in the console.
        /// </summary>
        public bool TryGetItemDefinition(Enums.GameEntityId gameEntityId, out ItemDefinition itemDefinition)
        {
            bool result = _gameEntityItemMap.TryGetValue(gameEntityId, out itemDefinition);
            if (!result) Debug.LogWarning($"ITEM_REGISTRY : {gameEntityId} not mapped to an Item", this);
            return result;
        }
        
        private void RebuildMaps()
        {
            // Clearing first makes the rebuild start from scratch, so a second OnEnable does not
            // trip the duplicate checks on entries it already added.
            _resourceItemMap.Clear();
            _itemMap.Clear();
            _gameEntityItemMap.Clear();

            for (var i = 0; i < _itemDefinitions.Count; i++)
            {
                ItemDefinition definition = _itemDefinitions[i];

                if (definition == null)
                {
                    Debug.LogWarning($"ITEM_REGISTRY : Null ItemDefinition found in item list on {name}.", this);
                    continue;
                }

                // A duplicate ItemId drops the whole definition, so it is also left out of the
                // entity and resource maps.
                if (_itemMap.ContainsKey(definition.Id))
                {
                    Debug.LogWarning($"ITEM_REGISTRY : Duplicate item mapping for {definition.Id} on {name}.", this);
                    continue;
                }

                _itemMap.Add(definition.Id, definition);
                
                if (definition.GameEntityId != Enums.GameEntityId.NONE)
                {
                    // A duplicate GameEntityId only skips this map; the definition is still
                    // registered by ItemId and, if tagged, as a resource.
                    if (_gameEntityItemMap.ContainsKey(definition.GameEntityId))
                    {
                        Debug.LogWarning($"ITEM_REGISTRY : Duplicate GameEntityId mapping for {definition.GameEntityId} on {name}.", this);
                    }
                    else
                    {
                        _gameEntityItemMap.Add(definition.GameEntityId, definition);
                    }
                }

                if ((definition.Tags & Enums.ItemTagEnum.RESOURCE) == 0)
                {
                    continue;
                }

                // A RESOURCE tag without a ResourceId leaves the item reachable by id but not by
                // resource type.
                if (definition.ResourceId == Enums.ResourceTypeEnum.NONE)
                {
                    Debug.LogWarning($"ITEM_REGISTRY : {definition.name} is tagged {nameof(Enums.ItemTagEnum.RESOURCE)} but has no {nameof(ItemDefinition.ResourceId)} - not registered as a resource.", definition);
                    continue;
                }

                if (_resourceItemMap.ContainsKey(definition.ResourceId))
                {
                    Debug.LogWarning($"ITEM_REGISTRY : Duplicate resource mapping for {definition.ResourceId} on {name}.", this);
                    continue;
                }

                _resourceItemMap.Add(definition.ResourceId, definition);
            }
        }
    }
}
