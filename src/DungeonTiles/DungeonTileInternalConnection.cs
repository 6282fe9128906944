/*
 * Marks a tile element as an internal connection between rooms when it references a room
 * connection, and keeps a static registry of every such enabled element. Each element can also
 * point to associated wall elements; Import copies another element's room connection and the names
 * of its walls, and the wall list is then rebuilt lazily by searching the tile hierarchy by name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DungeonTiles
{
    public class DungeonTileInternalConnection : MonoBehaviour
    {
        #region Properties

        public bool IsInternalConnection => _roomConnection != null;
        public DungeonTileRoomConnection RoomConnection => _roomConnection;

        /// <summary>
        /// Static and shared by all instances; membership follows enable and disable.
        /// </summary>
        public static IReadOnlyList<DungeonTileInternalConnection> GlobalTileInternalConnectionList =>
            _globalTileInternalConnectionList;

        #endregion

        #region Fields

        [SerializeField]
        private DungeonTileRoomConnection _roomConnection;
        
        [SerializeField]
        private List<DungeonTileInternalConnection> _associatedWallConnections;

        /// <summary>
        /// Filled only by Import and read when the wall list is rebuilt.
        /// </summary>
        private readonly List<string> _associatedWallNameList = new List<string>();

        private static List<DungeonTileInternalConnection> _globalTileInternalConnectionList =
            new List<DungeonTileInternalConnection>();

        #endregion

        #region Main Methods

        public void Import(DungeonTileInternalConnection internalConnection)
        {
            _roomConnection = internalConnection.RoomConnection;
            // Names are appended, so repeated imports accumulate entries.
            internalConnection.GetAssociatedWallConnections().ForEach(x=>_associatedWallNameList.Add(x.name));
            // Clearing the list forces GetAssociatedWallConnections to rebuild it from the
            // imported names on its next call.
            _associatedWallConnections = null;
        }

        public List<DungeonTileInternalConnection> GetAssociatedWallConnections()
        {
            // A null list is rebuilt from the name list; otherwise the serialized or previously
            // built list is returned as is.
            if (_associatedWallConnections is null) BuildAssociatedWalls();
            return _associatedWallConnections;
        }
        
        private void OnEnable()
        {
            if (IsInternalConnection && !_globalTileInternalConnectionList.Contains(this))
            {
                _globalTileInternalConnectionList.Add(this);
            }
        }

        private void OnDisable()
        {
            if (_globalTileInternalConnectionList.Contains(this))
            {
                _globalTileInternalConnectionList.Remove(this);
            }
        }
        
        private void Start()
        {
            // Repeats the OnEnable registration so an element whose room connection is set after
            // OnEnable but before its first frame, for example by Import, is still listed.
            if (!IsInternalConnection || _globalTileInternalConnectionList.Contains(this)) return;
            _globalTileInternalConnectionList.Add(this);
        }

        private void BuildAssociatedWalls()
        {
            _associatedWallConnections = new List<DungeonTileInternalConnection>();
            // The search root is the grandparent, so the element must sit two levels below the
            // tile root.
            Transform dungeonTileRoot = this.transform.parent.parent;
            Debug.Log("DungeonTileInternalConnection Import: " + this.name + " root: " + dungeonTileRoot.name);
            foreach (var associatedWallName in _associatedWallNameList)
            {
                Debug.Log("DungeonTileInternalConnection Looking for : " + associatedWallName);
                
                var associatedGameObject = FindDeepChild(dungeonTileRoot, associatedWallName);
                if (associatedGameObject != null)
                {
                    _associatedWallConnections.Add(associatedGameObject.GetComponent<DungeonTileInternalConnection>());
                }
                else
                {
                    Debug.LogError("DungeonTileInternalConnection Not found");
                    // Debug.Break pauses the editor player so the missing name can be inspected;
                    // the loop continues with the next name.
                    Debug.Break();
                }
               
            }
        }
        
        private Transform FindDeepChild(Transform parent, string name)
        {
            // Depth-first, pre-order search: the first transform with a matching name wins, so
            // duplicate names resolve to the one met earliest; null when nothing matches.
            foreach (Transform child in parent)
            {
                if (child.name == name)
                    return child;

                Transform found = FindDeepChild(child, name);
                if (found != null)
                    return found;
            }

            return null;
        }
        #endregion
    }
}
