/*
 * Maps string keys to prefabs for six content families (dungeon tiles, encounter controllers, game
 * entities, buffs, card definitions, loot tables), and maps prefabs back to keys. The serialized
 * lists are the source of truth. Each family's lookup dictionary, and the shared reverse
 * dictionary, is built on first use and then cached. InvalidateMaps, which also runs in OnEnable,
 * drops those caches. Without it, list edits made after the first lookup are not seen.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Save
{
    [CreateAssetMenu(menuName = "DcgAssets/RunContentRegistry")]
    public class RunContentRegistry : ScriptableObject
    {
        [SerializeField] private List<Entry> _dungeonTiles = new List<Entry>();
        [SerializeField] private List<Entry> _encounterControllers = new List<Entry>();
        [SerializeField] private List<Entry> _gameEntities = new List<Entry>();
        [SerializeField] private List<Entry> _buffBehaviours = new List<Entry>();
        [SerializeField] private List<Entry> _cardDefinitions = new List<Entry>();
        [SerializeField] private List<Entry> _lootTables = new List<Entry>();

        /// <summary>
        /// These return the live lists; editing one does not rebuild its cached map until
        /// InvalidateMaps is called.
        /// </summary>
        public List<Entry> DungeonTiles => _dungeonTiles;
        public List<Entry> EncounterControllers => _encounterControllers;
        public List<Entry> GameEntities => _gameEntities;
        public List<Entry> BuffBehaviours => _buffBehaviours;
        public List<Entry> CardDefinitions => _cardDefinitions;
        public List<Entry> LootTables => _lootTables;

        /// <summary>
        /// Null means not built yet; TryResolve fills each field on demand from its matching list.
        /// </summary>
        private Dictionary<string, GameObject> _dungeonTileMap;
        private Dictionary<string, GameObject> _encounterControllerMap;
        private Dictionary<string, GameObject> _gameEntityMap;
        private Dictionary<string, GameObject> _buffBehaviourMap;
        private Dictionary<string, GameObject> _cardDefinitionMap;
        private Dictionary<string, GameObject> _lootTableMap;
        /// <summary>
        /// Built from all six lists at once on the first TryGetKey call.
        /// </summary>
        private Dictionary<GameObject, string> _reverseMap;

        private void OnEnable()
        {
            // Clears any cache left from before the asset was enabled, so the first lookup builds
            // from the serialized lists.
            InvalidateMaps();
        }

        //Drops the cached lookup maps so they are rebuilt from the current lists on the next lookup.
        public void InvalidateMaps()
        {
            _dungeonTileMap = null;
            _encounterControllerMap = null;
            _gameEntityMap = null;
            _buffBehaviourMap = null;
            _cardDefinitionMap = null;
            _lootTableMap = null;
            _reverseMap = null;
        }

        /// <summary>
        /// Each family's cache field is passed by ref so that TryResolve can store the map it
        /// builds back into that field.
        /// </summary>
        public bool TryResolveTile(string key, out GameObject prefab) => TryResolve(ref _dungeonTileMap, _dungeonTiles, "dungeon tile", key, out prefab);
        public bool TryResolveEncounterController(string key, out GameObject prefab) => TryResolve(ref _encounterControllerMap, _encounterControllers, "encounter controller", key, out prefab);
        public bool TryResolveEntity(string key, out GameObject prefab) => TryResolve(ref _gameEntityMap, _gameEntities, "game entity", key, out prefab);
        public bool TryResolveBuff(string key, out GameObject prefab) => TryResolve(ref _buffBehaviourMap, _buffBehaviours, "buff behaviour", key, out prefab);
        public bool TryResolveCardDefinition(string key, out GameObject prefab) => TryResolve(ref _cardDefinitionMap, _cardDefinitions, "card definition", key, out prefab);
        public bool TryResolveLootTable(string key, out GameObject prefab) => TryResolve(ref _lootTableMap, _lootTables, "loot table", key, out prefab);

        /// <summary>
        /// Lists are added in order tiles, controllers, entities, buffs, cards, loot tables. A
        /// prefab listed more than once maps to the key of its last occurrence. Unlike BuildMap,
        /// this path does not skip entries with an empty key, so it can return true with a null or
        /// empty key.
        /// </summary>
        public bool TryGetKey(GameObject prefab, out string key)
        {
            key = null;
            if (prefab == null) return false;
            if (_reverseMap == null)
            {
                _reverseMap = new Dictionary<GameObject, string>();
                AddToReverseMap(_dungeonTiles);
                AddToReverseMap(_encounterControllers);
                AddToReverseMap(_gameEntities);
                AddToReverseMap(_buffBehaviours);
                AddToReverseMap(_cardDefinitions);
                AddToReverseMap(_lootTables);
            }
            return _reverseMap.TryGetValue(prefab, out key);
        }

        private void AddToReverseMap(List<Entry> entries)
        {
            //An entry with no prefab is skipped.
            foreach (Entry entry in entries)
            {
                if (entry == null || entry.Prefab == null) continue;
                // Indexer assignment rather than Add, so a repeated prefab overwrites its earlier
                // key instead of throwing.
                _reverseMap[entry.Prefab] = entry.Key;
            }
        }

        /// <summary>
        /// A null or empty key returns false without building the map; an absent key also returns
        /// false with prefab null. The prefab != null check uses Unity's overloaded comparison, so
        /// a prefab destroyed after the map was built also counts as missing.
        /// </summary>
        private bool TryResolve(ref Dictionary<string, GameObject> map, List<Entry> entries, string familyLabel, string key, out GameObject prefab)
        {
            prefab = null;
            if (string.IsNullOrEmpty(key)) return false;

            if (map == null) map = BuildMap(entries, familyLabel);

            return map.TryGetValue(key, out prefab) && prefab != null;
        }

        /// <summary>
        /// Skips incomplete entries with a warning. For a repeated key it keeps the first entry and
        /// logs an error for each later one. Example: (A, p1), (A, p2), (B, null) yields {A: p1},
        /// with one error and one warning.
        /// </summary>
        private Dictionary<string, GameObject> BuildMap(List<Entry> entries, string familyLabel)
        {
            var map = new Dictionary<string, GameObject>(entries.Count);
            foreach (Entry entry in entries)
            {
                if (entry == null || entry.Prefab == null || string.IsNullOrEmpty(entry.Key))
                {
                    Debug.LogWarning($"RUN_CONTENT_REGISTRY : Incomplete {familyLabel} entry on {name}.", this);
                    continue;
                }

                if (map.ContainsKey(entry.Key))
                {
                    Debug.LogError($"RUN_CONTENT_REGISTRY : Duplicate {familyLabel} key '{entry.Key}' on {name}.", this);
                    continue;
                }

                map.Add(entry.Key, entry.Prefab);
            }
            return map;
        }

        /// <summary>
        /// Serializable so Unity stores each entry's key and prefab inside the asset's lists.
        /// </summary>
        [System.Serializable]
        public class Entry
        {
            public string Key;
            public GameObject Prefab;
        }
    }
}
