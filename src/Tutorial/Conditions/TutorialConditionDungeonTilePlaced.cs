using System;
using Events;

namespace Tutorial.Conditions
{
    /// <summary>
    /// Satisfied when a dungeon tile is placed.
    ///
    /// Placements made by the dungeon builder while constructing a level can be ignored through
    /// <see cref="DungeonTilePlacedEvent.OnBuild"/>, so "place a tile" is not satisfied while the
    /// dungeon is still loading.
    /// </summary>
    [Serializable]
    public class TutorialConditionDungeonTilePlaced : TutorialCondition
    {
        [UnityEngine.Tooltip("Ignore the placements the dungeon builder makes while constructing a level, " +
                             "counting only the player's. Almost always on.")]
        [UnityEngine.SerializeField] private bool _ignoreBuildPlacements = true;

        protected override void OnSubscribe()
        {
            GameEventDispatcher.OnDungeonTilePlaced += OnDungeonTilePlaced;
        }

        protected override void OnUnsubscribe()
        {
            GameEventDispatcher.OnDungeonTilePlaced -= OnDungeonTilePlaced;
        }

        private void OnDungeonTilePlaced(DungeonTilePlacedEvent eventData)
        {
            // Build placements are dropped only when the flag is set; turning it off counts every
            // placement.
            if (_ignoreBuildPlacements && eventData.OnBuild)
                return;

            RegisterMatch();
        }

        public override string Describe() => $"TutorialConditionDungeonTilePlaced(x{_repetitionCount})";
    }
}
