/*
 * At each dungeon level start, lifts the target's current action point stat to at least a floor,
 * then requests extra action points as a resource.
 */
using Enums;
using Stats;
using UnityEngine;

namespace Traits.TraitBehaviours
{
    public class TraitMoreStartingAP : TraitBehaviour
    {
        [SerializeField] private int _startingMaxActionPoints = 2;
        [SerializeField] private int _extraStartingActionPoints = 1;

        public override void OnDungeonLevelStart()
        {
            // E.g. a stat of 1 with floor 2 is set to 2, while a stat of 3 stays 3; either way one
            // more is requested next.
            if (_traitTarget.GetStat(StatID.CURRENT_ACTION_POINT) < _startingMaxActionPoints)
                _traitTarget.TrySetStat(StatID.CURRENT_ACTION_POINT, _startingMaxActionPoints);

            _traitTarget.TryAddResource(ResourceTypeEnum.ACTION_POINTS, _extraStartingActionPoints);
        }
    }
}
