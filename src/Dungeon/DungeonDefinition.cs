/*
 * Holds the result of DungeonBuilder.Build: the game mode, the board size in cells, the tile
 * source matrix indexed [x, y] and the grid wall source list, each set through its own setter and
 * read through a getter-only property.
 */
using System.Collections.Generic;
using Enums;
using UnityEngine;

namespace Dungeon
{
    public class DungeonDefinition
    {
        private GameModeEnum _gameMode;
        private int _sizeX;
        private int _sizeY;
        private DungeonTileSource[,] _tileSourceMatrix;
        private List<DungeonGridWallSource> _gridWallSourceList;
        private GridPosition _dungeonEntrancePosition;

        public GameModeEnum GameMode { get { return _gameMode; } }
        public int SizeX { get { return _sizeX; } }
        public int SizeY { get { return _sizeY; } }
        public DungeonTileSource[,] TileSourceMatrix { get { return _tileSourceMatrix; } }
        public List<DungeonGridWallSource> GridWallSourceList { get { return _gridWallSourceList; } }

        public GridPosition DungeonEntrancePosition { get { return _dungeonEntrancePosition; } }

        public void SetGameMode(GameModeEnum gameMode)
        {
            _gameMode = gameMode;
        }

        public void SetSizeX(int sizeX)
        {
            _sizeX = sizeX;
        }

        public void SetSizeY(int sizeY)
        {
            _sizeY = sizeY;
        }

        /// <summary>
        /// Stores the array reference itself, so later changes to the matrix through either
        /// reference are shared.
        /// </summary>
        public void SetDungeonTileSourceMatrix(DungeonTileSource[,] tileSourceMatrix)
        {
            _tileSourceMatrix = tileSourceMatrix;
        }

        public void SetGridWallSourceList(List<DungeonGridWallSource> gridWallSourceList)
        {
            _gridWallSourceList = gridWallSourceList;
        }

        /// <summary>
        /// DungeonBuilder.Build does not set the entrance position; it keeps its default value
        /// until this is called.
        /// </summary>
        public void SetStartingDungeonEntrancePosition(GridPosition position)
        {
            _dungeonEntrancePosition = position;
        }
    }
}
