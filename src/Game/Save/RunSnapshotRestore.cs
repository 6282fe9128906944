using Buffs;
using Buffs.BuffBehaviours;
using UnityEngine;

namespace Game.Save
{
    public static class RunSnapshotRestore
    {
        // Applies a run snapshot in place of the normal "reset" path.
        // Everything that should be derived (resources, stats, objectives,
        // exploration state) is recomputed here rather than snapshotted.
        public static void Restore(RunSnapshot snapshot, GameSetupData setupData)
        {
            // Without SuppressAudioDuringRestore the argument's music plays
            // over the restored board until the end-turn state next sets it.
            if (Managers.GlobalManager.RunSnapshotService != null)
            {
                // Must come first, since the later restore steps can start sounds.
                Managers.GlobalManager.RunSnapshotService.SuppressAudioDuringRestore();
            }

            // Context comes before the ledger because RestoredTurn reads the turn number set here.
            RestoreContext(snapshot.Context, setupData);

            // Before dungeon restore: stateOnEnter EncounterTileTraveled reads
            // the ledger to decide initial tile state.
            Managers.GlobalManager.GameContext.EncounterSpawnLedger
                .ApplySnapshot(snapshot.EncounterSpawns, RestoredTurn(snapshot.Context));

            RestorePlayer(snapshot.Player);
            // The player is restored before the dungeon, presumably so tile entry logic sees the
            // restored hero.
            Managers.GlobalManager.GameManager.RestoreDungeon(snapshot.Board);
            Managers.GlobalManager.DungeonDeckManager.RestoreFromSnapshot(snapshot.Decks);
            // Dungeon deck goes first; both managers read the same Decks snapshot.
            Managers.GlobalManager.PlayerDeckManager.RestoreFromSnapshot(snapshot.Decks);

            // Objectives and metrics must be rebuilt only after tiles and
            // encounters exist, otherwise GetKilledObjectiveCount finds no
            // monsters and every Kill objective resolves to "all killed".
            Managers.GlobalManager.GameManager.InitGameObjectives(setupData);
            Managers.GlobalManager.GameObjectiveSystem.ApplySnapshot(snapshot.Objectives);
            // Each Init call is paired with its Apply so the fresh instances from setup data
            // receive the saved state.
            Managers.GlobalManager.GameManager.InitSuccessConditions(setupData);
            Managers.GlobalManager.GameObjectiveSystem.ApplySuccessConditionSnapshot(snapshot.SuccessConditions);
            Managers.GlobalManager.GameMetricsCollector.ApplySnapshot(snapshot.Metrics);

            Debug.Log(
                $"RUN_SNAPSHOT_RESTORE : Restored run at dungeon level {snapshot.Context.DungeonLevel}, " +
                $"turn {snapshot.Context.GameTurnNumber}, {snapshot.Board.Tiles.Count} tiles");
        }

        // A snapshot taken while the dungeon card was flipped has not seen
        // the flipped card commit, so the resumed level must re-trigger it.
        private static int RestoredTurn(RunContextSnapshot context)
        {
            // Example: a save at turn 7 resumes the ledger at turn 7 when mid-turn, and at 8
            // otherwise.
            return context.ResumeMidTurn ? context.GameTurnNumber : context.GameTurnNumber + 1;
        }

        private static void RestoreContext(RunContextSnapshot context, GameSetupData setupData)
        {
            GameContext gameContext = Managers.GlobalManager.GameContext;

            gameContext.SetGameMode(context.GameMode);
            gameContext.SetCurrentDungeonTag(setupData.DungeonSetupTag);
            gameContext.SetDungeonLevel(context.DungeonLevel);
            gameContext.SetDungeonShiftCount(context.DungeonShiftCount);
            gameContext.SetGameTurnNumber(context.GameTurnNumber);
            gameContext.SetLevelTurnNumber(context.LevelTurnNumber);

            Managers.GlobalManager.ExperienceManager.SetGameMode(context.GameMode);
        }

        private static void RestorePlayer(PlayerSnapshot playerSnapshot)
        {
            Player.PlayerInstance playerInstance = Managers.GlobalManager.GameContext.PlayerInstance;

            playerInstance.ApplySnapshot(playerSnapshot);

            // A hero without a BuffManager keeps its stats and skips buff restore entirely.
            if (!playerInstance.TryGetComponent(out BuffManager buffManager))
            {
                return;
            }

            // Cleared first so the buffs set up during load are not stacked on top of the saved
            // ones.
            buffManager.ClearAllBuffs();

            RunContentRegistry registry = Managers.GlobalManager.RunContentRegistry;
            foreach (BuffSnapshot buffSnapshot in playerSnapshot.Buffs)
            {
                if (!registry.TryResolveBuff(buffSnapshot.BuffPrefabKey, out GameObject buffPrefab))
                {
                    Debug.LogError($"RUN_SNAPSHOT_RESTORE : Cannot restore buff '{buffSnapshot.BuffPrefabKey}'");
                    continue;
                }

                // A prefab without BuffBehaviour is skipped silently, unlike a missing key, which
                // is logged.
                if (!buffPrefab.TryGetComponent(out BuffBehaviour buffBehaviour))
                {
                    continue;
                }

                buffManager.RestoreBuff(buffBehaviour, buffSnapshot);
            }
        }
    }
}
