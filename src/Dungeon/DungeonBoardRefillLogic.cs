/*
 * Adds new content to the dungeon after the board shifts South: it spawns external walls on the
 * west and east edges, then places one random tile and zero to two grid walls on the row at Height
 * - 2. The walls, the tile and the grid walls are each passed the offset (0, 0, 10) through
 * PositionHelper.SmoothPositionFromOffset. Tiles come from the current game setup's
 * DungeonTileDefinition and are placed through GlobalManager.DungeonBoardController, which also
 * spawns the grid walls. Any other shift direction only logs a warning.
 */
using System.Collections.Generic;
using DungeonTiles;
using Enums;
using Helpers;
using Managers;
using UnityEngine;

namespace Dungeon
{
    public static class DungeonBoardRefillLogic
    {
        public static void RefillTiles(DungeonGrid dungeonGrid, TileRotationEnum shiftDirection)
        {
            // Target counts for this refill. Random.Range with ints excludes the upper bound, so
            // numberOfNewWall is 0, 1 or 2.
            int numberOfNewTile = 1;
            int numberOfNewWall = Random.Range(0, 3);

            if (shiftDirection == TileRotationEnum.S)
            {
                GlobalManager.DungeonExternalWallSpawner.SpawnExternalWall_W().ForEach(wallObject => {
                    PositionHelper.SmoothPositionFromOffset(wallObject, new Vector3(0, 0, 10), 0);
                });

                GlobalManager.DungeonExternalWallSpawner.SpawnExternalWall_E().ForEach(wallObject => {
                    PositionHelper.SmoothPositionFromOffset(wallObject, new Vector3(0, 0, 10), 0);
                });

                // Row Height - 2 receives the new content; columns are drawn from 1 to Width - 2,
                // since the int Random.Range excludes Width - 1, so the outer columns are never
                // picked.
                int refillRowIndex = dungeonGrid.Height - 2;
                int newTileCounter = 0;
                Vector3 tileOffset = new Vector3(0, 0, 10);

                HashSet<int> xTileSet = new HashSet<int>();
                // At most Width - 2 draws are made, and a repeated column or a failed spawn uses
                // up a draw without a retry, so fewer than numberOfNewTile tiles may appear; for
                // Width 7 that is five draws over columns 1 to 5.
                for (int i = 1; i <= dungeonGrid.Width - 2; i++)
                {
                    int xTile = Random.Range(1, dungeonGrid.Width - 1);
                    if (xTileSet.Contains(xTile))
                    {
                        continue;
                    }
                    if (SpawnDungeonTile(xTile, refillRowIndex, tileOffset))
                    {
                        newTileCounter++;
                        xTileSet.Add(xTile);
                    }
                    if (newTileCounter >= numberOfNewTile)
                    {
                        break;
                    }
                }

                // Walls use the same bounded draw as tiles but with their own column set, so a
                // wall may land in the same column as the new tile.
                if (numberOfNewWall > 0)
                {
                    int newWallCounter = 0;
                    HashSet<int> xWallSet = new HashSet<int>();
                    for (int i = 1; i <= dungeonGrid.Width - 2; i++)
                    {
                        int xWall = Random.Range(1, dungeonGrid.Width - 1);
                        if (xWallSet.Contains(xWall))
                        {
                            continue;
                        }
                        if (SpawnGridWall(xWall, refillRowIndex, tileOffset))
                        {
                            newWallCounter++;
                            xWallSet.Add(xWall);
                        }
                        if (newWallCounter >= numberOfNewWall)
                        {
                            break;
                        }
                    }
                }
            }
            else
            {
                Debug.LogWarning($"DungeonBoardRefillLogic : Non supported shift direction {shiftDirection}");
            }
        }

        /// <summary>
        /// Returns false when the tile definition yields no prefab or the board controller returns
        /// no tile; only a placed tile is counted by the caller.
        /// </summary>
        private static bool SpawnDungeonTile(int x, int y, Vector3 offset)
        {
            if (!GlobalManager.GameManager.CurrentGameSetupData.DungeonTileDefinition.TrySelectDungeonTilePrefab(out var dungeonTilePrefab))
            {
                return false;
            }

            var dungeonTileSorce = BuildDungeonTileSource(dungeonTilePrefab, x, y);
            var newTile = GlobalManager.DungeonBoardController.PlaceNewDungeonTile(dungeonTileSorce);

            if (newTile != null)
            {
                PositionHelper.SmoothPositionFromOffset(newTile.gameObject, offset, 0);
                return true;
            }
            return false;
        }

        private static DungeonTileSource BuildDungeonTileSource(GameObject dungeonTilePrefab, int x, int y)
        {
            var dungeonTileSource = new DungeonTileSource();
            dungeonTileSource.SetDungeonTilePrefab(dungeonTilePrefab);
            dungeonTileSource.SetPosition(x, y);
            dungeonTileSource.SetRotation(RotationHelper.RandomRotationEnum());

            return dungeonTileSource;
        }

        private static bool SpawnGridWall(int x, int y, Vector3 offset)
        {
            // Column 1 always faces N; every other column gets a random grid wall rotation.
            TileRotationEnum rotation = (x == 1) ? TileRotationEnum.N : RotationHelper.RandomGridWallRotationEnum();
            var dungeonGridWallSource = new DungeonGridWallSource();
            dungeonGridWallSource.SetPosition(new GridPosition(x, y));
            dungeonGridWallSource.SetRotation(rotation);
            PositionHelper.SmoothPositionFromOffset(GlobalManager.DungeonBoardController.SpawnGridWall(dungeonGridWallSource), offset, 0);

            return dungeonGridWallSource != null;
        }
    }
}
