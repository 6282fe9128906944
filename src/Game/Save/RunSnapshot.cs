/*
 * Defines the serializable data of a saved run: version numbers and identifying metadata, followed
 * by sub-snapshots for context, board, player, decks, objectives, success conditions, metrics,
 * telemetry and the encounter spawn ledger. Every sub-snapshot and list field starts as an empty
 * instance, so a freshly constructed snapshot has none of them null.
 */
using System.Collections.Generic;
using DG.Tweening;
using Encounters;
using Enums;
using Game.States;
using GameRules;
using Managers;
using UnityEngine;

namespace Game.Save
{
    [System.Serializable]
    public class RunSnapshot
    {
        public int VersionMajor;
        public int VersionMinor;

        //Identifying metadata.
        public string DungeonSetupTag;
        public int DungeonSourceVersion;
        public int GameSetupDataVersion;

        public int MaxFloor;

        public string TestSnapshotName;

        //Unix epoch seconds (UTC).
        public long CapturedAtUnixSeconds;

        public RunContextSnapshot Context = new RunContextSnapshot();
        public BoardSnapshot Board = new BoardSnapshot();
        public PlayerSnapshot Player = new PlayerSnapshot();
        public DeckSnapshot Decks = new DeckSnapshot();

        public List<ObjectiveSnapshot> Objectives = new List<ObjectiveSnapshot>();
        public List<ObjectiveSnapshot> SuccessConditions = new List<ObjectiveSnapshot>();
        public MetricsSnapshot Metrics = new MetricsSnapshot();
        public RunTelemetrySnapshot Telemetry = new RunTelemetrySnapshot();
        public EncounterSpawnLedgerSnapshot EncounterSpawns = new EncounterSpawnLedgerSnapshot();
    }

    [System.Serializable]
    public class EncounterSpawnLedgerSnapshot
    {
        public bool Recorded;

        public int OriginTurn;

        /// <summary>
        /// Starts empty rather than null, so readers can iterate it without a null check.
        /// </summary>
        public List<EncounterSpawnEntry> Entries = new List<EncounterSpawnEntry>();
    }

    [System.Serializable]
    public class EncounterSpawnEntry
    {
        public GameEntityId EntityId;
        public int FloorCount;
        public int RunCount;
        public int LastSpawnTurn;
    }
}
