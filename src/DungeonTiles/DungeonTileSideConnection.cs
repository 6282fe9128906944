/*
 * Resolves which tile side an element occupies and keeps a static registry of enabled elements
 * that are side connections. The side comes either from an explicit SetConnectionSide call or, on
 * first evaluation, from the local position of the element or its parent; once resolved it is
 * cached and later evaluations return it without recomputing. Door spawning and placeholders read
 * the relative side, and the definitive-wall flag is kept alongside it.
 */
using System.Collections.Generic;
using Enums;
using Helpers;
using UnityEngine;

namespace DungeonTiles
{
    /// <summary>
    /// Holds the relative connection side of a tile element that sits on a tile side,
    /// plus a DefinitiveWall flag for sides that have a real wall.
    /// </summary>
    public class DungeonTileSideConnection : MonoBehaviour
    {
        #region Properties

        public static IReadOnlyList<DungeonTileSideConnection> GlobalSideConnectionList => _globalSideConnectionList;
        public TileConnectionsEnum RelativeConnectionSide => _relativeConnectionSide;
        public bool IsSideConnection => _isSideConnection;
        public bool NoPrespawnedDoors => _noPrespawnedDoors;
        public bool DefinitiveWall => _definitiveWall;

        #endregion

        #region Fields

        /// <summary>
        /// Mirrors the resolved side for the inspector; it is written here but never read as input.
        /// </summary>
        [SerializeField]
        private TileConnectionsEnum _connectionSideInspector;

        /// <summary>
        /// When set, the parent's local position decides the side instead of this object's.
        /// </summary>
        [SerializeField]
        private bool _setupByParent;

        /// <summary>
        /// Excludes this side from door pre-spawning.
        /// </summary>
        [SerializeField]
        private bool _noPrespawnedDoors;

        [SerializeField]
        private bool _definitiveWallInspector;

        /// <summary>
        /// Static and shared; entries are added on enable, in SetConnectionSide and on successful
        /// evaluation, and removed on disable.
        /// </summary>
        private static List<DungeonTileSideConnection> _globalSideConnectionList = new List<DungeonTileSideConnection>();

        private TileConnectionsEnum _relativeConnectionSide;
        private bool _isSideConnection;
        private bool _definitiveWall;

        #endregion

        #region Startup

        private void Start()
        {
            EvaluateSideConnection();
        }

        private void OnEnable()
        {
            // At first enable the side is usually not yet resolved, so registration then happens
            // in EvaluateSideConnection called from Start.
            if (IsSideConnection && !_globalSideConnectionList.Contains(this))
            {
                _globalSideConnectionList.Add(this);
            }
        }

        private void OnDisable()
        {
            if (_globalSideConnectionList.Contains(this))
            {
                _globalSideConnectionList.Remove(this);
            }
        }

        #endregion

        #region Edit

        public void SetDefinitiveWall(bool definitiveWall)
        {
            _definitiveWall = definitiveWall;
            // Keeps the inspector field in step with the runtime flag.
            _definitiveWallInspector = _definitiveWall;
        }

        public void SetConnectionSide(TileConnectionsEnum connectionSide)
        {
            // Zero means no side, so the call is ignored and the element keeps its previous state.
            if (connectionSide == 0)
            {
                Debug.LogWarning("Setting 0 as connection side");
                return;
            }

            _relativeConnectionSide = connectionSide;
            _connectionSideInspector = _relativeConnectionSide;
            // Marking it resolved stops EvaluateSideConnection from replacing this side with one
            // derived from position.
            _isSideConnection = true;

            if (isActiveAndEnabled && !_globalSideConnectionList.Contains(this))
            {
                _globalSideConnectionList.Add(this);
            }
        }

        public bool EvaluateSideConnection()
        {
            if (_isSideConnection)
            {
                // Cached result: once resolved, the side is never recomputed.
                return _isSideConnection;
            }

            var transformToCheck = _setupByParent ? transform.parent : transform;
            // A position the helper cannot map leaves the element unresolved, so a later call
            // tries again.
            _isSideConnection = ConversionHelper.PositionToConnectionEnum(transformToCheck.localPosition,
                out _relativeConnectionSide);
            _connectionSideInspector = _relativeConnectionSide;

            if (_isSideConnection)
            {
                _globalSideConnectionList.Add(this);
            }

            return _isSideConnection;
        }

        #endregion
    }
}
