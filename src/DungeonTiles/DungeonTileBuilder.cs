/*
 * Builds dungeon tiles from prefabs and swaps placeholder elements for the prefabs of the current
 * tileset. SetTileset must run first: the tileset lives in a static field, so every builder
 * instance shares it, and the static ReplaceBaseElementWithTileset reads it directly.
 * BuildDungeonTile instantiates the prefab, then spawns encounters, initialises rooms and spawns
 * random doors, in that order. BuildDungeonTileForRestore keeps the same order but takes
 * encounters and doors from a TileSnapshot. ChangeTileset walks the children of each room's render
 * object, replacing tagged placeholders and destroying the originals after a delay.
 */
using Encounters;
using Game.Save;
using System.Collections.Generic;
using UnityEngine;
using Visual.DungeonTileVisual;

namespace DungeonTiles
{
    public class DungeonTileBuilder : MonoBehaviour
    {
        /// <summary>
        /// Static, so a tileset set through any builder is seen by all builders and by the static
        /// replacement method; it stays null until SetTileset is called.
        /// </summary>
        private static Visual.DungeonTileVisual.DungeonTileset _dungeonTileset = null;
        public Visual.DungeonTileVisual.DungeonTileset DungeonTileset => _dungeonTileset;

        public void SetTileset(Visual.DungeonTileVisual.DungeonTileset dungeonTileSet)
        {
            _dungeonTileset = dungeonTileSet;
        }

        /// <summary>
        /// Returns null after logging when no tileset is set, and null when the prefab has no
        /// DungeonTileController; otherwise it returns a tile whose encounters, rooms and random
        /// doors are already set up.
        /// </summary>
        public DungeonTileController BuildDungeonTile(GameObject dungeonTilePrefab, Transform parentTranform)
        {
            if (_dungeonTileset == null)
            {
                Debug.LogError("DUNGEON TILE BUILDER : Tilset not set");
                return null;
            }

            DungeonTileController dungeonTileController = InstantiateDungeonTile(dungeonTilePrefab, parentTranform);
            if (dungeonTileController == null)
            {
                return null;
            }

            dungeonTileController.SpawnEncounters();
            dungeonTileController.InitRooms();
            dungeonTileController.SpawnRandomDoors();
            return dungeonTileController;
        }

        /// <summary>
        /// Same path as BuildDungeonTile, but saved encounters are spawned before InitRooms and
        /// saved doors after it, instead of rolling new ones.
        /// </summary>
        public DungeonTileController BuildDungeonTileForRestore(GameObject dungeonTilePrefab, Transform parentTransform, TileSnapshot tileSnapshot)
        {
            if (_dungeonTileset == null)
            {
                Debug.LogError("DUNGEON TILE BUILDER : Tilset not set");
                return null;
            }

            DungeonTileController dungeonTileController = InstantiateDungeonTile(dungeonTilePrefab, parentTransform);
            if (dungeonTileController == null)
            {
                return null;
            }

            dungeonTileController.SpawnEncountersFromSnapshot(tileSnapshot);
            dungeonTileController.InitRooms();
            dungeonTileController.SpawnDoorsFromSnapshot(tileSnapshot);
            return dungeonTileController;
        }

        private DungeonTileController InstantiateDungeonTile(GameObject dungeonTilePrefab, Transform parentTransform)
        {
            // worldPositionStays is true, so the instance keeps its world-space pose under the new
            // parent; its scale is forced back to one further down.
            GameObject dungeonTile = Instantiate(dungeonTilePrefab, parentTransform, true);
            if (!dungeonTile.TryGetComponent<DungeonTileController>(out DungeonTileController dungeonTileController))
            {
                Debug.LogError($"DungeonBoardController : Missing DungeonTileController component : {dungeonTile.name}");
                // The instance is destroyed so that a prefab without a controller leaves no
                // half-built tile in the scene.
                Destroy(dungeonTile);
                return null;
            }

            dungeonTile.transform.localScale = Vector3.one;
            return dungeonTileController;
        }

        public void ChangeTileset(DungeonTileController tileController)
        {
            List<GameObject> elementsToRemove = new List<GameObject>();

            foreach (DungeonTileRoom dungeonRoom in tileController.GetRoomArray())
            {
                Transform roomTransform = dungeonRoom.RenderObject.transform;

                // Walks backwards from the original last child: new assets are parented to the
                // same transform and appended after it, so the loop never revisits them.
                for (int i = roomTransform.childCount - 1; i >= 0; i--)
                {
                    Transform childTransform = roomTransform.GetChild(i);
                    GameObject childObject = childTransform.gameObject;
                    GameObject newChildObject = ReplaceBaseElementWithTileset(childObject, roomTransform);
                    if (newChildObject != null)
                    {
                        // The replaced original is hidden at once and only destroyed one second
                        // later through Destroy's delay argument.
                        childObject.SetActive(false);
                        elementsToRemove.Add(childObject);
                    }
                }

                foreach (GameObject gameObject in elementsToRemove)
                {
                    Destroy(gameObject, 1);
                }
            }
        }

        /// <summary>
        /// Returns null when the placeholder has no DungeonTileElementType. Otherwise it
        /// instantiates the tileset prefab for that type under parentTransform and copies the
        /// placeholder's world position, rotation, local scale, name and active state. It reads the
        /// static tileset, so SetTileset must have been called.
        /// </summary>
        public static GameObject ReplaceBaseElementWithTileset(GameObject placeholder, Transform parentTransform)
        {
            Transform baseElementTransform = placeholder.transform;
            Visual.DungeonTileVisual.DungeonTileElementType baseAssetType;
            if (!placeholder.TryGetComponent<Visual.DungeonTileVisual.DungeonTileElementType>(out baseAssetType)) return null;

            GameObject newAsset = Instantiate(_dungeonTileset.GetPrefabByType(baseAssetType.Type), parentTransform);
            newAsset.transform.position = baseElementTransform.position;
            newAsset.transform.rotation = baseElementTransform.rotation;
            newAsset.transform.localScale = baseElementTransform.localScale;
            newAsset.name = baseElementTransform.name; // Export the eventual inspector tag.
            // Copying activeSelf keeps a hidden placeholder's replacement hidden too.
            newAsset.SetActive(placeholder.gameObject.activeSelf);

            // Tileset prefabs that carry a builder controller get Build called on them right after
            // placement.
            if (newAsset.TryGetComponent<DungeonTileElementBuilderController>(out DungeonTileElementBuilderController builderController))
            {
                builderController.Build();
            }

            // Gate internal connections can change from one tileset to another,
            // they need to preserve its information.
            if (baseElementTransform.TryGetComponent<DungeonTileInternalConnection>(out var baseInternalConnection) && baseInternalConnection.IsInternalConnection
                && newAsset.TryGetComponent<DungeonTileInternalConnection>(out var newInternalConnection))
            {
                newInternalConnection.Import(baseInternalConnection);
            }

            return newAsset;
        }
    }
}
