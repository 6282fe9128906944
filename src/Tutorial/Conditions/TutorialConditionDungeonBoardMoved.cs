using System;
using Enums;
using Events;
using UnityEngine;

namespace Tutorial.Conditions
{
    /// <summary>
    /// Satisfied when the player pans the dungeon board. Direction is optional: left off, any pan counts,
    /// which keeps the usual "pan the board" instruction generic to the board's current orientation.
    /// </summary>
    [Serializable]
    public class TutorialConditionDungeonBoardMoved : TutorialCondition
    {
        [Tooltip("Match only pans in this direction. Leave off to match a pan in any direction.")]
        [SerializeField] private bool _filterByDirection;
        /// <summary>
        /// Only read when _filterByDirection is on; otherwise its value is ignored.
        /// </summary>
        [SerializeField] private TileRotationEnum _direction;

        protected override void OnSubscribe()
        {
            GameEventDispatcher.OnDungeonBoardMoved += OnDungeonBoardMoved;
        }

        protected override void OnUnsubscribe()
        {
            GameEventDispatcher.OnDungeonBoardMoved -= OnDungeonBoardMoved;
        }

        private void OnDungeonBoardMoved(DungeonBoardMovedEvent eventData)
        {
            // When the filter is on, only an exact match on direction counts.
            if (_filterByDirection && eventData.Direction != _direction)
                return;

            RegisterMatch();
        }

        public override string Describe() =>
            _filterByDirection
                ? $"TutorialConditionDungeonBoardMoved(direction={_direction}, x{_repetitionCount})"
                : $"TutorialConditionDungeonBoardMoved(any direction, x{_repetitionCount})";
    }
}
