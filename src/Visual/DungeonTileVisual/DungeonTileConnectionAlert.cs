/*
 * Lights coloured markers on a dungeon tile's sides: green where an open side connects, red where
 * it faces a wall or links back badly. Refresh turns the tile's open connections into absolute
 * sides, finds which face a wall, calls Show on itself, then calls Show on each adjacent placed
 * tile's alert with the sides facing back. Show collects the markers once, colours them and
 * restarts a fade that Update advances to full alpha. Hide disables the component, and OnDisable
 * hides the markers and hides every neighbour this tile lit. IsReady needs a marker container and
 * a DungeonTileController on the same object.
 */
using System.Collections.Generic;
using DungeonTiles;
using Enums;
using Helpers;
using Managers;
using UnityEngine;

namespace Visual.DungeonTileVisual
{
    public class DungeonTileConnectionAlert : MonoBehaviour
    {
        /// <summary>
        /// Starting hidden and disabled keeps Update idle until Show enables the component.
        /// </summary>
        private void Awake()
        {
            if (_markerContainer != null) _markerContainer.SetActive(false);
            enabled = false;
        }

        private void Update()
        {
            // The fade in is the only thing that needs a frame tick. Once it settles at full, Update does nothing.
            if (_fade >= 1f) return;

            // With the default 0.4 s duration and a 0.1 s frame, fade grows by 0.25 a frame and
            // reaches 1 after four frames; a zero or negative duration jumps straight to full.
            _fade = _fadeDuration > 0f ? Mathf.Clamp01(_fade + (Time.deltaTime / _fadeDuration)) : 1f;
            ApplyFade();
        }

        // Disabling hides the markers and sends every lit neighbour dark too.
        private void OnDisable()
        {
            if (_markerContainer != null) _markerContainer.SetActive(false);

            // Hide disables the neighbour, which runs its own OnDisable if it was enabled, so the
            // darkening spreads to the tiles that neighbour lit in turn.
            foreach (var neighbour in _litNeighbourList) if (neighbour != null) neighbour.Hide();
            _litNeighbourList.Clear();
        }

        // Relighting a tile with its own connections. Also refreshes the neighbours it connects to.
        public void Refresh()
        {
            if (!IsReady()) return;

            var position = _dungeonTileController.Position;
            // The base connections are relative to the tile, so they are rotated into absolute
            // sides before the board is asked about them.
            var connections = _dungeonTileController.RelativeBaseOpenConnections.FromRelativeToAbsolute(position.Rotation);

            // Its own open connections that face a wall light red.
            var walledConnections = TileConnectionsEnum.None;
            // Every enum value is tried; None masks to None and is skipped.
            foreach (TileConnectionsEnum connection in System.Enum.GetValues(typeof(TileConnectionsEnum)))
            {
                if ((connections & connection) == TileConnectionsEnum.None) continue;

                var facing = Managers.GlobalManager.DungeonBoardController.GetConnectionFacing(position, connection, out _);
                if (facing.FacingIsWall()) walledConnections |= connection;
            }

            // The tile is shown before its neighbours so its own markers are set even if no
            // neighbour qualifies.
            Show(connections, walledConnections);
            RefreshNeighbours(position, connections);
        }

        public void Show(TileConnectionsEnum absoluteConnections, TileConnectionsEnum absoluteWallConnections)
        {
            if (!IsReady()) return;

            // Enabling here lets Update run the fade that this call restarts below.
            enabled = true;
            _markerContainer.SetActive(true);
            CollectMarkers();

            var rotation = _dungeonTileController.Position.Rotation;
            foreach (var marker in _markerList)
            {
                // Marker sides are authored relative to the tile, so each is rotated with the
                // current rotation to match the absolute masks.
                var absoluteSide = marker.RelativeSide.FromRelativeToAbsolute(rotation);
                marker.Lit = (absoluteConnections & absoluteSide) != TileConnectionsEnum.None;

                // Unlit markers keep a stale Color, but ApplyFade skips them.
                foreach (var renderer in marker.Renderers) renderer.enabled = marker.Lit;

                // A walled connection lights red, any other lit one green.
                if (marker.Lit) marker.Color = (absoluteWallConnections & absoluteSide) != TileConnectionsEnum.None ? _wallColor : _connectingColor;
            }

            // Resetting to zero makes Update's early return fail, so the fade runs again on every
            // Show.
            _fade = 0f;
            ApplyFade();
        }

        public void Hide()
        {
            enabled = false;
        }

        private bool IsReady()
        {
            if (_markerContainer == null)
            {
                Debug.LogWarning("DUNGEON TILE CONNECTION ALERT : No marker container on " + name);
                return false;
            }

            // The controller is looked up on this object only when not yet cached, and kept once
            // found.
            if (_dungeonTileController == null && !TryGetComponent<DungeonTileController>(out _dungeonTileController))
            {
                Debug.LogWarning("DUNGEON TILE CONNECTION ALERT : No DungeonTileController on " + name);
                return false;
            }

            return true;
        }

        // Every placed neighbour with an open or door-closed edge facing this tile flags the side that
        // links back to it.
        private void RefreshNeighbours(TilePosition position, TileConnectionsEnum tileConnections)
        {
            var dungeonGrid = GlobalManager.DungeonBoardController.DungeonGrid;

            _neighbourTileList.Clear();
            _neighbourConnectionList.Clear();
            _neighbourWallList.Clear();
            foreach (TileConnectionsEnum connection in System.Enum.GetValues(typeof(TileConnectionsEnum)))
            {
                var neighbourPosition = position.GetPositionOfMatchingTileByConnectionSide(connection);
                // Positions off the grid have no neighbour and are skipped.
                if (!dungeonGrid.PositionIsValid(neighbourPosition)) continue;

                var neighbour = dungeonGrid[neighbourPosition];
                // Empty cells and external walls get no markers.
                if (neighbour == null || neighbour.IsExternalWall) continue;

                var matchingConnection = connection.BuildMatchingConnection();
                // matchingConnection is the neighbour's side facing this tile; the neighbour
                // qualifies only if that side is open or has a closed door.
                if (((neighbour.OpenConnections | neighbour.DoorClosedConnections) & matchingConnection) == TileConnectionsEnum.None) continue;

                // An open, unfiltered connection lights green — the means of connecting back. Anything
                // else lights red.
                var opensThusConnects = OffersConnection(position, tileConnections, connection);
                // This tile's setting decides it: when false, connecting sides are left out, so
                // neighbours show only red sides.
                if (opensThusConnects && !_neighbourShowsConnecting) continue;

                // The three lists are parallel by index; a neighbour reached through several
                // connection values gathers all its sides in one entry.
                var index = _neighbourTileList.IndexOf(neighbour);
                if (index < 0)
                {
                    index = _neighbourTileList.Count;
                    _neighbourTileList.Add(neighbour);
                    _neighbourConnectionList.Add(TileConnectionsEnum.None);
                    _neighbourWallList.Add(TileConnectionsEnum.None);
                }

                _neighbourConnectionList[index] |= matchingConnection;
                // Every flagged side goes into the connection mask so Show lights it; only
                // non-connecting sides also go into the wall mask, which Show turns red.
                if (!opensThusConnects) _neighbourWallList[index] |= matchingConnection;
            }

            // Remember the previously lit neighbours so those no longer flagged can be hidden.
            _previousNeighbourList.Clear();
            _previousNeighbourList.AddRange(_litNeighbourList);

            _litNeighbourList.Clear();
            for (var index = 0; index < _neighbourTileList.Count; index++)
            {
                // Neighbours without their own alert component are skipped.
                if (!_neighbourTileList[index].TryGetComponent(out DungeonTileConnectionAlert neighbourAlert)) continue;

                neighbourAlert.Show(_neighbourConnectionList[index], _neighbourWallList[index]);
                _litNeighbourList.Add(neighbourAlert);
            }

            foreach (var previousNeighbour in _previousNeighbourList)
            {
                // Neighbours lit again this pass stay on; only those lit before and not now are
                // hidden.
                if (previousNeighbour != null && !_litNeighbourList.Contains(previousNeighbour)) previousNeighbour.Hide();
            }
        }

        // A connection the tile has open that isn't passing through a filter.
        private bool OffersConnection(TilePosition position, TileConnectionsEnum tileConnections, TileConnectionsEnum slot)
        {
            // A side this tile does not open never offers a connection, so the neighbour's facing
            // side shows red.
            if ((tileConnections & slot) == TileConnectionsEnum.None) return false;

            return !GlobalManager.DungeonBoardController.ConnectionIsFiltered(position, slot);
        }

        private void CollectMarkers()
        {
            // Markers are gathered once; later Show calls reuse the list.
            if (_markersCollected) return;
            _markersCollected = true;

            // One block serves every marker: ApplyFade sets its colour for a marker just before
            // applying it to that marker's renderers.
            _propertyBlock = new MaterialPropertyBlock();

            // Inactive children are included, so hidden markers are still found.
            foreach (var sideConnection in _markerContainer.GetComponentsInChildren<DungeonTileSideConnection>(true))
            {
                // A marker whose side check fails has no side to test against and would never be
                // lit correctly.
                if (!sideConnection.EvaluateSideConnection())
                {
                    Debug.LogWarning("DUNGEON TILE CONNECTION ALERT : Marker " + sideConnection.name + " on " + name + " stands on no connection");

                    // Markers on no connection are kept permanently dark.
                    foreach (var defectRenderer in sideConnection.GetComponentsInChildren<Renderer>(true)) defectRenderer.enabled = false;
                    continue;
                }

                _markerList.Add(new Marker { RelativeSide = sideConnection.RelativeConnectionSide, Renderers = sideConnection.GetComponentsInChildren<Renderer>(true) });
            }
        }

        private void ApplyFade()
        {
            foreach (var marker in _markerList)
            {
                if (!marker.Lit) continue;

                var color = marker.Color;
                // Only alpha is scaled: at fade 0.25 a colour with alpha 1 draws with alpha 0.25,
                // while the HDR red, green and blue stay as set.
                color.a *= _fade;
                _propertyBlock.SetColor(BaseColorId, color);
                foreach (var renderer in marker.Renderers) renderer.SetPropertyBlock(_propertyBlock);
            }
        }

        /// <summary>
        /// One record per side marker: its side relative to the tile, its renderers, its current
        /// colour and whether it is lit.
        /// </summary>
        private class Marker
        {
            public TileConnectionsEnum RelativeSide;
            public Renderer[] Renderers;
            public Color Color;
            public bool Lit;
        }

        /// <summary>
        /// HDR colours allow channels above 1, as the defaults use.
        /// </summary>
        [SerializeField] [ColorUsage(true, true)] private Color _connectingColor = new Color(0.05f, 1.20f, 0.15f, 1f);
        [SerializeField] [ColorUsage(true, true)] private Color _wallColor = new Color(1.40f, 0.05f, 0.05f, 1f);
        [SerializeField] private float _fadeDuration = 0.4f;
        [SerializeField] [Tooltip("Whether the placed tiles beside the placing tile also show the connections it will connect to (green), or only the ones it will wall up (red). Read on the tile being placed.")] private bool _neighbourShowsConnecting = true;

        private static readonly int BaseColorId = Shader.PropertyToID("_BaseColor");

        private readonly List<Marker> _markerList = new List<Marker>();
        /// <summary>
        /// Starting at 1 keeps Update idle until the first Show resets it.
        /// </summary>
        private float _fade = 1f;

        [SerializeField] private GameObject _markerContainer;
        private DungeonTileController _dungeonTileController;
        private MaterialPropertyBlock _propertyBlock;
        private bool _markersCollected;

        // The neighbours currently lit, the ones lit before, and scratch lists for the neighbour sides
        // being built.
        private readonly List<DungeonTileConnectionAlert> _litNeighbourList = new List<DungeonTileConnectionAlert>();
        private readonly List<DungeonTileConnectionAlert> _previousNeighbourList = new List<DungeonTileConnectionAlert>();
        private readonly List<DungeonTiles.DungeonTileController> _neighbourTileList = new List<DungeonTiles.DungeonTileController>();
        private readonly List<TileConnectionsEnum> _neighbourConnectionList = new List<TileConnectionsEnum>();
        private readonly List<TileConnectionsEnum> _neighbourWallList = new List<TileConnectionsEnum>();
    }
}
