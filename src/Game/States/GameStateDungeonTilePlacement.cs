/*
 * Waits for a dungeon tile to be placed, then requests _nextState. The placement handler is
 * subscribed only between entry and exit.
 */
using Enums;
using Events;
using Helpers;
using Interaction.Actions;
using Managers;
using Player;
using UI;
using UnityEngine.InputSystem.UI;
using UnityEngine;

namespace Game.States
{
    public class GameStateDungeonTilePlacement : GameState
    {
        public override void OnEnterLogic()
        {
            GameEventDispatcher.OnDungeonTilePlaced += OnDungeonTilePlaced;
        }

        public override void OnExitLogic()
        {
            GameEventDispatcher.OnDungeonTilePlaced -= OnDungeonTilePlaced;
        }

        private void OnDungeonTilePlaced(DungeonTilePlacedEvent eventData)
        {
            // Placements flagged OnBuild are ignored and do not end the state.
            if (eventData.OnBuild) return;

            RequestNextState();
        }
    }
}
