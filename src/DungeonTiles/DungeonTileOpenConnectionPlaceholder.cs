/*
 * Controls the visibility of a placeholder sitting on a tile side. Start resolves the side
 * connection and owning tile and hides the object; Enable then shows it only if the side, turned
 * into tile space, is among the tile's open connections and the door manager accepts that side as
 * a door location.
 */
using Helpers;
using Managers;
using UnityEngine;

namespace DungeonTiles
{
    /// <summary>
    /// Sits on a side that may end up an open connection; shown only when the
    /// side is open and the door manager confirms a valid location.
    /// </summary>
    public class DungeonTileOpenConnectionPlaceholder : MonoBehaviour
    {
        #region Fields

        private DungeonTileController _dungeonTileController;
        private DungeonTileSideConnection _dungeonTileSideConnection;
        private DungeonTileRoom _parentRoom;

        #endregion

        #region Startup

        private void Start()
        {
            _dungeonTileSideConnection = GetComponent<DungeonTileSideConnection>();
            _dungeonTileController = DungeonTileHelper.FindMyDungeonTile(gameObject, 2);
            // If either lookup fails the object stays visible, and ConnectionIsAvailable answers
            // false from then on.
            if (_dungeonTileController == null || _dungeonTileSideConnection == null)
            {
                Debug.LogError("DungeonTileOpenConnectionPlaceholder: Missing required components.");
                return;
            }

            // Starts hidden; only Enable(true) can show it again.
            gameObject.SetActive(false);
        }

        #endregion

        #region Methods

        /// <summary>
        /// Hiding always applies; showing only when the connection is available.
        /// </summary>
        public void Enable(bool enabled)
        {
            if (enabled && !ConnectionIsAvailable())
            {
                return;
            }

            gameObject.SetActive(enabled);
        }

        private bool ConnectionIsAvailable()
        {
            if (_dungeonTileController == null || _dungeonTileSideConnection == null)
            {
                return false;
            }

            // The side is stored relative to the tile, so it is turned by the tile's rotation
            // before being tested against the tile's absolute open connections.
            var absoluteSide = ConnectionHelper.FromRelativeToAbsolute(
                _dungeonTileSideConnection.RelativeConnectionSide,
                _dungeonTileController.Position.Rotation);

            if (!_dungeonTileController.OpenConnections.HasFlag(absoluteSide))
            {
                return false;
            }

            return Managers.GlobalManager.EncounterDoorManager.EncounterDoorLocationIsValid(
                _dungeonTileController,
                _dungeonTileSideConnection.RelativeConnectionSide);
        }

        #endregion
    }
}
