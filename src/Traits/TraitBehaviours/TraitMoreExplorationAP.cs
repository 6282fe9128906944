/*
 * Adds a flat bonus to the action points granted for exploration when more than one tile was
 * explored. Initialize registers the trait with ActionPointsManager and ShutDown unregisters it,
 * so the bonus applies only between those calls.
 */
using Managers;
using UnityEngine;

namespace Traits.TraitBehaviours
{
    public class TraitMoreExplorationAP : TraitBehaviour, IActionPointEvaluationModifier
    {
        [SerializeField] private int _extraActionPoints = 1;

        public object ActionPointManager { get; private set; }

        public override void Initialize(ITraitTarget traitTarget)
        {
            base.Initialize(traitTarget);
            ActionPointsManager.RegisterModifier(this);
        }

        public override void ShutDown()
        {
            base.ShutDown();
            ActionPointsManager.UnregisterModifier(this);
        }

        public int EvaluationModifier(int currentActionPointsToAdd, int exploredTiles)
        {
            // E.g. 3 points for 2 tiles returns 4; for 1 tile it returns 3 unchanged.
            if (exploredTiles > 1)
                return currentActionPointsToAdd + _extraActionPoints;

            return currentActionPointsToAdd;
        }
    }
}
