/*
 * Stores a serialized list that maps single side-connection values to local position data and
 * exposes it as a read-only dictionary. The dictionary is built lazily on the first read and then
 * reused.
 */
using System.Collections.Generic;
using Enums;
using UnityEngine;

namespace DungeonTiles
{
    /// <summary>
    /// Serializable lookup that maps a single-connection enum
    /// (N1, N2, E1, E2, S1, S2, O1, O2) to a tile element's local position.
    /// </summary>
    [System.Serializable]
    public class SideConnectionPositionEntry
    {
        public TileConnectionsEnum Connection;
        public LocalPositionData PositionData;
    }

    /// <summary>
    /// Makes the table creatable as an asset from the editor's Create menu.
    /// </summary>
    [CreateAssetMenu(fileName = "SideConnectionPositionTable", menuName = "NordetraAssets/Side Connection Position Table")]
    public class SideConnectionPositionTable : ScriptableObject
    {
        #region Properties

        public IReadOnlyDictionary<TileConnectionsEnum, LocalPositionData> GlobalPositionMapping
        {
            get
            {
                // Built once; later edits to the serialized list are not seen while the cached
                // dictionary exists.
                if (_runtimeDictionary == null)
                {
                    BuildDictionary();
                }

                return _runtimeDictionary;
            }
        }

        #endregion

        #region Fields

        [SerializeField]
        private List<SideConnectionPositionEntry> _globalPositionMapping = new List<SideConnectionPositionEntry>();

        private Dictionary<TileConnectionsEnum, LocalPositionData> _runtimeDictionary;

        #endregion

        private void BuildDictionary()
        {
            _runtimeDictionary = new Dictionary<TileConnectionsEnum, LocalPositionData>();
            foreach (var entry in _globalPositionMapping)
            {
                // Indexer assignment means a duplicate connection does not throw; the last entry
                // in the list wins.
                _runtimeDictionary[entry.Connection] = entry.PositionData;
            }
        }
    }
}
