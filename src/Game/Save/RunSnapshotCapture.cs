/*
 * Builds a RunSnapshot from the live run by reading the global managers, and returns null if no
 * game setup data is loaded. Capture stamps the setup's tag and versions, then fills context,
 * board, player, decks, objectives, success conditions, metrics, telemetry and encounter spawns,
 * handing most sections to the owning systems' own CaptureSnapshot methods. The board is read by
 * walking the dungeon grid and then the wall grid. The midTurn flag is used twice, for the
 * flipped-card fields in the deck capture and for ResumeMidTurn on the context, so both always
 * agree.
 */
using Dungeon;
using Helpers;
using System;
using System.Collections.Generic;
using Telemetry;
using UnityEngine;

namespace Game.Save
{
    public static class RunSnapshotCapture
    {
        // Autosave runs at StateStartDungeonTurn, so the current phase is
        // the phase whose effects are about to be applied.
        // midTurn: the dungeon card is flipped but its encounters have not
        // resolved yet, so GameTurnNumber has not been incremented.
        public static RunSnapshot Capture(bool midTurn = false)
        {
            GameContext gameContext = Managers.GlobalManager.GameContext;
            GameSetupData setupData = Managers.GlobalManager.GameManager.CurrentGameSetupData;
            // Without setup data there is no dungeon tag or version to stamp, so capture stops
            // here and callers must handle a null snapshot.
            if (setupData == null)
            {
                Debug.LogWarning("RUN_SNAPSHOT_CAPTURE : No GameSetupData - cannot capture");
                return null;
            }

            // The tag and both version numbers identify the setup and dungeon source the snapshot
            // was taken against.
            RunSnapshot runSnapshot = new RunSnapshot();
            runSnapshot.DungeonSetupTag = setupData.DungeonSetupTag;
            runSnapshot.DungeonSourceVersion = setupData.DungeonSource.Version;
            runSnapshot.GameSetupDataVersion = setupData.Version;
            runSnapshot.MaxFloor = setupData.LastFloor;

            runSnapshot.Context = CaptureContext(gameContext);
            runSnapshot.Board = CaptureBoard();
            runSnapshot.Player = gameContext.PlayerInstance.CaptureSnapshot();
            runSnapshot.Decks = CaptureDecks(midTurn);
            runSnapshot.Objectives = Managers.GlobalManager.GameObjectiveSystem.CaptureSnapshot();
            runSnapshot.SuccessConditions = Managers.GlobalManager.GameObjectiveSystem.CaptureSuccessConditionSnapshot();
            runSnapshot.Metrics = Managers.GlobalManager.GameMetricsCollector.CaptureSnapshot();
            runSnapshot.Telemetry = CaptureTelemetry();
            runSnapshot.EncounterSpawns = gameContext.EncounterSpawnLedger.CaptureSnapshot();
            // Set after CaptureContext because that method does not take the flag; it is the same
            // midTurn value that gates the flipped-card fields in CaptureDecks.
            runSnapshot.Context.ResumeMidTurn = midTurn;

            return runSnapshot;
        }

        // The collector's RUN segment already carries the per-card tallies;
        // here they ride as plain snapshot fields so the save file and the
        // in-memory state the save came from agree exactly.
        private static RunTelemetrySnapshot CaptureTelemetry()
        {
            RunTelemetryCollector telemetry = RunTelemetryCollector.Current;
            // With no current collector an empty telemetry snapshot is stored instead of null, so
            // RunId is empty and every counter is zero.
            return telemetry != null ? telemetry.CaptureSnapshot() : new RunTelemetrySnapshot();
        }

        private static RunContextSnapshot CaptureContext(GameContext gameContext)
        {
            // Experience comes from the experience manager, not the game context. ResumeMidTurn is
            // left false here and set by the caller.
            return new RunContextSnapshot
            {
                GameMode = gameContext.GameMode,
                GamePhase = gameContext.GamePhaseEnum,
                SelectedHeroId = gameContext.SelectedHeroId,
                DungeonLevel = gameContext.DungeonLevel,
                DungeonShiftCount = gameContext.DungeonShiftCount,
                GameTurnNumber = gameContext.GameTurnNumber,
                LevelTurnNumber = gameContext.LevelTurnNumber,
                NewRoomsExploredInThisTurn = gameContext.NewRoomsExploredInThisTurn,
                NewTileExploredInThisTurn = gameContext.NewTileExploredInThisTurn,
                ExplorationActionPointsGainedThisTurn = gameContext.ExplorationActionPointsGainedThisTurn,
                NewRoomsUsedByActionPointGain = gameContext.NewRoomsUsedByActionPointGain,
                NewTilesUsedByActionPointGain = gameContext.NewTilesUsedByActionPointGain,
                SessionExperienceGained = Managers.GlobalManager.ExperienceManager.SessionExperienceGained,
                PrestigeLevelAtStart = gameContext.RunPrestigeLevel,
            };
        }

        private static BoardSnapshot CaptureBoard()
        {
            DungeonBoardController boardController = Managers.GlobalManager.DungeonBoardController;
            RunContentRegistry registry = Managers.GlobalManager.RunContentRegistry;
            DungeonGrid dungeonGrid = boardController.DungeonGrid;

            // The grid size comes from the board controller, but the loops below use DungeonGrid's
            // own Width and Height.
            BoardSnapshot boardSnapshot = new BoardSnapshot
            {
                GridSizeX = boardController.GridSizeX,
                GridSizeY = boardController.GridSizeY,
                ExitPathCheckRetired = boardController.ExitPathCheckRetired,
            };

            for (int x = 0; x < dungeonGrid.Width; x++)
            {
                for (int y = 0; y < dungeonGrid.Height; y++)
                {
                    DungeonTiles.DungeonTileController tileController = dungeonGrid[x, y];
                    // Empty cells and external walls are never recorded as tiles.
                    if (tileController == null || tileController.IsExternalWall)
                    {
                        continue;
                    }

                    // A tile whose id cannot be resolved is left out of Tiles. The snapshot is
                    // still produced, with that tile missing, and the error is logged.
                    if (!TryResolveTileKey(registry, tileController, out GameObject tilePrefab))
                    {
                        continue;
                    }

                    // The structure hash is computed from the prefab the registry resolved, not
                    // from the scene instance.
                    boardSnapshot.Tiles.Add(
                        tileController.CaptureSnapshot(tileController.SnapshotId, RunContentStructureHash.Compute(tilePrefab)));
                }
            }

            // Walls go into their own list after all tiles. Without a wall grid the list stays
            // empty.
            CaptureGridWalls(boardController, boardSnapshot);
            return boardSnapshot;
        }

        // Returns the authored snapshot id when the tile's content is known
        // to the registry. An unresolvable tile is captured as an error
        // rather than defaulted: recording a fake prefab would restore a
        // tile that can never match the rebuilt dungeon deck.
        private static bool TryResolveTileKey(RunContentRegistry registry, DungeonTiles.DungeonTileController tileController, out GameObject tilePrefab)
        {
            // The out value is cleared first, so both false returns leave tilePrefab null.
            tilePrefab = null;

            string key = tileController.SnapshotId;
            // A missing id fails before any registry lookup.
            if (string.IsNullOrEmpty(key))
            {
                Debug.LogError(
                    $"RUN_SNAPSHOT_CAPTURE : Tile '{tileController.gameObject.name}' at " +
                    $"{tileController.Position.x},{tileController.Position.y} has no snapshot id - the run will " +
                    "not be resumable. Run Tools/Claude/Run Snapshot/Assign Tile Snapshot Ids.");
                return false;
            }

            // On success the registry has filled tilePrefab, which the caller hashes.
            if (registry.TryResolveTile(key, out tilePrefab))
            {
                return true;
            }

            Debug.LogError(
                $"RUN_SNAPSHOT_CAPTURE : Tile '{tileController.gameObject.name}' (id '{key}') at " +
                $"{tileController.Position.x},{tileController.Position.y} is not in the content registry - the " +
                "run will not be resumable. Re-run Tools/Claude/Run Snapshot/Populate Content Registry.");
            return false;
        }

        private static void CaptureGridWalls(DungeonBoardController boardController, BoardSnapshot boardSnapshot)
        {
            GameObjectGrid wallGrid = boardController.WallGrid;
            // With no wall grid, GridWalls stays an empty list and is not null.
            if (wallGrid == null)
            {
                return;
            }

            for (int x = 0; x < wallGrid.Width; x++)
            {
                for (int y = 0; y < wallGrid.Height; y++)
                {
                    GameObject wall = wallGrid[x, y];
                    if (wall == null)
                    {
                        continue;
                    }

                    // Each wall keeps only its grid cell and its yaw around Y, converted to a
                    // rotation enum. Its world position is not saved.
                    boardSnapshot.GridWalls.Add(new GridWallSnapshot
                    {
                        X = x,
                        Y = y,
                        Rotation = ConversionHelper.EulerianDegreesToRotationEnum(wall.transform.localRotation.eulerAngles.y),
                    });
                }
            }
        }

        // 16 profession cards and 7 the player bought. Local rather than
        // read off PlayerDeckObjective so leftover dev builds that never
        // ran Set Player Deck Objective cannot bury it under 23+ entries.
        private static List<Enums.CardId> CapturePlayerDeckSource()
        {
            // The card set is read from the player instance that Capture stored separately, so
            // both sections describe the same hero.
            DecksOfCards.CardIdSet cardSet = Managers.GlobalManager.GameContext.PlayerInstance.CardSet;
            // A missing set or list gives an empty list, never null. Otherwise the list is copied,
            // so later deck changes cannot alter the snapshot.
            return (cardSet == null || cardSet.CardIdList == null)
                ? new List<Enums.CardId>()
                : new List<Enums.CardId>(cardSet.CardIdList);
        }

        private static DeckSnapshot CaptureDecks(bool midTurn)
        {
            DecksOfCards.PlayerDeckManager playerDeckManager = Managers.GlobalManager.PlayerDeckManager;
            DecksOfCards.DungeonDeckManager dungeonDeckManager = Managers.GlobalManager.DungeonDeckManager;

            // Dungeon keys and player deck order are stored as the managers return them.
            // DeckSnapshot documents both as top first.
            DeckSnapshot deckSnapshot = new DeckSnapshot
            {
                DungeonDeckKeys = dungeonDeckManager.GetDeckCardKeys(),
                PlayerDeckOrder = playerDeckManager.GetDeckCardIds(),
                PlayerDeckSource = CapturePlayerDeckSource(),
                Hand = playerDeckManager.GetHandCardIds(),
                CardsFlippedDuringThisLevel = playerDeckManager.GetCardsFlippedDuringThisLevel(),
            };

            // Only meaningful when this snapshot was taken mid-turn: outside
            // the flip the field is whatever the previous turn left behind.
            if (midTurn
                && dungeonDeckManager.FlippedCardDefinition != null
                && Managers.GlobalManager.RunContentRegistry.TryGetKey(dungeonDeckManager.FlippedCardDefinition.gameObject, out string flippedKey))
            {
                deckSnapshot.FlippedDungeonCardKey = flippedKey;
                // The key and the encounters are set together, so a restore never sees one without
                // the other.
                deckSnapshot.FlippedCardEncounters = dungeonDeckManager.CaptureFlippedCardEncounters();
            }

            return deckSnapshot;
        }
    }
}
