/*
 * Builds an entity's visuals by instantiating the tileset prefab for the entity's ID under this
 * object. It hands the instance to the entity as its render object, and to every listed action
 * visual controller together with the effect object from its GameEntityVisualSet. It then copies
 * colliders from the instance onto this object and sets up the instance's visual controller when
 * it has one.
 */
using Visual.ActionVisualControllers;
using UnityEngine;
using Helpers;
using GameEntities;
using Managers;

namespace Visual.DungeonTileVisual
{
    public class GameEntityBuildUp : MonoBehaviour
    {
        [SerializeField]
        private GameEntity _gameEntity;
        [SerializeField]
        private GenericHighlightVisualController _genericHighlightVisualController;
        [SerializeField]
        private GenericSurfaceFillVisualController _genericSurfaceFillVisualController;
        [SerializeField]
        private ActionVisualController[] _actionVisualControllers;

        public void EntityVisualSetup()
        {
            var dungeonTileset = GetCurrentTileset();
            var prefab = dungeonTileset.GetPrefabByType(_gameEntity.ID);

            // Passing false keeps the prefab's local transform relative to this object instead of
            // preserving its world placement.
            var gameEntityPrefabObject = Instantiate(prefab, gameObject.transform, false);

            if (!gameEntityPrefabObject.TryGetComponent<GameEntityVisualSet>(out var gameEntityVisualSet))
            {
                Debug.LogError("GAME ENTITY BUILD UP : Prefab is missing GameEntityVisualSet component");
                // The instance remains under this object, but no render object, effect object or
                // colliders are assigned.
                return;
            }

            _gameEntity.SetRenderObject(gameEntityPrefabObject);

            // Render and effect objects are assigned before the visual controller is set up.
            foreach (var actionVisualController in _actionVisualControllers)
                actionVisualController.SetRenderObjects(gameEntityPrefabObject, gameEntityVisualSet.EffectObject);

            // Copy colliderSet
            ColliderHelper.CopyCollider(gameEntityPrefabObject, gameObject);

            if (gameEntityVisualSet.VisualController != null)
                gameEntityVisualSet.VisualController.Setup(_gameEntity);
        }

        private DungeonTileset GetCurrentTileset()
        {
            return GlobalManager.DungeonTileBuilder.DungeonTileset;
        }
    }
}
