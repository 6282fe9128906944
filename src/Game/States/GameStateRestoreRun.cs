using Enums;
using Events;
using Game.Save;
using Managers;
using UnityEngine;

namespace Game.States
{
    /// <summary>
    /// Restores a saved run and routes into the card turn or the blocked exploration state.
    /// </summary>
    public class GameStateRestoreRun : GameState
    {
        private RunSnapshot _pendingSnapshot;

        public void SetPendingSnapshot(RunSnapshot snapshot) => _pendingSnapshot = snapshot;

        public override void OnEnterLogic()
        {
            // Without a snapshot it starts a fresh game instead, and OnExitLogic raises game start
            // for it.
            if (_pendingSnapshot == null)
            {
                Debug.LogError("GAME STATE RESTORE RUN : Entered with no snapshot - falling back to a new game");
                GlobalManager.GameManager.InitGame();
                return;
            }

            GlobalManager.GameManager.RestoreGame(_pendingSnapshot);

            //Every saved phase resumes into the card turn, except BLOCKED_EXPLORATION, which resumes into the blocked exploration state.
            if (_pendingSnapshot.Context.GamePhase != GamePhaseEnum.BLOCKED_EXPLORATION)
            {
                Debug.Log($"RESTORE : saved phase {_pendingSnapshot.Context.GamePhase} - resuming into DungeonCardTurn");
                return;
            }

            if (!TryGetBlockedExplorationState(out GameState blockedExplorationState))
            {
                // If the blocked state cannot be found, the run resumes in the card turn instead
                // of stopping.
                Debug.LogError("RESTORE : saved phase was BLOCKED_EXPLORATION but GameStateBlockedExploration could not be reached through GameStateSet.GameStateExploration - falling through to DungeonCardTurn.");
                return;
            }

            Debug.Log("RESTORE : saved phase was BLOCKED_EXPLORATION - resuming into BlockedExploration");
            RequestNextState(blockedExplorationState);
        }

        //The blocked state is reached through the exploration state of the current game state set.
        private static bool TryGetBlockedExplorationState(out GameState blockedExplorationState)
        {
            blockedExplorationState = null;
            GameStateSet gameStateSet = GlobalManager.GameManager.CurrentGameSetupData?.GameStateSet;
            if (gameStateSet == null || gameStateSet.GameStateExploration is not GameStateDungeonExploration dungeonExploration) return false;
            blockedExplorationState = dungeonExploration.BlockedExplorationState;
            return blockedExplorationState != null;
        }

        public override void OnExitLogic()
        {
            //Reproduces what GameStateSetup does on a fresh run, so every subscriber re-syncs with the restored dungeon/player state in a single pass.
            GameEventDispatcher.InvokeOnGameStart(default);

            //The OnGameStart subscribers reset their own state, so the snapshot's values are applied again afterwards.
            ReapplySnapshotStateResetByGameStart();

            // Cleared last because the reapply step reads it.
            _pendingSnapshot = null;
        }

        private void ReapplySnapshotStateResetByGameStart()
        {
            if (_pendingSnapshot == null) return;

            RunContextSnapshot context = _pendingSnapshot.Context;

            GlobalManager.GameContext.SetGameTurnNumber(context.GameTurnNumber);
            GlobalManager.GameContext.SetLevelTurnNumber(context.LevelTurnNumber);

            GlobalManager.BuffGlobalManager.RefreshDurationVisuals();
            Encounters.EncounterControllerSprout.RefreshAllVisuals();

            GlobalManager.GameMetricsCollector.ApplySnapshot(_pendingSnapshot.Metrics);
            GlobalManager.ExperienceManager.RestoreSessionExperience(context.SessionExperienceGained);

            Telemetry.RunTelemetryCollector telemetryCollector = Telemetry.RunTelemetryCollector.Current;
            if (telemetryCollector != null)
                telemetryCollector.ApplySnapshot(_pendingSnapshot.Telemetry);

            GlobalManager.GameContext.SetTurnExploration(context.NewRoomsExploredInThisTurn, context.NewTileExploredInThisTurn);

            GlobalManager.GameContext.SetExplorationActionPointGain(context.ExplorationActionPointsGainedThisTurn,
                                                                     context.NewRoomsUsedByActionPointGain,
                                                                     context.NewTilesUsedByActionPointGain);

            //A saved BLOCKED_EXPLORATION phase is routed to the blocked state in OnEnterLogic, so only the card turn resumes mid-turn.
            if (_nextState is GameStateDungeonCardTurn cardTurnState && context.ResumeMidTurn && context.GamePhase != GamePhaseEnum.BLOCKED_EXPLORATION)
                cardTurnState.PrepareMidTurnResume();
        }
    }
}
