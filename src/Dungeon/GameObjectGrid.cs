/*
 * Wraps a two-dimensional array of game objects, reporting its first dimension as Width and its
 * second as Height. The array is kept, not copied, so writes through the indexer change the
 * caller's array.
 */
using UnityEngine;

namespace Dungeon
{
    public class GameObjectGrid : IShiftableGrid<GameObject>
    {
        private readonly GameObject[,] _grid;

        public int Width { get; }
        public int Height { get; }

        public GameObjectGrid(GameObject[,] grid)
        {
            _grid = grid;
            Width = grid.GetLength(0);
            Height = grid.GetLength(1);
        }

        public GameObject this[int x, int y]
        {
            get => _grid[x, y];
            set => _grid[x, y] = value;
        }

        public GameObject GetGameObject(int x, int y)
        {
            return _grid[x, y];
        }
        public void ChangePositionPosition(int previousX, int previousY, int newX, int NewY)
        {
        }
        
    }
}
