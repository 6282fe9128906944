using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using Managers;
using Helpers;
using UnityEngine.SceneManagement;
using Events;
using Utils;
using GameEntities;
using Encounters;
using Campaigns;
using Game.Objective;

namespace Game.Save
{
    // Manages the persistent in-flight-run snapshot: capture (reads the run and writes it), validate
    // (content version + content-resolvable, against a snapshot on disk), and wipe.
    public class RunSnapshotService : MonoBehaviour
    {
        // One snapshot per run, keyed by the dungeon's content key (GameSetupData.DungeonSetupTag).
        private const string SnapshotFilePrefix = "runSnapshot_";

        // DebugFixtures keep their own set of files, apart from the run's
        private const string TestSnapshotFilePrefix = "runSnapshotTest_";

        /// <summary>
        /// Only the major version gates loading; a snapshot whose major differs is discarded. The
        /// minor version is stamped on each save but is never compared here.
        /// </summary>
        [SerializeField] private int _currentMajorVersion = 1;
        [SerializeField] private int _currentMinorVersion;

        /// <summary>
        /// The most recent snapshot passed to Save. PersistLastCaptured rewrites it when a live
        /// capture is not possible, so Delete and DeleteAll must clear it, or a removed file could
        /// be written back.
        /// </summary>
        private RunSnapshot _lastCaptured;
        /// <summary>
        /// Per-tag result of TryLoadValid. A stored null means "checked and not resumable", so a
        /// missing key and a null value mean different things. Save, Delete and DeleteAll drop
        /// entries so the next query reads the file again.
        /// </summary>
        private readonly Dictionary<string, RunSnapshot> _validationCache = new Dictionary<string, RunSnapshot>();

        public int CurrentMajorVersion => _currentMajorVersion;

        // Snapshots live in the open campaign's folder. The hash in the name is what tells two different
        // dungeons apart; FileSafe cannot, since only characters that are neither letters, digits,
        // '-' nor '_' get replaced, so distinct tags like "A/B" and "A.B" sanitize to the same string.
        public static string SnapshotFileName(string dungeonSetupTag) => InCampaign($"{SnapshotFilePrefix}{FileSafe(dungeonSetupTag)}_{StableHash(dungeonSetupTag):x8}.json");
        private static bool HasCampaign => CampaignSession.IsOpen;
        /// <summary>
        /// Null when no campaign is open. Every public entry point checks HasCampaign first, so no
        /// path is built without a folder.
        /// </summary>
        private static string InCampaign(string bareName) => HasCampaign ? $"{CampaignSession.CurrentFolder}/{bareName}" : null;
        private static string CampaignFolderFullPath => FileManager.FullPath(CampaignSession.CurrentFolder);

        private static string FileSafe(string value)
        {
            // Throws on a null value. SnapshotFileName passes the tag straight through, unlike the
            // two test-name helpers, which map null to empty first.
            var sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                // One character in, one character out, so the output length equals the input
                // length. For example "A/B" and "A.B" both become "A_B".
                sb.Append(char.IsLetterOrDigit(c) || c == '-' || c == '_' ? c : '_');
            }
            return sb.ToString();
        }

        // FileSafe maps every unfamiliar character to '_', so two names differing only in such
        // characters share a sanitized form; the name's stable hash, always embedded in the file name,
        // keeps such fixtures from overwriting one another
        public static string TestSnapshotFileName(string dungeonSetupTag, string name)
        {
            // A null name is treated as empty, so it gets the hash of an empty string rather than
            // throwing in FileSafe or StableHash.
            name ??= string.Empty;
            return InCampaign($"{TestSnapshotFilePrefixFor(dungeonSetupTag)}{FileSafe(name)}_{StableHash(name):x8}.json");
        }

        // The per-dungeon prefix its fixtures are listed under - includes the base tag's stable hash,
        // not just its sanitized form
        public static string TestSnapshotFilePrefixFor(string dungeonSetupTag)
        {
            dungeonSetupTag ??= string.Empty;
            // The trailing '_' ends the prefix, so this prefix cannot also match a longer tag
            // whose sanitized form and hash happen to start with the same characters.
            return $"{TestSnapshotFilePrefix}{FileSafe(dungeonSetupTag)}_{StableHash(dungeonSetupTag):x8}_";
        }

        // FNV-1a rather than String.GetHashCode, whose value may differ between
        // .NET/IL2CPP versions and platforms - this name is the file's on-disk identity, so it must
        // stay deterministic
        private static uint StableHash(string value)
        {
            const uint fnvOffsetBasis = 2166136261;
            const uint fnvPrime = 16777619;
            uint hash = fnvOffsetBasis;
            foreach (char ch in value)
            {
                // Hashes UTF-16 code units one at a time, not bytes, so the value differs from
                // FNV-1a over the UTF-8 bytes of the same text.
                hash ^= ch;
                // Uint multiplication wraps modulo 2^32 in the default unchecked context, which
                // the algorithm relies on.
                hash *= fnvPrime;
            }
            return hash;
        }

        // Pauses the AudioListener while a restore replays the run, and releases it a couple of
        // frames later once the restore burst is done.
        public void SuppressAudioDuringRestore()
        {
            if (!Application.isPlaying) return;
            AudioListener.pause = true;
            // Cancels any pending release first, so a second restore inside the two-frame window
            // restarts the countdown instead of unmuting halfway. Stopping by name only works
            // because the coroutine was started by name.
            StopCoroutine(nameof(ReleaseAudioAfterRestore));
            StartCoroutine(nameof(ReleaseAudioAfterRestore));
        }

        private IEnumerator ReleaseAudioAfterRestore()
        {
            yield return null;
            yield return null; // two frames so deferrals queued a frame behind still happen under the mute
            AudioListener.pause = false;
        }

        public void Save(RunSnapshot snapshot)
        {
            // A snapshot with no tag has nowhere to go, because the file name is derived from the
            // tag.
            if (snapshot == null || string.IsNullOrEmpty(snapshot.DungeonSetupTag) || !HasCampaign) return;

            // Stamped here rather than at the capture entry point, so every saved snapshot carries
            // the current version
            snapshot.VersionMajor = _currentMajorVersion;
            snapshot.VersionMinor = _currentMinorVersion;

            // Stored by reference, not copied. Later changes to the same object would show up in
            // PersistLastCaptured.
            _lastCaptured = snapshot;
            // Drops the cached verdict, since the file is about to change. The next TryLoadValid
            // parses and resolves the new file again.
            _validationCache.Remove(snapshot.DungeonSetupTag);

            // Deliberately no Debug.Log here - Save fires on every turn boundary, so logging it
            // would flood the console
            FileManager.WriteToFile(SnapshotFileName(snapshot.DungeonSetupTag), JsonUtility.ToJson(snapshot, true));
        }

        /// <summary>
        /// Only checks that the file is present. It says nothing about whether the snapshot would
        /// still load; TryLoadValid answers that.
        /// </summary>
        public bool Exists(string dungeonSetupTag) => !string.IsNullOrEmpty(dungeonSetupTag) && HasCampaign && FileManager.Exists(SnapshotFileName(dungeonSetupTag));

        public void Delete(string dungeonSetupTag)
        {
            if (string.IsNullOrEmpty(dungeonSetupTag) || !HasCampaign) return;

            _validationCache.Remove(dungeonSetupTag);
            if (_lastCaptured != null && _lastCaptured.DungeonSetupTag == dungeonSetupTag) _lastCaptured = null;

            var fileName = SnapshotFileName(dungeonSetupTag);
            if (FileManager.Exists(fileName))
            {
                FileManager.Delete(fileName);
                Debug.Log($"RUN_SNAPSHOT : Snapshot deleted for {dungeonSetupTag}");
            }

            // Runs even when no file existed, so gear ownership is released for the tag either
            // way.
            ReleaseGearOf(dungeonSetupTag);
        }

        // Clears out every run and test snapshot file in the campaign folder, not just the one the
        // current configuration happens to resolve.
        public void DeleteAll()
        {
            if (!HasCampaign) return;
            _validationCache.Clear();
            _lastCaptured = null; // from an earlier run - must not resurrect a file this wipe removed

            // The patterns use only the fixed prefixes, so they catch files whose tags no current
            // configuration would produce.
            var (runDeleted, runFailed) = DeleteAllMatching(SnapshotFilePrefix + "*.json");
            var (testDeleted, testFailed) = DeleteAllMatching(TestSnapshotFilePrefix + "*.json");
            Debug.Log($"RUN_SNAPSHOT : Wiped all snapshots (runs: {runDeleted} deleted, {runFailed} failed; " +
                      $"test fixtures: {testDeleted} deleted, {testFailed} failed)");

            var controller = ResolveGearInventoryController();
            if (controller != null) controller.ReleaseAllRuns();
        }

        // Enumerates the campaign folder's full platform path; each match is reduced to its file name
        // and scoped back to the campaign folder before it is deleted through FileManager.
        private static (int deleted, int failed) DeleteAllMatching(string searchPattern)
        {
            string[] files;
            try
            {
                var folder = CampaignFolderFullPath;
                // A folder that does not exist yet means nothing to wipe; this gives (0, 0)
                // without logging an error.
                files = System.IO.Directory.Exists(folder) ? System.IO.Directory.GetFiles(folder, searchPattern) : System.Array.Empty<string>();
            }
            catch (System.Exception e)
            {
                Debug.LogError($"RUN_SNAPSHOT : Failed to enumerate '{searchPattern}' for wipe-all: {e}");
                // An enumeration failure reports (0, 0), the same as an empty folder. Only the
                // error log tells the two cases apart.
                return (0, 0);
            }

            int deleted = 0, failed = 0;
            foreach (var path in files)
            {
                // Paths from GetFiles are absolute. Reducing each to its name and rescoping it to
                // the campaign folder sends the delete through FileManager the same way as every
                // other write.
                if (FileManager.Delete(InCampaign(System.IO.Path.GetFileName(path)))) deleted++;
                else failed++;
            }
            return (deleted, failed);
        }

        public bool HasResumableRun(string dungeonSetupTag, GameSetupData liveSetupData) => TryLoadValid(dungeonSetupTag, liveSetupData, out _);

        // Heavier than Exists - parses and content-resolves the file. An invalid snapshot is deleted
        // as a side effect (see DiscardInvalid), so calling this is never a free query. Results are
        // cached per dungeon tag.
        public bool TryLoadValid(string dungeonSetupTag, GameSetupData liveSetupData, out RunSnapshot snapshot)
        {
            snapshot = null;
            if (string.IsNullOrEmpty(dungeonSetupTag) || !HasCampaign) return false;

            // A cached null returns false at once, without reading the disk again.
            if (_validationCache.TryGetValue(dungeonSetupTag, out var cached)) { snapshot = cached; return snapshot != null; }

            // Null is stored before validating, so a failed or discarded check stays cached as
            // "not resumable". It is replaced only when the check succeeds.
            _validationCache[dungeonSetupTag] = null;
            if (!TryLoadValidFile(SnapshotFileName(dungeonSetupTag), dungeonSetupTag, liveSetupData, reason => DiscardInvalid(dungeonSetupTag, reason), out var loaded)) return false;

            _validationCache[dungeonSetupTag] = loaded;
            snapshot = loaded;
            return true;
        }

        public bool TryLoadValidFile(string fileName, string dungeonSetupTag, GameSetupData liveSetupData, System.Action<string> discard, out RunSnapshot snapshot)
        {
            snapshot = null;
            // A missing or empty file is not discarded, just reported. Nothing is deleted and gear
            // is not released.
            if (!FileManager.LoadFromFile(fileName, out var json) || string.IsNullOrEmpty(json))
            {
                Debug.Log($"RUN_SNAPSHOT : No readable snapshot at '{fileName}' for {dungeonSetupTag}");
                return false;
            }

            RunSnapshot candidate;
            try
            {
                candidate = JsonUtility.FromJson<RunSnapshot>(json);
            }
            catch (System.Exception e)
            {
                discard($"snapshot could not be parsed ({e.Message})");
                return false;
            }

            if (candidate == null) { discard("snapshot deserialized to null"); return false; }
            // Checked before liveSetupData is looked at, so a snapshot from another major version
            // is discarded even when no setup data is passed in.
            if (candidate.VersionMajor != _currentMajorVersion)
            {
                discard($"major version {candidate.VersionMajor} != expected {_currentMajorVersion}");
                return false;
            }
            // With no live setup data, the file is discarded rather than kept for later. Callers
            // must pass the setup the run would resume under.
            if (liveSetupData == null) { discard("no live GameSetupData to check content version against"); return false; }

            if (candidate.DungeonSourceVersion != liveSetupData.DungeonSource.Version) { discard($"DungeonSource version {candidate.DungeonSourceVersion} != expected {liveSetupData.DungeonSource.Version}"); return false; }
            if (candidate.GameSetupDataVersion != liveSetupData.Version) { discard($"GameSetupData version {candidate.GameSetupDataVersion} != expected {liveSetupData.Version}"); return false; }
            if (candidate.MaxFloor != liveSetupData.LastFloor) { discard($"last floor {candidate.MaxFloor} != expected {liveSetupData.LastFloor}"); return false; }
            // Catches a file whose contents belong to another tag, even though its name hashes to
            // this tag.
            if (candidate.DungeonSetupTag != dungeonSetupTag) { discard($"snapshot is tagged '{candidate.DungeonSetupTag}'"); return false; }

            // Runs last, because it is the most expensive check: registry lookups plus a structure
            // hash for every tile.
            if (!ContentIsResolvable(candidate, out var resolveReason)) { discard(resolveReason); return false; }

            snapshot = candidate;
            return true;
        }

        // No instantiation happens here - only lookups and a structure-hash recomputation, so a
        // snapshot can be checked before the restore path runs
        private bool ContentIsResolvable(RunSnapshot snapshot, out string reason)
        {
            var registry = GlobalManager.RunContentRegistry;
            if (registry == null) { reason = "no RunContentRegistry is assigned on GlobalManager"; return false; }
            if (snapshot.Board == null) { reason = "snapshot has no board"; return false; }

            foreach (var tileSnapshot in snapshot.Board.Tiles)
            {
                if (!registry.TryResolveTile(tileSnapshot.PrefabKey, out var tilePrefab)) { reason = $"tile prefab '{tileSnapshot.PrefabKey}' does not resolve"; return false; }
                // A key that resolves is not enough. The tile prefab's structure must also match
                // what was captured, otherwise room data would be restored onto a different
                // layout.
                var expectedHash = RunContentStructureHash.Compute(tilePrefab);
                if (expectedHash != tileSnapshot.StructureHash) { reason = $"tile prefab '{tileSnapshot.PrefabKey}' changed since capture (structure hash {tileSnapshot.StructureHash} != {expectedHash})"; return false; }

                foreach (var roomSnapshot in tileSnapshot.Rooms)
                    if (!EncountersResolve(registry, roomSnapshot.Encounters, out reason)) return false;

                if (!DoorsResolve(registry, tileSnapshot.PreSpawnedDoors, out reason)) return false;
            }

            // The flipped card's encounters are only checked when a flipped-card key is present.
            if (snapshot.Decks != null && !string.IsNullOrEmpty(snapshot.Decks.FlippedDungeonCardKey))
            {
                if (!registry.TryResolveCardDefinition(snapshot.Decks.FlippedDungeonCardKey, out _)) { reason = $"flipped dungeon card '{snapshot.Decks.FlippedDungeonCardKey}' does not resolve"; return false; }
                if (snapshot.Decks.FlippedCardEncounters != null)
                {
                    foreach (var roomSnapshot in snapshot.Decks.FlippedCardEncounters.Rooms)
                        if (!EncountersResolve(registry, roomSnapshot.Encounters, out reason)) return false;

                    if (!DoorsResolve(registry, snapshot.Decks.FlippedCardEncounters.PreSpawnedDoors, out reason)) return false;
                }
            }

            if (snapshot.Player != null)
            {
                foreach (var buffSnapshot in snapshot.Player.Buffs)
                    if (!registry.TryResolveBuff(buffSnapshot.BuffPrefabKey, out _)) { reason = $"buff prefab '{buffSnapshot.BuffPrefabKey}' does not resolve"; return false; }
            }

            if (snapshot.Decks != null)
            {
                foreach (var cardKey in snapshot.Decks.DungeonDeckKeys)
                    if (!registry.TryResolveCardDefinition(cardKey, out _)) { reason = $"dungeon deck card '{cardKey}' does not resolve"; return false; }
            }

            reason = null;
            return true;
        }

        private static bool EncountersResolve(RunContentRegistry registry, List<EncounterSnapshot> encounters, out string reason)
        {
            foreach (var encounterSnapshot in encounters)
            {
                if (!registry.TryResolveEncounterController(encounterSnapshot.EncounterControllerKey, out _)) { reason = $"encounter controller '{encounterSnapshot.EncounterControllerKey}' does not resolve"; return false; }
                if (!registry.TryResolveEntity(encounterSnapshot.EntityKey, out _)) { reason = $"game entity '{encounterSnapshot.EntityKey}' does not resolve"; return false; }

                foreach (var buffSnapshot in encounterSnapshot.Buffs)
                    if (!registry.TryResolveBuff(buffSnapshot.BuffPrefabKey, out _)) { reason = $"encounter buff '{buffSnapshot.BuffPrefabKey}' does not resolve"; return false; }
            }

            reason = null;
            return true;
        }

        private static bool DoorsResolve(RunContentRegistry registry, List<PreSpawnedDoorSnapshot> doors, out string reason)
        {
            foreach (var doorSnapshot in doors)
                if (!EncountersResolve(registry, new List<EncounterSnapshot> { doorSnapshot.Encounter }, out reason)) return false;

            reason = null;
            return true;
        }

        private void DiscardInvalid(string dungeonSetupTag, string reason)
        {
            Debug.Log($"RUN_SNAPSHOT : Discarding snapshot for {dungeonSetupTag} - {reason}");
            // Deleted directly rather than via Delete() to avoid Delete()'s own _lastCaptured cleanup
            FileManager.Delete(SnapshotFileName(dungeonSetupTag));
            // Caches the failure so repeated queries return false at once instead of reading the
            // disk.
            _validationCache[dungeonSetupTag] = null;
            // A discarded snapshot also releases its gear ownership
            ReleaseGearOf(dungeonSetupTag);
        }

        // Intentional no-op when gear ownership tracking couldn't even be reached (e.g. no live
        // PlayerInstance) - there is no owned gear to release then
        private static void ReleaseGearOf(string dungeonSetupTag)
        {
            var controller = ResolveGearInventoryController();
            if (controller != null) controller.ReleaseRun(dungeonSetupTag);
        }

        private static Player.PlayerGearInventoryController ResolveGearInventoryController()
        {
            var context = GlobalManager.GameContext;
            var player = context != null ? context.PlayerInstance : null;
            return player != null ? player.GearInventoryController : null;
        }

        [UnityEngine.ContextMenu("Debug : Round-trip diff")]
        public void DebugRoundTripDiff()
        {
            if (!Application.isPlaying)
            {
                Debug.LogWarning("RUN_SNAPSHOT : Round-trip diff only works in play mode");
                return;
            }

            var setupData = GlobalManager.GameManager.CurrentGameSetupData;
            if (setupData == null || !GlobalManager.GameContext.GameIsInitialized)
            {
                Debug.LogWarning("RUN_SNAPSHOT : Round-trip diff needs a run in progress");
                return;
            }

            // Passes false here, while PersistOnShutdown passes true for its live capture.
            var before = RunSnapshotCapture.Capture(false);
            if (before == null) return;
            var beforeJson = JsonUtility.ToJson(before, true);

            // Restores the live run over itself. This is a diagnostic that changes the state of
            // the current run.
            RunSnapshotRestore.Restore(before, setupData);

            var after = RunSnapshotCapture.Capture(false);
            var afterJson = JsonUtility.ToJson(after, true);

            if (beforeJson == afterJson)
            {
                Debug.Log("RUN_SNAPSHOT : Round-trip diff clean - every captured field survived a restore");
                return;
            }

            CompareSection("Context", before.Context, after.Context);
            CompareSection("Board", before.Board, after.Board);
            CompareSection("Player", before.Player, after.Player);
            CompareSection("Decks", before.Decks, after.Decks);
            CompareSection("Metrics", before.Metrics, after.Metrics);
            // A bare List cannot be serialized as a top-level value by JsonUtility, so both lists
            // are wrapped in a [Serializable] class before comparing.
            CompareSection("Objectives", new ObjectiveListWrapper { Items = before.Objectives }, new ObjectiveListWrapper { Items = after.Objectives });
            CompareSection("SuccessConditions", new ObjectiveListWrapper { Items = before.SuccessConditions }, new ObjectiveListWrapper { Items = after.SuccessConditions });
            CompareSection("EncounterSpawns", before.EncounterSpawns, after.EncounterSpawns);
        }

        // JsonUtility has no Equals - serializing both sides to pretty JSON and comparing strings is
        // the only way at hand to tell two snapshot objects apart, at the cost of being coarser than
        // a real deep-equality walk would be
        private static void CompareSection(string sectionName, object before, object after)
        {
            // A null section becomes an empty string, so null on one side and an object on the
            // other shows up as a difference.
            var beforeJson = before == null ? "" : JsonUtility.ToJson(before, true);
            var afterJson = after == null ? "" : JsonUtility.ToJson(after, true);
            if (beforeJson == afterJson)
            {
                Debug.Log($"RUN_SNAPSHOT : [{sectionName}] survived the round trip");
                return;
            }

            ReportJsonDifferences(sectionName, beforeJson, afterJson);
        }

        // Line-by-line rather than a proper structural diff - good enough to point a debugger at the
        // field that went missing; a list that changed size shows up as line-count drift and an
        // offset tail below it, which is the accepted tradeoff for keeping this a rough diagnostic
        private static void ReportJsonDifferences(string sectionName, string beforeJson, string afterJson)
        {
            var beforeLines = beforeJson.Split('\n');
            var afterLines = afterJson.Split('\n');

            var sb = new StringBuilder();
            sb.AppendLine($"RUN_SNAPSHOT : [{sectionName}] lost state on restore.");
            if (beforeLines.Length != afterLines.Length)
                sb.AppendLine($"  line count {beforeLines.Length} -> {afterLines.Length} (a list changed size, so the " +
                              "line pairs below are offset from the first difference onward - fix that one first)");

            int shown = 0;
            // More lines are shown when the shapes line up, since offset pairs after a size change
            // carry little information
            int max = beforeLines.Length == afterLines.Length ? 40 : 8;
            var count = Mathf.Min(beforeLines.Length, afterLines.Length);
            for (int i = 0; i < count && shown < max; i++)
            {
                if (beforeLines[i] == afterLines[i]) continue;
                sb.AppendLine($"  line {i}: '{beforeLines[i].Trim()}' -> '{afterLines[i].Trim()}'");
                shown++;
            }
            // A diff with exactly max differences also prints "truncated", since the check is
            // shown >= max.
            if (shown >= max) sb.AppendLine("  ... truncated");
            Debug.LogError(sb.ToString());
        }

        // Pause (and mobile app-switch, which is reported through this same hook) persists the run
        // just like quitting does
        private void OnApplicationPause(bool paused)
        {
            // Only the pause transition persists; resuming writes nothing.
            if (paused) PersistOnShutdown();
        }

        private void OnApplicationQuit()
        {
            // Only quitting honours this flag; a pause still persists.
            if (Helpers.SystemConsoleState.SuppressShutdownWrites) return;
            PersistOnShutdown();
        }

        // The LIVE capture is only used when the run can safely be paused; otherwise the last
        // turn-boundary capture is written again rather than risking a partial capture.
        public void PersistOnShutdown()
        {
            if (!HasCampaign) return;

            if (LiveCaptureIsSafe())
            {
                var snapshot = RunSnapshotCapture.Capture(true);
                if (snapshot != null)
                {
                    // Goes through Save so the version stamp, _lastCaptured and the cache stay
                    // consistent.
                    Save(snapshot);
                    Debug.Log($"RUN_SNAPSHOT : Captured {snapshot.DungeonSetupTag} live on pause/quit");
                    return;
                }
            }

            // Also reached when a live capture was allowed but returned null.
            PersistLastCaptured();
        }

        private static bool LiveCaptureIsSafe() =>
            GlobalManager.Instance != null
            && GlobalManager.GameManager != null
            && GlobalManager.GameContext != null
            && GlobalManager.RunContentRegistry != null
            && GlobalManager.GameManager.CanPauseRun();

        // Re-persists the last capture as-is, writing directly rather than calling Save(last) again.
        public void PersistLastCaptured()
        {
            if (_lastCaptured == null || !HasCampaign) return;

            // Without an initialized game, the old capture is not written again.
            if (!GlobalManager.GameContext.GameIsInitialized) return;

            // Keeps the version numbers stamped when the snapshot was first saved.
            FileManager.WriteToFile(SnapshotFileName(_lastCaptured.DungeonSetupTag), JsonUtility.ToJson(_lastCaptured, true));
            Debug.Log($"RUN_SNAPSHOT : Re-persisted {_lastCaptured.DungeonSetupTag} from its turn boundary on pause/quit - the run was not settled enough to capture live");
        }

        [System.Serializable]
        private class ObjectiveListWrapper
        {
            public List<ObjectiveSnapshot> Items;
        }
    }
}
