/*
 * Links rooms of a tile that share an internal connection; at start it registers itself in the
 * connection list of each listed room.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DungeonTiles
{
    public class DungeonTileRoomConnection : MonoBehaviour
    {
        #region Properties

        public List<DungeonTileRoom> ConnectedRoomList => _connectedRoomList;

        #endregion

        #region Fields

        [SerializeField]
        private List<DungeonTileRoom> _connectedRoomList;

        #endregion

        #region Public

        public bool IsClear()
        {
            // Always reports clear; no condition is checked.
            return true;
        }

        #endregion

        #region Startup

        private void Start()
        {
            // Registration happens in Start, so rooms see their connections only after this
            // component's first frame.
            foreach (var dungeonTileRoom in _connectedRoomList)
            {
                dungeonTileRoom.AddRoomConnection(this);
            }
        }

        #endregion
    }
}
