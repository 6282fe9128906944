/*
 * Objective that fails once the board has no starting rooms left. It listens for dungeon shifts
 * and, after each one, raises an objective-failed event if Achievable finds the starting room
 * count at zero. Achived always returns false, so this class never reports completion itself.
 * CollectFocusTargets highlights the tiles holding the remaining starting rooms.
 */
using System.Collections.Generic;
using Events;
using Managers;
using UnityEngine;

namespace Game.Objective
{
    public class GameObjectiveKeepStartingRooms : GameObjective
    {
        /// <summary>
        /// Keeps OnEnable from subscribing twice and OnDisable from unsubscribing when nothing was
        /// subscribed.
        /// </summary>
        private bool _registered;

        private void OnEnable()
        {
            if (!_registered)
            {
                GameEventDispatcher.OnDungeonShifted += OnDungeonShifted;
                _registered = true;
            }
        }

        private void OnDisable()
        {
            if (_registered)
            {
                GameEventDispatcher.OnDungeonShifted -= OnDungeonShifted;
                _registered = false;
            }
        }

        private void OnDungeonShifted(DungeonShiftEvent eventData)
        {
            // Failure is checked only when a shift arrives, and the event is raised again on every
            // shift while the count stays at zero.
            if (!Achievable())
            {
                GameEventDispatcher.InvokeOnObjectiveFailed(new GameObjectiveEvent());
            }
        }

        public override bool Achived()
        {
            return false;
        }

        public override void CollectFocusTargets(List<Transform> targets)
        {
            foreach (DungeonTiles.DungeonTileRoom startingRoom in GlobalManager.DungeonBoardController.StartingRooms)
            {
                // Null rooms and rooms without a tile controller are skipped.
                if (startingRoom == null || startingRoom.DungeonTileController == null)
                {
                    continue;
                }

                Transform tileTransform = startingRoom.DungeonTileController.transform;

                // Skips transforms already listed, so several starting rooms on one tile add a
                // single target.
                if (!targets.Contains(tileTransform))
                {
                    targets.Add(tileTransform);
                }
            }
        }

        public override bool Achievable()
        {
            return GlobalManager.DungeonBoardController.StartingRoomCount > 0;
        }
    }
}
