/*
 * On Start, replaces a placeholder renderer object with a prefab from the current tileset, chosen
 * by this object's DungeonTileElementType. The new object copies the placeholder's position,
 * rotation and local scale, runs its own element builder if it has one, and then the placeholder
 * is hidden.
 */
using UnityEngine;
using Managers;

namespace Visual.DungeonTileVisual
{
    public class DungeonStructureBuildUp : MonoBehaviour
    {
        [SerializeField] 
        private GameObject _rendererObject;

        private void Start()
        {
            Build();
        }

        public void Build()
        {
            var dungeonTileset = GetCurrentTileset();

            if (!gameObject.TryGetComponent<DungeonTileElementType>(out var elementType))
            {
                Debug.LogWarning("DungeonTileElementType NOT FOUND " + gameObject.name);
                // Returning here leaves the placeholder visible and instantiates nothing.
                return;
            }

            var prefab = dungeonTileset.GetPrefabByType(elementType.Type);
            var tileObject = Instantiate(prefab, gameObject.transform);
            tileObject.transform.position = _rendererObject.transform.position;
            tileObject.transform.rotation = _rendererObject.transform.rotation;
            tileObject.transform.localScale = _rendererObject.transform.localScale;

            // The instantiated prefab may build its own sub-elements, and this happens before the
            // placeholder is hidden.
            if (tileObject.TryGetComponent<DungeonTileElementBuilderController>(out var tileElementController))
                tileElementController.Build();

            _rendererObject.SetActive(false);
        }

        private DungeonTileset GetCurrentTileset()
        {
            // Reads the tileset from the global builder on every call, so whichever tileset is
            // current at build time is used.
            return GlobalManager.DungeonTileBuilder.DungeonTileset;
        }
    }
}
