/*
 * Drives a run from setup to end. It stores the setup data first, because every other step reads
 * it. InitGame then resets the shared context and builds decks, dungeon, objectives and success
 * conditions, and StartGame shows the dungeon scene and hands control to the state controller.
 * Event handlers for played cards, encounter ends, defeat and objective changes turn those events
 * into state transitions. The main route is DungeonExplorationProcedure, which chooses between
 * blocked exploration, victory and defeat. StartNextDungeonLevel rebuilds the board for each new
 * floor. Leaving a run either parks it on disk through PauseAndExitRun and TearDownRun, or
 * finishes it through EndGame, which also deletes the saved snapshot.
 */
using System.Linq;
using DecksOfCards;
using Dungeon;
using Enums;
using Events;
using Combat;
using Game.Experience;
using Game.Objective;
using Game.States;
using Helpers;
using Managers;
using UnityEngine;
using Debug = UnityEngine.Debug;

namespace Game
{
    public class GameManager : MonoBehaviour
    {
        [SerializeField] private GameObject _dungeonScene;
        [SerializeField] private DungeonDeckManager _dungeonDeckManager;
        [SerializeField] private PlayerDeckManager _playerDeckManager;
        [SerializeField] private DungeonBoardManager _dungeonBoardManager;
        [SerializeField] private GameStateController _gameStateController;
        
        [SerializeField] private GameObjectiveSystem _gameObjectiveSystem;
        
        private GameSetupData _gameSetupData;
        public GameSetupData CurrentGameSetupData => _gameSetupData;

        /// <summary>
        /// Limits the missing-state error to one log per run. It is cleared again by InitGame and
        /// RestoreGame.
        /// </summary>
        private bool _missingLastFloorVictoryReported = false;

        /// <summary>
        /// False when no scene is assigned or the scene object is inactive.
        /// </summary>
        public bool RunIsOnScreen => _dungeonScene != null && _dungeonScene.activeSelf;

        // The phases during which a run can be saved.
        private const GamePhaseEnum SaveablePhases = GamePhaseEnum.DUNGEON_CARD_TURN;

        // True on the run's final floor. A run with no final floor configured never is on one.
        public bool IsOnLastFloor
            => _gameSetupData != null && _gameSetupData.LastFloor > 0
               && GlobalManager.GameContext.DungeonLevel >= _gameSetupData.LastFloor;

        // What a win leads to: the last floor victory state when this is the final floor,
        // otherwise the ordinary victory state.
        public GameState VictoryState
        {
            get
            {
                GameStateSet stateSet = _gameSetupData.GameStateSet;

                // Example: with LastFloor 5, dungeon level 5 or higher is the last floor; with
                // LastFloor 0, no floor ever is.
                if (!IsOnLastFloor)
                {
                    return stateSet.GameStateVictory;
                }

                if (stateSet.GameStateLastFloorVictory != null)
                {
                    return stateSet.GameStateLastFloorVictory;
                }

                // When the last floor victory state is missing, the error is logged once and the
                // run falls back to the ordinary victory state.
                if (!_missingLastFloorVictoryReported)
                {
                    Debug.LogError($"GAME MANAGER : [{_gameSetupData.DungeonSetupTag}] is on its last floor " +
                                   $"({_gameSetupData.LastFloor}) but {stateSet.name} has no last floor victory " +
                                   $"state - continuing to the next floor. Run Tools/Claude/Last Floor/Rebuild Scene Objects.", stateSet);
                    _missingLastFloorVictoryReported = true;
                }

                return stateSet.GameStateVictory;
            }
        }

        // Raises the last floor reached event when the run is on its last floor.
        public void AnnounceLastFloor()
        {
            if (!IsOnLastFloor)
            {
                return;
            }
            
            GameEventDispatcher.InvokeOnLastFloorReached(new LastFloorReachedEvent(
                GlobalManager.GameContext.DungeonLevel));
        }

        /// <summary>
        /// Must be called before InitGame, StartGame, RestoreDungeon or RestoreGame, because each
        /// of them reads _gameSetupData.
        /// </summary>
        public void SetGameSetupData(GameSetupData gameSetupData)
        {
            _gameSetupData = gameSetupData;
            // Set this tag early so global Tileset and Tile references are correctly initialized
            GlobalManager.GameContext.SetCurrentDungeonTag(_gameSetupData.DungeonSetupTag);
        }

        private void Start()
        {
            // Subscriptions are removed in OnDestroy, so a reloaded scene leaves no handler behind.
            GameEventDispatcher.OnEncounterEnd += OnEncounterEnd;
            GameEventDispatcher.OnPlayedCard += OnPlayedCard;
            GameEventDispatcher.OnPlayerDefeat += OnPlayerDefeat;
            GameEventDispatcher.OnObjectiveAchieved += OnObjectiveAchieved;
            GameEventDispatcher.OnObjectiveFailed += OnObjectiveFailed;
        }

        private void OnDestroy()
        {
            GameEventDispatcher.OnEncounterEnd -= OnEncounterEnd;
            GameEventDispatcher.OnPlayedCard -= OnPlayedCard;
            GameEventDispatcher.OnPlayerDefeat -= OnPlayerDefeat;
            GameEventDispatcher.OnObjectiveAchieved -= OnObjectiveAchieved;
            GameEventDispatcher.OnObjectiveFailed -= OnObjectiveFailed;
        }

        public void InitGame()
        {
            // Turn numbers go to -1, so the first turn increment starts the run at turn 0.
            GlobalManager.GameContext.ResetTurnNumber();
            // A full ledger reset for a new run. Later floors clear only the floor counts, in
            // StartNextDungeonLevel.
            GlobalManager.GameContext.EncounterSpawnLedger.Reset(0);
            GlobalManager.GameContext.SetLastFloorCleared(false);
            _missingLastFloorVictoryReported = false;
            GlobalManager.GameContext.PlayerInstance.SetCurrentActionPointMax(1);

            GlobalManager.GameContext.PlayerInstance.SetLevel(1);

            // The dungeon level is set before the objective and success condition setup below,
            // because both copy it into their setup data.
            GlobalManager.GameContext.SetDungeonLevel(_gameSetupData.StartingDungeonLevel);
            GlobalManager.GameContext.SetDungeonShiftCount(1);
            GlobalManager.GameContext.SetGameMode(_gameSetupData.DungeonSource.GameMode);
            GlobalManager.ExperienceManager.SetGameMode(_gameSetupData.DungeonSource.GameMode);

            // Decks come first. The dungeon, objectives and success conditions are built in that
            // order, and the context is marked initialized only after all of them.
            InitDeckOfCards(_gameSetupData);
            InitDungeon(_gameSetupData);
            InitGameObjectives(_gameSetupData);
            InitSuccessConditions(_gameSetupData);

            GlobalManager.GameContext.SetInitialized(true);
        }

        /// <summary>
        /// The starting state comes from the setup data's GameStateSetup; a restored run uses
        /// StartRestoredGame instead.
        /// </summary>
        public void StartGame()
        {
            _dungeonScene.SetActive(true);
            InitStates(_gameSetupData);
            _gameStateController.StartGame();
        }

        /// <summary>
        /// Skips InitStates and starts directly from the given state.
        /// </summary>
        public void StartRestoredGame(Game.States.GameState restoreState)
        {
            _dungeonScene.SetActive(true);
            _gameStateController.SetStartingState(restoreState);
            _gameStateController.StartGame();
        }

        /// <summary>
        /// The tileset is set before the board is rebuilt from the snapshot, matching the order in
        /// InitDungeon.
        /// </summary>
        public void RestoreDungeon(Game.Save.BoardSnapshot boardSnapshot)
        {
            GlobalManager.DungeonTileBuilder.SetTileset(_gameSetupData.DungeonTileSet);
            _dungeonBoardManager.InitializeFromSnapshot(boardSnapshot);
        }

        /// <summary>
        /// The per-run flags are reset before the snapshot is applied, so values written by
        /// RunSnapshotRestore are not overwritten afterwards.
        /// </summary>
        public void RestoreGame(Game.Save.RunSnapshot snapshot)
        {
            GlobalManager.GameContext.SetLastFloorCleared(false);
            _missingLastFloorVictoryReported = false;
            Game.Save.RunSnapshotRestore.Restore(snapshot, _gameSetupData);
            GlobalManager.GameContext.SetInitialized(true);
        }

        public void ResolveEndOutcome(GameEndOutcome endedAs)
        {
            // Any ending other than NONE becomes VICTORY when the success conditions are secured.
            // Example: DEFEAT with success secured is recorded as VICTORY, while NONE stays NONE.
            bool successReallySecured = endedAs != GameEndOutcome.NONE
                                        && _gameObjectiveSystem.SuccessSecured();

            if (successReallySecured)
            {
                Debug.Log($"GAME MANAGER : Run ended as {endedAs} with its success conditions secured - " +
                          $"outcome is {GameEndOutcome.VICTORY}");
            }

            GlobalManager.GameContext.SetEndOutcome(
                successReallySecured ? GameEndOutcome.VICTORY : endedAs);
        }

        private void OnObjectiveAchieved(GameObjectiveEvent eventData)
        {
            // Success conditions are evaluated on the serialized objective system before the
            // achievement check reads the global one.
            _gameObjectiveSystem.EvaluateSuccessConditions();

            // VictoryState picks the last floor victory state when this is the final floor.
            if (GlobalManager.GameObjectiveSystem.ObjectivesAchived())
            {
                _gameStateController.RequestStateTransition(VictoryState, false);
            }
        }

        private void OnObjectiveFailed(GameObjectiveEvent eventData)
        {
            // Defeat is requested only once no objective path remains achievable, not on every
            // single failure.
            if (!GlobalManager.GameObjectiveSystem.ObjectivesAreAchiveable())
            {
                _gameStateController.RequestStateTransition(_gameSetupData.GameStateSet.GameStateDefeat, false);
            }
        }
        
        public void DungeonExplorationProcedure()
        {
            // The board is explored first, and every later branch depends on its results.
            ExplorationObserver explorationResults = GlobalManager.DungeonBoardController.Explore();
            if (DungeonExplorationHelper.ThereAreExplorationBlockingEncounter(explorationResults))
            {
                Debug.Log("GAME MANAGER : Exploration blocked by encounter");

                // Default to Dungeon Exploration State, a bit hacky yet but allow to access its property
                GameStateDungeonExploration gameStateDungeonExploration = _gameSetupData.GameStateSet.GameStateExploration as GameStateDungeonExploration;
                if (gameStateDungeonExploration != null)
                {
                    _gameStateController.RequestStateTransition(gameStateDungeonExploration.BlockedExplorationState, false);
                }
                
                return;
            }

            // Action points are updated from the exploration results before the objective checks,
            // and victory is tested before defeat.
            GlobalManager.ActionPointsManager.OnOffCycleExploration(explorationResults);
            if (GlobalManager.GameObjectiveSystem.ObjectivesAchived())
            {
                _gameStateController.RequestStateTransition(VictoryState, false);

                return;
            }
            
            if (!GlobalManager.GameObjectiveSystem.ObjectivesAreAchiveable())
            {
                _gameStateController.RequestStateTransition(_gameSetupData.GameStateSet.GameStateDefeat, false);
            }
        }

        /// <summary>
        /// async void: the transition is requested only after the combat panel has finished
        /// closing. Callers cannot await it.
        /// </summary>
        public async void ProcedWithExploration()
        {
            GlobalManager.CombatController.ResetCombatOutcome();
            await GlobalManager.CombatController.CloseCombatPanel();
            _gameStateController.RequestStateTransition(_gameSetupData.GameStateSet.GameStateExploration, false);
        }
        
        public void StartNextDungeonLevel()
        {
            // The context stays uninitialized while the board, decks and objectives for the new
            // floor are rebuilt.
            GlobalManager.GameContext.SetInitialized(false);
            
            GlobalManager.GameContext.IncrementDungeonLevel(1);
            // Only the level turn counter is reset; the game turn count keeps running across
            // floors.
            GlobalManager.GameContext.ResetLevelTurnNumber();
            
            GlobalManager.DungeonBoardController.ShutDown();

            // Only per-floor counts are cleared here, unlike the full Reset in InitGame.
            GlobalManager.GameContext.EncounterSpawnLedger.ResetFloorCounts();

            // Success conditions are not rebuilt here; only decks, dungeon and objectives are
            // prepared for the new floor.
            InitDeckOfCards(_gameSetupData); 
            InitDungeon(_gameSetupData);
            InitGameObjectives(_gameSetupData);

            GlobalManager.GameContext.SetInitialized(true);

            // Must be dispatched before the first exploration - AFTER GameContext.SetInitialized(true)
            GameEventDispatcher.InvokeOnDungeonNextLevelStart(default(DungeonNextLevelStartEvent));

            // Runs after the next level start event, so listeners see the new floor before the
            // last floor event.
            AnnounceLastFloor();
        }

        // True while a run can be parked on disk and carried on later. The run has to be at its
        // settled card turn - not mid-drag, and no death sequence left unresolved.
        public bool CanPauseRun()
        {
            GameContext gameContext = GlobalManager.GameContext;

            ChainDeathSequencer chainDeathSequencer = GlobalManager.ChainDeathSequencer;

            // The phase is tested with a bitwise AND, so any phase sharing a bit with
            // SaveablePhases passes. A missing ChainDeathSequencer counts as having no pending
            // deaths.
            return gameContext.GameIsInitialized
                   && (gameContext.GamePhaseEnum & SaveablePhases) != 0
                   && !gameContext.IsDraggingOngoing()
                   && (chainDeathSequencer == null || !chainDeathSequencer.HasPendingDeaths);
        }

        // Parks the run on disk and returns to the main menu. Mirrors TearDownRun rather than
        // EndGame, which would delete the snapshot this save is about to write.
        public void PauseAndExitRun()
        {
            if (!CanPauseRun())
            {
                Debug.LogWarning($"GAME MANAGER : Cannot save now - a run is only saveable during the card turn with " +
                                 $"nothing in flight (phase {GlobalManager.GameContext.GamePhaseEnum}).");
                return;
            }

            // The snapshot is captured before teardown, while the board and cards still exist.
            if (GlobalManager.RunSnapshotService != null)
            {
                GlobalManager.RunSnapshotService.Save(Game.Save.RunSnapshotCapture.Capture(true));
            }

            // Without a player instance or an inventory controller, the checkout step is skipped.
            Player.PlayerGearInventoryController hostInventory =
                GlobalManager.GameContext.PlayerInstance != null
                    ? GlobalManager.GameContext.PlayerInstance.GearInventoryController
                    : null;
            if (hostInventory != null)
            {
                hostInventory.LeaveRunCheckedOut();
            }

            // The scene is hidden last, after the switch to the main menu.
            TearDownRun();
            if (GlobalManager.MenuManager != null)
            {
                GlobalManager.MenuManager.SwitchToMainMenu();
            }
            _dungeonScene.SetActive(false);
        }

        // Clears everything that belongs to a run, without deciding whether the game is over.
        // Separate from EndGame so that a paused run's snapshot survives the teardown.
        public void TearDownRun()
        {
            // Marked uninitialized first, so code running during teardown sees the run as
            // inactive.
            GlobalManager.GameContext.SetInitialized(false);

            ReleaseTutorial();
            CloseRunPanels();

            // The state controller is stopped before the phase is forced to SYSTEM and the board
            // and cards are removed.
            _gameStateController.EndGame();

            GlobalManager.GameContext.SetGamePhase(GamePhaseEnum.SYSTEM);
            GlobalManager.DungeonBoardController.ShutDown();
            GlobalManager.CardManager.DestroyAllCards();
            DamageNumberHelper.DespawnAllDamageNumbers();
        }

        // Ends the run for good - unlike TearDownRun, the run's saved snapshot is deleted.
        public void EndGame()
        {
            // Follows the same teardown order as TearDownRun, but adds deletion of the snapshot,
            // end-of-game logic, the game end event and hiding the scene.
            GlobalManager.GameContext.SetInitialized(false);

            ReleaseTutorial();
            CloseRunPanels();

            // The snapshot is keyed by the dungeon setup tag; without setup data there is no key,
            // and deletion is skipped.
            if (GlobalManager.RunSnapshotService != null && _gameSetupData != null)
            {
                GlobalManager.RunSnapshotService.Delete(_gameSetupData.DungeonSetupTag);
            }

            _gameStateController.EndGame();

            GlobalManager.GameContext.SetGamePhase(GamePhaseEnum.SYSTEM);
            GlobalManager.DungeonBoardController.ShutDown();
            GlobalManager.CardManager.DestroyAllCards();
            DamageNumberHelper.DespawnAllDamageNumbers();

            // Runs after the board and cards are cleared and before the game end event is raised.
            GameEndLogic.ManageGameEnd();
            
            GameEventDispatcher.InvokeOnGameEnd(default(GameEndEvent));
            _dungeonScene.SetActive(false);
        }

        // Runs on the way out of a run, before anything is torn down.
        private void ReleaseTutorial()
        {
            // The tutorial hook runs only when a tutorial manager instance exists; the interaction
            // layer is cleared in every case.
            if (Tutorial.TutorialManager.Instance != null)
            {
                Tutorial.TutorialManager.Instance.OnRunTornDown();
            }

            Interaction.InteractionLayer.Clear();
        }

        // Every dismissible panel that belongs to the run has to be handed back
        private void CloseRunPanels()
        {
            // Called from both TearDownRun and EndGame, before the state controller ends.
            GlobalManager.CombatController.OnRunTornDown();
            GlobalManager.DungeonTileInteractionManager.OnRunTornDown();
        }

        /// <summary>
        /// Removes the played card object and clears the drag state, so IsDraggingOngoing no longer
        /// reports it.
        /// </summary>
        public void OnPlayedCard(PlayedCardEvent eventData)
        {
            GlobalManager.CardManager.DespawnCard(eventData.PlayedCardObject);
            GlobalManager.DragController.ResetDraggingObject();
        }

        private void OnEncounterEnd(EncounterEndEvent eventData)
        {
            // Encounters that end while exploring are ignored here.
            if (eventData.EncounterOutcome.HasFlag(EncounterOutcome.WHILE_EXPLORING))
            {
                return;
            }

            // An encounter that ends during blocked exploration sends the run back to the
            // exploration state without exploring again.
            if (GlobalManager.GameContext.GamePhaseEnum.Equals(GamePhaseEnum.BLOCKED_EXPLORATION))
            {
                _gameStateController.RequestStateTransition(_gameSetupData.GameStateSet.GameStateExploration, false);
                return;
            }

            // In every other case the exploration procedure runs, which may lead to the blocked,
            // victory or defeat state.
            DungeonExplorationProcedure();
        }

        private void OnPlayerDefeat(PlayerDefeatEvent eventData)
        {
            _gameStateController.RequestStateTransition(_gameSetupData.GameStateSet.GameStateDefeat, false);
        }

        private void InitDeckOfCards(GameSetupData gameSetupData)
        {
            // The dungeon deck is built from the setup source with the configured card count. The
            // player deck is built from the player instance's own card set.
            _dungeonDeckManager.Initialize(gameSetupData.DungeonCardSetSource, gameSetupData.NumberOfDungeonCards);
            
            _playerDeckManager.Initialize(GlobalManager.GameContext.PlayerInstance.CardSet);
            // The hand is prepared only after the player deck has been initialized.
            _playerDeckManager.PrepareHand();
        }

        private void InitDungeon(GameSetupData gameSetupData)
        {
            GlobalManager.DungeonTileBuilder.SetTileset(gameSetupData.DungeonTileSet);
            _dungeonBoardManager.Initialize(gameSetupData.DungeonSource);
        }

        public void InitGameObjectives(GameSetupData gameSetupData)
        {
            // Prepare runtime context
            GameObjectiveSetupData gameObjectiveSetupData = new GameObjectiveSetupData();
            // Objectives receive the board manager and the current dungeon level, so a new floor
            // gets a new setup.
            gameObjectiveSetupData.DungeonBoardManager = _dungeonBoardManager;
            gameObjectiveSetupData.DungeonLevel = GlobalManager.GameContext.DungeonLevel;
            // The list is set and then set up with the same context object; SetupObjectives
            // depends on SetObjectiveList running first.
            _gameObjectiveSystem.SetObjectiveList(gameSetupData.GameObjectiveList, gameObjectiveSetupData);
            
            _gameObjectiveSystem.SetupObjectives(gameObjectiveSetupData);
        }
        
        public void InitSuccessConditions(GameSetupData gameSetupData)
        {
            GameObjectiveSetupData setupData = new GameObjectiveSetupData();
            setupData.DungeonBoardManager = _dungeonBoardManager;
            setupData.DungeonLevel = GlobalManager.GameContext.DungeonLevel;
            
            // Takes the objective list as well as the success conditions, with its own fresh setup
            // context.
            _gameObjectiveSystem.SetSuccessConditionList(gameSetupData.SuccessConditionList, gameSetupData.GameObjectiveList, setupData);
        }
        
        private void InitStates(GameSetupData gameSetupData)
        {
            // Used only by StartGame. A restored run sets its starting state through
            // StartRestoredGame.
            _gameStateController.SetStartingState(gameSetupData.GameStateSet.GameStateSetup);
        }
    }
}
