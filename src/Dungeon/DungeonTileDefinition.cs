using System.Collections.Generic;
using UnityEngine;

namespace Dungeon
{
    /// <summary>
    /// A random tile: one prefab of the list, each with the same chance. It stands on the setup
    /// board for one cell, and on GameSetupData for the tiles a shift brings in.
    /// </summary>
    public class DungeonTileDefinition : MonoBehaviour
    {
        [SerializeField] private List<GameObject> _dungeonTilePrefabList = new List<GameObject>();

        /// <summary>
        /// False when the list is empty or the pick is an empty entry; the cell then stays empty.
        /// </summary>
        public bool TrySelectDungeonTilePrefab(out GameObject dungeonTilePrefab)
        {
            dungeonTilePrefab = null;
            if (_dungeonTilePrefabList.Count == 0) return false;

            dungeonTilePrefab = _dungeonTilePrefabList[Random.Range(0, _dungeonTilePrefabList.Count)];
            return dungeonTilePrefab != null;
        }
    }
}
