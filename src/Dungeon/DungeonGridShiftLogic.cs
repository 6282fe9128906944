using DungeonTiles;
using Enums;
using Helpers;
using UnityEngine;

namespace Dungeon
{
    /// <summary>
    /// Moves the content of the board grids one row in the shift direction; only a shift to S is
    /// handled. The row on the southern edge leaves the board and the northern row comes out empty,
    /// for DungeonBoardRefillLogic and the external wall spawner to fill.
    /// </summary>
    public static class DungeonGridShiftLogic
    {
        /// <summary>
        /// One cell to the south: cells are ten units wide and the grid y runs along the local z.
        /// </summary>
        private static readonly Vector3 ShiftTranslation = new Vector3(0, 0, -10);
        /// <summary>
        /// Objects leaving the board slide south and sink, as the tiles dropped from the starting
        /// zone do, and are destroyed once out of sight.
        /// </summary>
        private static readonly Vector3 LeaveTranslation = new Vector3(0, -5, -10);
        private const float LEAVE_DESTROY_DELAY = 0.3f;

        public static void ShiftDungeonFilterGrid(TileConnectionFilter[,] filterGrid, TileRotationEnum direction)
        {
            if (direction != TileRotationEnum.S)
            {
                Debug.LogWarning($"DungeonGridShiftLogic : Non supported shift direction {direction}");
                return;
            }

            int width = filterGrid.GetLength(0);
            int height = filterGrid.GetLength(1);
            for (int x = 0; x < width; x++)
            {
                for (int y = 1; y < height; y++)
                {
                    filterGrid[x, y - 1] = filterGrid[x, y];
                }

                // The new northern row has no wall yet, so every side is allowed.
                filterGrid[x, height - 1] = new TileConnectionFilter();
            }
        }

        /// <summary>
        /// The grid entries move with the objects: each object glides one cell south and the grid
        /// tells it its new cell before the entry moves.
        /// </summary>
        public static void ShiftDungeonElementGrid<T>(IShiftableGrid<T> grid, TileRotationEnum direction)
        {
            if (direction != TileRotationEnum.S)
            {
                Debug.LogWarning($"DungeonGridShiftLogic : Non supported shift direction {direction}");
                return;
            }

            for (int x = 0; x < grid.Width; x++)
            {
                GameObject leavingObject = grid.GetGameObject(x, 0);
                if (leavingObject != null)
                {
                    PositionHelper.SmoothShiftPosition(leavingObject, LeaveTranslation);
                    Object.Destroy(leavingObject, LEAVE_DESTROY_DELAY);
                }

                for (int y = 1; y < grid.Height; y++)
                {
                    GameObject movingObject = grid.GetGameObject(x, y);
                    if (movingObject != null)
                    {
                        grid.ChangePositionPosition(x, y, x, y - 1);
                        PositionHelper.SmoothShiftPosition(movingObject, ShiftTranslation);
                    }

                    grid[x, y - 1] = grid[x, y];
                }

                grid[x, grid.Height - 1] = default;
            }
        }
    }
}
