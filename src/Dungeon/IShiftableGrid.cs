/*
 * Contract for a width-by-height grid indexed by x and y, with a game object per cell and a move
 * from previous to new coordinates.
 */
using UnityEngine;

namespace Dungeon
{
    public interface IShiftableGrid<T>
    {
        int Width { get; }
        int Height { get; }
        T this[int x, int y] { get; set; }
        GameObject GetGameObject(int x, int y);
        void ChangePositionPosition(int previousX, int previousY, int newX, int NewY);
    }
}
