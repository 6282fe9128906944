/*
 * Holds the shared state of one run for every other system: game mode, selected hero, dungeon tag,
 * game phase, turn and floor counters, end outcome, drag and rejection state, interaction locks
 * and per-turn exploration bookkeeping. Most members are plain setters and getters, but a few keep
 * rules. SetGamePhase remembers the last non-system phase and raises a change event. Interaction
 * stays blocked while a nesting counter is above zero or a time deadline is pending. Exploration
 * counts are split into tiles and rooms explored this turn and the share already spent on action
 * point gains, and the difference is what is still awaiting a gain.
 */
using DecksOfCards;
using Dungeon;
using Enums;
using Events;
using Game.Experience;
using Interaction;
using Managers;
using UnityEngine;

namespace Game
{
    public class GameContext : MonoBehaviour
    {
        private bool _gameIsInitialized = false;
        private GameModeEnum _gameMode;
        /// <summary>
        /// Reads "NONE" until SetCurrentDungeonTag is called.
        /// </summary>
        private string _currentDungeonTag = "NONE";
        private HeroId _selectedHeroId;

        [SerializeField] private Player.AccountData _accountData;
        [SerializeField] private Player.PlayerInstance _playerInstance;
        [SerializeField] private Player.ExplorationData _explorationData;
        [SerializeField] private GameMetricsCollector _gameMetricsCollector;

        private GamePhaseEnum _gamePhase;
        // The last phase set that was not a system-like phase.
        private GamePhaseEnum _lastVisualCompliantGamePhaseEnum = GamePhaseEnum.SYSTEM;
        private GameEndOutcome _endOutcome = GameEndOutcome.NONE;
        private bool _lastFloorCleared;
        private int _runPrestigeLevel;
        private RunExperienceTransfer _lastRunExperienceTransfer;

        private EntityTypeEnum _draggingEntityType;
        private GameObject _draggingEntityObject = null;
        private GameObject _rejectionEntityObject = null;
        private EntityTypeEnum _rejectionEntityType;
        private CardPlayRejectionReasonEnum _rejectionReasons = CardPlayRejectionReasonEnum.NONE;
        /// <summary>
        /// A Time.time deadline; the initial 0 never blocks, because Time.time is never below 0.
        /// </summary>
        private float _interactionDisabledUpTo = 0f;
        /// <summary>
        /// A nesting counter: each DisableInteraction needs a matching EnableInteraction before
        /// interaction can resume.
        /// </summary>
        private int _interactionDisabled = 0;
        private int _gameTurnNumber = 0;
        private int _levelTurnNumber = 0;
        private int _dungeonLevel = 0;
        private int _dungeonShiftCount = 0;
        private int _newRoomsExploredInThisTurn;
        /// <summary>
        /// Grows through AddTurnExploration and is read against the matching "used by action point
        /// gain" field.
        /// </summary>
        private int _newTileExploredInThisTurn;

        private bool _explorationActionPointsGainedThisTurn;
        /// <summary>
        /// Snapshots of the explored counts taken when action points were last gained, so later
        /// exploration in the same turn can still be told apart.
        /// </summary>
        private int _newRoomsUsedByActionPointGain;
        private int _newTilesUsedByActionPointGain;

        public bool GameIsInitialized => _gameIsInitialized;
        public GameModeEnum GameMode => _gameMode;
        public string CurrentDungeonTag => _currentDungeonTag;
        public HeroId SelectedHeroId => _selectedHeroId;
        public Player.AccountData AccountData => _accountData;
        public Player.PlayerInstance PlayerInstance => _playerInstance;
        public Player.ExplorationData ExplorationData => _explorationData;
        public GameMetricsCollector GameMetricsCollector => _gameMetricsCollector;
        public int GameTurnNumber => _gameTurnNumber;
        public int LevelTurnNumber => _levelTurnNumber;
        public int DungeonLevel => _dungeonLevel;
        public int DungeonShiftCount => _dungeonShiftCount;
        public int NewRoomsExploredInThisTurn => _newRoomsExploredInThisTurn;
        public int NewTileExploredInThisTurn => _newTileExploredInThisTurn;
        public bool ExplorationActionPointsGainedThisTurn => _explorationActionPointsGainedThisTurn;
        public int NewRoomsUsedByActionPointGain => _newRoomsUsedByActionPointGain;
        public int NewTilesUsedByActionPointGain => _newTilesUsedByActionPointGain;

        private readonly Encounters.EncounterSpawnLedger _encounterSpawnLedger = new Encounters.EncounterSpawnLedger();

        public Encounters.EncounterSpawnLedger EncounterSpawnLedger => _encounterSpawnLedger;
        /// <summary>
        /// Example: 5 rooms explored and 3 already used gives 2 awaiting; if the used count ends up
        /// higher than the explored count, the result is clamped to 0.
        /// </summary>
        public int NewRoomsAwaitingActionPointGain
            => Mathf.Max(0, _newRoomsExploredInThisTurn - _newRoomsUsedByActionPointGain);
        public int NewTilesAwaitingActionPointGain
            => Mathf.Max(0, _newTileExploredInThisTurn - _newTilesUsedByActionPointGain);
        public GamePhaseEnum GamePhaseEnum => _gamePhase;
        // While the current phase is system-like (NONE, SYSTEM, DUNGEON_TILE_PLACEMENT), this returns
        // the last phase that was not.
        public GamePhaseEnum VisualCompliantGamePhaseEnum
            => GamePhaseIsSystemLike(_gamePhase) ? _lastVisualCompliantGamePhaseEnum : _gamePhase;
        public GameEndOutcome EndOutcome => _endOutcome;
        /// <summary>
        /// Feeds CompletedFloorCount: on dungeon level 3, true gives 3 completed floors and false
        /// gives 2.
        /// </summary>
        public bool LastFloorCleared => _lastFloorCleared;
        public int RunPrestigeLevel => _runPrestigeLevel;
        public RunExperienceTransfer LastRunExperienceTransfer => _lastRunExperienceTransfer;
        // The current floor counts as completed only once the last floor has been cleared.
        public int CompletedFloorCount => _lastFloorCleared ? _dungeonLevel : _dungeonLevel - 1;

        public EntityTypeEnum DraggingEntityType => _draggingEntityType;
        public GameObject DraggingEntityObject => _draggingEntityObject;

        /// <summary>
        /// Passing null returns true when nothing is being dragged, since both sides are then null.
        /// </summary>
        public bool IsDraggingThisEntity(GameObject entity)
        {
            return _draggingEntityObject == entity;
        }

        public DraggingStateEnum GetDraggingState()
        {
            return IsDraggingOngoing() ? DraggingStateEnum.YES : DraggingStateEnum.NO;
        }

        public bool IsDraggingOngoing()
        {
            return _draggingEntityObject != null;
        }

        /// <summary>
        /// Both locks must be clear: the counter must be at or below zero, and the timed deadline
        /// must have passed.
        /// </summary>
        public bool InteractionIsAllowed()
        {
            return _interactionDisabled <= 0 && Time.time >= _interactionDisabledUpTo;
        }
        
        public bool IsCurrentPhase(GamePhaseEnum gamePhaseEnum)
        {
            return _gamePhase == gamePhaseEnum;
        }

        public void SetCurrentDungeonTag(string dungeonTag)
        {
            _currentDungeonTag = dungeonTag;
        }

        public void SetInitialized(bool initialized)
        {
            _gameIsInitialized = initialized;
        }

        /// <summary>
        /// The debug overlay is updated on every call. The last visual phase is recorded for each
        /// non-system phase. The change event is raised only when the phase actually differs, so
        /// setting the same phase twice raises one event.
        /// </summary>
        public void SetGamePhase(GamePhaseEnum gamePhase)
        {
            GlobalManager.DebugOverlayController.UpdateDebugInfo("GamePhase", gamePhase.ToString());
            GamePhaseEnum oldGamePhaseEnum = _gamePhase;
            _gamePhase = gamePhase;
            if (!GamePhaseIsSystemLike(gamePhase))
            {
                _lastVisualCompliantGamePhaseEnum = gamePhase;
            }
            if (oldGamePhaseEnum != gamePhase)
            {
                Debug.Log($"Game phase changed from {oldGamePhaseEnum} to {gamePhase}");
                GameEventDispatcher.InvokeOnGamePhaseChanged(new GamePhaseChangedEvent(oldGamePhaseEnum, gamePhase));
            }

        }
        /// <summary>
        /// These three phases are hidden from VisualCompliantGamePhaseEnum.
        /// </summary>
        private static bool GamePhaseIsSystemLike(GamePhaseEnum gamePhase)
        {
            return gamePhase.Equals(GamePhaseEnum.NONE) ||
                   gamePhase.Equals(GamePhaseEnum.SYSTEM) ||
                   gamePhase.Equals(GamePhaseEnum.DUNGEON_TILE_PLACEMENT);
        }

        public void SetGameMode(GameModeEnum gameMode)
        {
            _gameMode = gameMode;
        }

        public void SetEndOutcome(GameEndOutcome endOutcome)
        {
            _endOutcome = endOutcome;
        }

        public void SetLastFloorCleared(bool cleared)
        {
            _lastFloorCleared = cleared;
        }

        public void SetRunPrestigeLevel(int prestigeLevel)
        {
            _runPrestigeLevel = prestigeLevel;
        }

        public void SetLastRunExperienceTransfer(RunExperienceTransfer transfer)
        {
            _lastRunExperienceTransfer = transfer;
        }
      
        /// <summary>
        /// Writes through to the account data as well, so the selection is stored in both places.
        /// </summary>
        public void SelectHeroId(HeroId id)
        {
            _selectedHeroId = id;
            _accountData.SetSelectedHeroId(id);
        }
        
        /// <summary>
        /// The object must carry an Entities.EntityType component, because its Type is read
        /// immediately.
        /// </summary>
        public void SetDraggingEntity(GameObject draggingEntity)
        {
            _draggingEntityObject = draggingEntity;
            _draggingEntityType = draggingEntity.GetComponent<Entities.EntityType>().Type;
        }

        public void SetDraggingEntityNone()
        {
            _draggingEntityObject = null;
            _draggingEntityType = EntityTypeEnum.NONE;
        }

        /// <summary>
        /// Records why a drag was refused. TryGetCardPlayRejection only reports it back for the
        /// same object.
        /// </summary>
        public void SetCardPlayRejection(GameObject draggingEntity, EntityTypeEnum entityType, CardPlayRejectionReasonEnum reasons)
        {
            _rejectionEntityObject = draggingEntity;
            _rejectionEntityType = entityType;
            _rejectionReasons = reasons;
        }

        public void ClearCardPlayRejection()
        {
            _rejectionEntityObject = null;
            _rejectionEntityType = EntityTypeEnum.NONE;
            _rejectionReasons = CardPlayRejectionReasonEnum.NONE;
        }

        /// <summary>
        /// The out values are always filled from the stored state, even when the call returns
        /// false. A match needs a stored object, the same object, and a reason other than NONE.
        /// </summary>
        public bool TryGetCardPlayRejection(GameObject draggingEntity, out EntityTypeEnum entityType, out CardPlayRejectionReasonEnum reasons)
        {
            entityType = _rejectionEntityType;
            reasons = _rejectionReasons;
            return _rejectionEntityObject != null &&
                   _rejectionEntityObject == draggingEntity &&
                   _rejectionReasons != CardPlayRejectionReasonEnum.NONE;
        }
        
        /// <summary>
        /// Replaces any earlier deadline rather than extending it. Example: a call at time 10 with
        /// duration 2 blocks until 12, but a later call at 10.5 with duration 0.5 moves the
        /// deadline to 11.
        /// </summary>
        public void TemporarilyDisableInteraction(float duration)
        {
            _interactionDisabledUpTo = Time.time + duration;
        }
        
        public void DisableInteraction()
        {
            _interactionDisabled++;
        }
        
        public void EnableInteraction()
        {
            _interactionDisabled--;
        }

        /// <summary>
        /// Set to -1 so that the first IncrementTurnNumber after a reset yields turn 0.
        /// </summary>
        public void ResetGameTurnNumber()
        {
            _gameTurnNumber = -1;
        }

        public void ResetLevelTurnNumber()
        {
            _levelTurnNumber = -1;
        }
        
        public void ResetTurnNumber()
        {
            ResetGameTurnNumber();
            ResetLevelTurnNumber();
        }
        
        /// <summary>
        /// Clears only the gained flag. The explored and used counts are left for the explicit
        /// reset methods.
        /// </summary>
        public void IncrementTurnNumber()
        {
            _gameTurnNumber++;
            _levelTurnNumber++;
            _explorationActionPointsGainedThisTurn = false;
            // The telemetry turn record is skipped when no collector is current.
            Telemetry.RunTelemetryCollector telemetryCollector = Telemetry.RunTelemetryCollector.Current;
            if (telemetryCollector != null)
            {
                telemetryCollector.RecordTurn();
            }
        }

        /// <summary>
        /// Example: starting on level 1, one call with the default amount moves the run to level 2.
        /// </summary>
        public void IncrementDungeonLevel(int amount = 1)
        {
            _dungeonLevel += amount;
            Debug.Log("GAME CONTEXT : Incrementing dungeon level to " + _dungeonLevel);
        }
        
        public void SetGameTurnNumber(int turnNumber)
        {
            _gameTurnNumber = turnNumber;
        }

        public void SetLevelTurnNumber(int turnNumber)
        {
            _levelTurnNumber = turnNumber;
        }

        /// <summary>
        /// Accumulates across calls within a turn; use SetTurnExploration to overwrite instead.
        /// </summary>
        public void AddTurnExploration(int newRooms, int newTiles)
        {
            _newRoomsExploredInThisTurn += newRooms;
            _newTileExploredInThisTurn += newTiles;
        }

        public void SetTurnExploration(int newRooms, int newTiles)
        {
            _newRoomsExploredInThisTurn = newRooms;
            _newTileExploredInThisTurn = newTiles;
        }

        /// <summary>
        /// Marks the turn as gained and snapshots the current counts. Example: with 4 tiles
        /// explored, NewTilesAwaitingActionPointGain drops to 0 and rises again only with further
        /// tiles this turn.
        /// </summary>
        public void MarkExplorationActionPointsGained()
        {
            _explorationActionPointsGainedThisTurn = true;
            _newRoomsUsedByActionPointGain = _newRoomsExploredInThisTurn;
            _newTilesUsedByActionPointGain = _newTileExploredInThisTurn;
        }

        public void ResetExplorationActionPointGain()
        {
            _explorationActionPointsGainedThisTurn = false;
            _newRoomsUsedByActionPointGain = 0;
            _newTilesUsedByActionPointGain = 0;
        }

        /// <summary>
        /// Writes all three values as given, with no check against the explored counts.
        /// </summary>
        public void SetExplorationActionPointGain(bool gainedThisTurn, int roomsUsed, int tilesUsed)
        {
            _explorationActionPointsGainedThisTurn = gainedThisTurn;
            _newRoomsUsedByActionPointGain = roomsUsed;
            _newTilesUsedByActionPointGain = tilesUsed;
        }

        /// <summary>
        /// The used count is cleared together with the explored count, so the awaiting count starts
        /// from zero as well.
        /// </summary>
        public void ResetRoomsExploredInThisTurn()
        {
            _newRoomsExploredInThisTurn = 0;
            _newRoomsUsedByActionPointGain = 0;
        }
        
        /// <summary>
        /// The tile counterpart of ResetRoomsExploredInThisTurn.
        /// </summary>
        public void ResetTilesExploredInThisTurn()
        {
            _newTileExploredInThisTurn = 0;
            _newTilesUsedByActionPointGain = 0;
        }
        
        public void SetDungeonLevel(int level)
        {
            _dungeonLevel = level;
        }

        public void SetDungeonShiftCount(int count)
        {
            _dungeonShiftCount = count;
        }
        
        public void IncrementDungeonShiftCount()
        {
            _dungeonShiftCount++;
        }
    }
}
