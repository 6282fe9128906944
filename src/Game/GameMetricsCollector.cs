/*
 * Tracks per-run statistics from game events: tiles placed, tiles explored, what killed the
 * player, and how many times each entity was interacted with in each dungeon. A new metrics object
 * is created on each game start, and the turn, tile and encounter handlers add to it.
 * CaptureSnapshot and ApplySnapshot copy these values to and from a save snapshot, so a restored
 * run keeps its counts.
 */
using System.Collections.Generic;
using Events;
using Managers;
using Player;
using UnityEngine;

namespace Game
{
    public class GameMetricsCollector : MonoBehaviour
    {
        /// <summary>
        /// Null until the first game start or snapshot apply; CaptureSnapshot and OnEncounterEnd
        /// check for that.
        /// </summary>
        private GameMetrics _gameMetrics;
        public GameMetrics GameMetrics => _gameMetrics;

        private void Start()
        {
            GameEventDispatcher.OnEncounterEnd += OnEncounterEnd;
            GameEventDispatcher.OnGameStart += OnGameStart;
            GameEventDispatcher.OnDungeonTilePlaced += OnDungeonTilePlaced;
            GameEventDispatcher.OnTurnStart += OnTurnStart;
        }

        private void OnDestroy()
        {
            GameEventDispatcher.OnEncounterEnd -= OnEncounterEnd;
            GameEventDispatcher.OnGameStart -= OnGameStart;
            GameEventDispatcher.OnDungeonTilePlaced -= OnDungeonTilePlaced;
            GameEventDispatcher.OnTurnStart -= OnTurnStart;
        }

        private void OnGameStart(GameStartEvent eventData)
        {
            // Replaces the previous object, so counts never carry over between runs.
            _gameMetrics = new GameMetrics();
        }

        public Game.Save.MetricsSnapshot CaptureSnapshot()
        {
            Game.Save.MetricsSnapshot snapshot = new Game.Save.MetricsSnapshot();

            // Without a started run, an empty snapshot is returned instead of null.
            if (_gameMetrics == null)
            {
                return snapshot;
            }

            snapshot.KilledBy = _gameMetrics.KilledBy;
            snapshot.TotalTilePlaced = _gameMetrics.TotalTilePlaced;
            snapshot.TotalExploredTiles = _gameMetrics.TotalExploredTiles;

            // Each interaction key is flattened into an entity id, a dungeon tag and a count.
            foreach (KeyValuePair<EntityInteractionContext, int> entry
                     in _gameMetrics.InteractedEntitiesByEntityId)
            {
                snapshot.InteractedEntities.Add(new Game.Save.InteractedEntityEntry
                {
                    EntityId = entry.Key.GameEntityId,
                    DungeonTag = entry.Key.DungeonTag,
                    Count = entry.Value
                });
            }

            return snapshot;
        }

        public void ApplySnapshot(Game.Save.MetricsSnapshot snapshot)
        {
            // Creates the metrics object when none exists yet, even if the snapshot turns out to
            // be null.
            if (_gameMetrics == null)
            {
                _gameMetrics = new GameMetrics();
            }

            if (snapshot == null)
            {
                return;
            }

            _gameMetrics.KilledBy = snapshot.KilledBy;
            _gameMetrics.TotalTilePlaced = snapshot.TotalTilePlaced;
            _gameMetrics.TotalExploredTiles = snapshot.TotalExploredTiles;

            // Interactions are replaced, not merged: existing entries are cleared before the saved
            // ones are written back.
            _gameMetrics.InteractedEntitiesByEntityId.Clear();
            foreach (Game.Save.InteractedEntityEntry entry in snapshot.InteractedEntities)
            {
                EntityInteractionContext context =
                    new EntityInteractionContext(entry.EntityId, entry.DungeonTag);
                _gameMetrics.InteractedEntitiesByEntityId[context] = entry.Count;
            }
        }

        private void OnTurnStart(TurnStartEvent eventData)
        {
            // Turn 0 is skipped, since with turn numbers reset to -1 the first turn has no
            // previous turn to add.
            if (eventData.TurnNumber < 1)
            {
                return;
            }
            
            _gameMetrics.TotalExploredTiles += eventData.ExploredTilesInThePreviousTurn;
            Debug.Log(
                $"[GameMetricsCollector] Turn {eventData.TurnNumber} started. Explored tiles : {eventData.ExploredTilesInThePreviousTurn}/{_gameMetrics.TotalExploredTiles}");
        }

        private void OnDungeonTilePlaced(DungeonTilePlacedEvent eventData)
        {
            // Tiles placed while the board is being built do not count toward TotalTilePlaced.
            if (eventData.OnBuild)
            {
                return;
            }
            
            _gameMetrics.TotalTilePlaced++;
        }

        private void OnEncounterEnd(EncounterEndEvent eventData)
        {
            if (_gameMetrics == null)
            {
                Debug.Log("Encounter END before game started : " + eventData.EncounterController.EncounterGameEntity.Name);
                return;
            }
            // Counts one interaction for the encounter's entity ID under the current dungeon tag.
            _gameMetrics.AddInteraction(eventData.EncounterController.EncounterGameEntity.ID, GlobalManager.GameContext.CurrentDungeonTag);
        }
    }
}
