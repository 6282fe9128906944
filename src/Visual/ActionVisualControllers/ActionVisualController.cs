/*
 * Base for components that turn a visual on and off for a game context; subclasses implement
 * Activate and Deactivate and may override the two setup hooks that SetRenderObjects runs.
 */
using Game;
using UnityEngine;

namespace Visual.ActionVisualControllers
{
    public abstract class ActionVisualController : MonoBehaviour
    {
        [SerializeField] protected GameObject _renderObject;
        [SerializeField] protected GameObject _effectObject;

        public abstract void Activate(GameContext gameState);
        public abstract void Deactivate(GameContext gameState);

        /// Sets the objects that visual objects use
        public virtual void SetRenderObjects(GameObject renderObject, GameObject effectObject)
        {
            _renderObject = renderObject;
            _effectObject = effectObject;

            // The fields are assigned first, so an overriding hook already sees the new objects.
            SetupRenderObject();
            SetupEffectObject();
        }

        protected virtual void SetupRenderObject() {}
        protected virtual void SetupEffectObject() {}
    }
}
