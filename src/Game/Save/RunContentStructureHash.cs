/*
 * Produces an integer fingerprint of a tile prefab's room structure, combining values with the
 * multiply-by-31-and-add pattern from a seed of 17. The GameObject overload looks up the
 * DungeonTileController and passes it to the controller overload. A null prefab, a missing
 * controller, or a null room array all yield 0.
 */
using DungeonTiles;
using UnityEngine;

namespace Game.Save
{
    //Hashes a tile's room layout: the room count, and per room its encounter spawner count and base open connections.
    public static class RunContentStructureHash
    {
        public static int Compute(GameObject tilePrefab)
        {
            if (tilePrefab == null) return 0;
            if (!tilePrefab.TryGetComponent(out DungeonTileController tileController))
            {
                Debug.LogWarning($"RUN_CONTENT_STRUCTURE_HASH : {tilePrefab.name} has no DungeonTileController.");
                return 0;
            }
            return Compute(tileController);
        }

        public static int Compute(DungeonTileController tileController)
        {
            if (tileController == null) return 0;
            DungeonTileRoom[] roomArray = tileController.GetRoomArray();
            if (roomArray == null) return 0;

            // unchecked makes the multiplications wrap on overflow instead of throwing, even when
            // the project enables overflow checking.
            unchecked
            {
                int hash = 17;
                hash = hash * 31 + roomArray.Length;
                foreach (DungeonTileRoom room in roomArray)
                {
                    if (room == null)
                    {
                        // A null room still advances the hash, so its position in the array still
                        // affects the result.
                        hash *= 31;
                        continue;
                    }
                    hash = hash * 31 + room.EncounterSpawnerCount;
                    hash = hash * 31 + (int)room.BaseOpenConnections;
                }
                return hash;
            }
        }
    }
}
