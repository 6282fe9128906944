/*
 * Groups an entity id with its effect object, collider and visual controller. All are assigned in
 * the inspector and exposed read-only, so other code can reach an entity's visual parts by id.
 */
using Enums;
using UnityEngine;
using Visual.GameEntities;

namespace GameEntities
{
    public class GameEntityVisualSet : MonoBehaviour
    {
        [SerializeField] private GameEntityId _ID;
        [SerializeField] private GameObject _effectObject;
        [SerializeField] private Collider _collider;
        [SerializeField] private GameEntityVisualController _visualController;

        public GameEntityId ID        => _ID;
        public GameObject   EffectObject  => _effectObject;
        public Collider Collider => _collider;
        public GameEntityVisualController VisualController => _visualController;
    }
}
