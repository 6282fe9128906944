using System.Collections.Generic;
using UnityEngine;
using Unity.VisualScripting;
using Events;
using Helpers;
using Enums;
using Player;
using Game;
using Dungeon;
using DungeonTiles;

namespace Managers
{
    /// <summary>
    /// Turns exploration into action points, at most once per turn, and raises the action point cap
    /// by one for each level gained past level 1.
    /// </summary>
    public class ActionPointsManager : MonoBehaviour
    {
        private const string DebugPrefix = "ActionPointsManager: ";
        // Static list to store registered modifiers from interactions
        private static List<IActionPointEvaluationModifier> _actionPointEvaluationModifiers = new List<IActionPointEvaluationModifier>();

        [SerializeField]
        public DamageNumbersPro.DamageNumber _damageNumberPrefab;
        [SerializeField]
        public Guild.ActionPointProgression _actionPointProgression;
        [SerializeField]
        private bool _debugActionPointProgression;
        private GameObject _lastPlacedTile;
        
        private int _combatEncounterEndedCounter;
        public Guild.ActionPointProgression ActionPointProgression
        {
            get => _actionPointProgression;
        }
        public int CombatEncounterEndedCounter
        {
            get => _combatEncounterEndedCounter;
        }

        private void Start()
        {
            GameEventDispatcher.OnPlayerLevelUp += OnPlayerLevelUp;
            GameEventDispatcher.OnDungeonTilePlaced += OnDungeonTilePlaced;
            GameEventDispatcher.OnGameStart += OnGameStart;
            GameEventDispatcher.OnTurnStart += OnTurnStart;
        }

        private void OnDestroy()
        {
            GameEventDispatcher.OnPlayerLevelUp -= OnPlayerLevelUp;
            GameEventDispatcher.OnDungeonTilePlaced -= OnDungeonTilePlaced;
            GameEventDispatcher.OnGameStart -= OnGameStart;
            GameEventDispatcher.OnTurnStart -= OnTurnStart;
        }

        private void OnPlayerLevelUp(PlayerLevelUpEvent eventData)
        {
            // New level must be greater than 1 (players always start at level 1)
            if (eventData.NewLevel <= 1)
            {
                Debug.LogWarning($"Received player level up event for level 1 or below. This should not happen as players start at level 1. Ignoring AP progression for this event.");
                return;
            }
            var player = GlobalManager.GameContext.PlayerInstance;
            if (player == null)
            {
                Debug.LogWarning($"Player instance is null. Cannot process player level up for AP progression.");
                return;
            }
            
            player.AddCurrentActionPointMax(1);
        }

        /// <summary>
        /// Registers an action point modifier to affect AP gain from exploration
        /// </summary>
        /// <param name="modifier">The modifier to register</param>
        public static void RegisterModifier(IActionPointEvaluationModifier modifier)
        {
            // Duplicate registrations are ignored, so one modifier never applies twice to the same
            // gain.
            if (!_actionPointEvaluationModifiers.Contains(modifier))
            {
                _actionPointEvaluationModifiers.Add(modifier);
            }
        }

        /// <summary>
        /// Unregisters an action point modifier when no longer needed
        /// </summary>
        /// <param name="modifier">The modifier to unregister</param>
        public static void UnregisterModifier(IActionPointEvaluationModifier modifier)
        {
            if (_actionPointEvaluationModifiers.Contains(modifier))
            {
                _actionPointEvaluationModifiers.Remove(modifier);
            }
        }

        public void OnGameStart(GameStartEvent eventData)
        {
            _lastPlacedTile = null;
            _combatEncounterEndedCounter = 0;
            LogProgressionDebug("AP progression encounter counter reset.");
        }

        private void LogProgressionDebug(string message)
        {
            if (!_debugActionPointProgression)
            {
                return;
            }

            Debug.Log(DebugPrefix + message);
        }

        /// <summary>
        /// Remembers the most recently placed tile. Tiles placed during the build are ignored.
        /// The exploration reward itself waits for <see cref="OnTurnStart"/>.
        /// </summary>
        public void OnDungeonTilePlaced(DungeonTilePlacedEvent eventData)
        {
            if (eventData.OnBuild)
            {
                return;
            }

            _lastPlacedTile = eventData.DungeonTileObject;
        }

        /// <summary>
        /// Awards the previous turn's exploration, anchored on the last placed tile.
        /// </summary>
        public void OnTurnStart(TurnStartEvent eventData)
        {
            Debug.Log($"ActionPointsManager: Mods {_actionPointEvaluationModifiers.Count} | NewTurn {eventData.TurnNumber} | ExploredRooms {eventData.ExploredRoomsInThePreviousTurn} | ExploredTiles {eventData.ExploredTilesInThePreviousTurn}");

            // The tile can be destroyed between its placement and the next turn start; in that
            // case the reward is still given, only without a floating number.
            if (_lastPlacedTile.IsDestroyed())
            {
                _lastPlacedTile = null;
            }

            // The transform only anchors the floating "+N AP" number; a null anchor still lets the
            // gain happen.
            TryGainExplorationActionPoints(_lastPlacedTile != null ? _lastPlacedTile.transform : null, "turn start");
        }

        /// <summary>
        /// Gives the exploration reward for exploration that happened outside the turn start.
        /// </summary>
        public void OnOffCycleExploration(ExplorationObserver explorationObserver)
        {
            // Only the first newly explored room anchors the number; the amount comes from the
            // counters in the game context.
            if (explorationObserver == null || explorationObserver.NewExploredRoomList.Count == 0)
            {
                return;
            }

            DungeonTileController exploredController = explorationObserver.NewExploredRoomList[0].DungeonTileController;
            TryGainExplorationActionPoints(exploredController != null ? exploredController.transform : null, "mid-turn");
        }

        /// <summary>
        /// Gives the one permitted exploration reward of the turn.
        /// </summary>
        private bool TryGainExplorationActionPoints(Transform numberAnchor, string moment)
        {
            var gameContext = GlobalManager.GameContext;
            int newRooms = gameContext.NewRoomsAwaitingActionPointGain;
            int newTiles = gameContext.NewTilesAwaitingActionPointGain;

            // Nothing is awarded on the first turn, so nothing can be gained on it.
            if (gameContext.LevelTurnNumber < 1 || newRooms < 1)
            {
                LogProgressionDebug($"Exploration gain ({moment}) refused: level turn {gameContext.LevelTurnNumber}, rooms awaiting {newRooms}, tiles awaiting {newTiles}.");
                return false;
            }

            if (gameContext.ExplorationActionPointsGainedThisTurn)
            {
                LogProgressionDebug($"Exploration gain ({moment}) refused: this turn has already gained. Rooms awaiting {newRooms}, tiles awaiting {newTiles}.");
                return false;
            }

            int pointsToGain = 1;
            // Each modifier receives the running total plus the awaiting tile count, so later
            // modifiers build on what earlier ones returned. Starting from 1, a modifier that adds
            // one point per tile would give 4 for 3 tiles.
            foreach (var modifier in _actionPointEvaluationModifiers)
            {
                pointsToGain = modifier.EvaluationModifier(pointsToGain, newTiles); // careful, some interactions might directly affect NewRoomActionPoints gain
            }

            var player = gameContext.PlayerInstance;
            // A player already at the cap is refused before the once-per-turn mark is set, so a
            // later discovery in the same turn may still pay out once points have been spent.
            if (player.HasMaxActionPoints())
            {
                LogProgressionDebug($"Exploration gain ({moment}) refused: action points are at their cap. Rooms awaiting {newRooms}, tiles awaiting {newTiles}.");
                return false;
            }

            player.AddActionPoints(pointsToGain);

            // Once per turn: a second discovery finds this mark set and awards nothing more.
            gameContext.MarkExplorationActionPointsGained();

            LogProgressionDebug($"Exploration gain ({moment}): +{pointsToGain} AP for {newRooms} room(s), {newTiles} tile(s).");

            if (numberAnchor != null)
            {
                DamageNumberHelper.SpawnDamageNumberWorld(_damageNumberPrefab, numberAnchor.position, "+"+ pointsToGain.ToString() +" AP", numberAnchor);
            }
            return true;
        }
    }
}
