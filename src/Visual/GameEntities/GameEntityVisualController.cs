/*
 * Base entity visual whose Setup is an empty hook for subclasses.
 */
using GameEntities;
using UnityEngine;

namespace Visual.GameEntities
{
    public class GameEntityVisualController : MonoBehaviour
    {
        public virtual void Setup(GameEntity gameEntity)
        { }
    }
}
