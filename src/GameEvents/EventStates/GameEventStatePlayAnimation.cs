/*
 * An enter action that plays a named animation on the parent's creature visual, found through the
 * parent's GameEntity and its renderer object; either missing component logs a warning and skips.
 */
using GameEntities;
using UnityEngine;

namespace GameEvents.EventStates
{
    public class GameEventStatePlayAnimation : GameEventAction
    {
        [SerializeField] Visual.AnimationEnum _animationName;

        public override void Execute(GameObject parentGameObject)
        {
            if (!parentGameObject.TryGetComponent(out GameEntity gameEntity))
            {
                Debug.LogWarning("GameEntity component not found on GameObject: " + parentGameObject.name);
                return;
            }
            if (!gameEntity.RendererObject.TryGetComponent(out Visual.GameEntities.GameEntityVisualControllerCreature creatureVisual))
            {
                Debug.LogWarning("GameEntityVisualControllerCreature component not found on GameObject: " + gameEntity.gameObject.name);
                return;
            }
            // The enum value is mapped to the animation's name before being passed to the visual
            // controller.
            creatureVisual.PlayAnimation(Visual.AnimationNames.GetAnimationName(_animationName));
        }
    }
}
