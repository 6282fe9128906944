/*
 * Builds two prefab lookups at Awake from Resources folders, one keyed by tile element type and
 * one by game entity ID. The chosen tileset folder is loaded first and the default folder second,
 * and default entries fill only keys the chosen set lacks, so the chosen set overrides.
 * GetPrefabByType reads these tables, logs an error and returns null for an unmapped key. Until
 * Awake runs, both tables are empty.
 */
using System.Collections.Generic;
using System.Linq;
using GameEntities;
using UnityEngine;
using Enums;

namespace Visual.DungeonTileVisual
{
    public class DungeonTileset : MonoBehaviour
    {
        [SerializeField] private TileSetEnum _defaultTileSetFolder;
        [SerializeField] private TileSetEnum _tileSetFolder;

        private void Awake()
        {
            Dictionary<TileElementEnum, GameObject> tileDictionary = new Dictionary<TileElementEnum, GameObject>();
            Dictionary<GameEntityId, GameObject> entityDictionary = new Dictionary<GameEntityId, GameObject>();
            LoadTileSet(_tileSetFolder, tileDictionary, entityDictionary);

            Dictionary<TileElementEnum, GameObject> defaultTileDictionary = new Dictionary<TileElementEnum, GameObject>();
            Dictionary<GameEntityId, GameObject> defaultEntityDictionary = new Dictionary<GameEntityId, GameObject>();
            LoadTileSet(_defaultTileSetFolder, defaultTileDictionary, defaultEntityDictionary);

            // The chosen set's tables become the live ones, and the default set only adds missing
            // keys to them.
            _tileElementDictionary = tileDictionary;
            _gameEntityDictionary = entityDictionary;

            foreach (var prefab in defaultTileDictionary)
            {
                if (!_tileElementDictionary.ContainsKey(prefab.Key))
                    _tileElementDictionary[prefab.Key] = prefab.Value;
            }

            foreach (var prefab in defaultEntityDictionary)
            {
                if (!_gameEntityDictionary.ContainsKey(prefab.Key))
                    _gameEntityDictionary[prefab.Key] = prefab.Value;
            }
        }

        private void LoadTileSet(TileSetEnum subFolder, Dictionary<TileElementEnum, GameObject> tileDictionary, Dictionary<GameEntityId, GameObject> entityDictionary)
        {
            // Load all Prefabs in that folder
            string folderPath = $"{"TileSet"}/{subFolder}";
            var loadedPrefabs = Resources.LoadAll<GameObject>(folderPath);

            Debug.Log($"[TileSetLoader] Loading tiles from {folderPath}. Found {loadedPrefabs.Length} prefabs.");

            // Sort them into the dictionary
            foreach (var prefab in loadedPrefabs)
            {
                if (prefab.TryGetComponent<DungeonTileElementType>(out var tileType))
                {
                    TileElementEnum type = tileType.Type;

                    // On a duplicate key the first prefab loaded wins, so the result follows the
                    // order Resources.LoadAll returns.
                    if (!tileDictionary.ContainsKey(type))
                    {
                        tileDictionary[type] = prefab;
                    }
                    else
                    {
                        Debug.LogWarning($"Duplicate tile type '{type}' found in {prefab.name}. Ignoring.");
                    }
                }

                // A prefab can fill both tables when it has an element type and a visual set.
                GameEntityVisualSet[] visualSets = prefab.GetComponents<GameEntityVisualSet>();

                // Only prefabs with exactly one visual set are indexed by entity; those with none
                // or several are skipped.
                if (visualSets.Count() == 1)
                {
                    var visualSet = visualSets[0];

                    if (!entityDictionary.ContainsKey(visualSet.ID))
                    {
                        entityDictionary[visualSet.ID] = prefab;
                    }
                    else
                    {
                        Debug.LogWarning($"Duplicate entity type '{visualSet.ID}' found in {prefab.name}. Ignoring.");
                    }
                }
            }

            Debug.Log($"[TileSetLoader] Loaded {tileDictionary.Count} tile types from set '{subFolder}'.");
        }

        public GameObject GetPrefabByType(TileElementEnum tileElementEnum)
        {
            if (_tileElementDictionary.ContainsKey(tileElementEnum))
                return _tileElementDictionary[tileElementEnum];

            Debug.LogError("DUNGEON TILE SET : Element not mapped " + tileElementEnum);
            return null;
        }

        public GameObject GetPrefabByType(GameEntityId gameEntityID)
        {
            if (_gameEntityDictionary.ContainsKey(gameEntityID))
                return _gameEntityDictionary[gameEntityID];

            Debug.LogError("DUNGEON TILE SET : Entity not mapped " + gameEntityID);
            return null;
        }

        /// <summary>
        /// Awake replaces this instance with the loaded table.
        /// </summary>
        private Dictionary<TileElementEnum, GameObject> _tileElementDictionary = new Dictionary<TileElementEnum, GameObject>();
        private Dictionary<GameEntityId, GameObject> _gameEntityDictionary = new Dictionary<GameEntityId, GameObject>();
    }
}
