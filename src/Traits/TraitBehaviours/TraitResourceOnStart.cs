/*
 * At each dungeon level start, asks the target to add every resource amount in the serialized
 * pack, in list order; an empty pack grants nothing.
 */
using System.Collections.Generic;
using Player;
using UnityEngine;

namespace Traits.TraitBehaviours
{
    public class TraitResourceOnStart : TraitBehaviour
    {
        [SerializeField] private List<ResourceAmount> _startingResourcePack = new();

        public override void OnDungeonLevelStart()
        {
            foreach (ResourceAmount resourceAmount in _startingResourcePack)
            {
                _traitTarget.TryAddResource(resourceAmount.resourceType, resourceAmount.amount);
            }
        }
    }
}
