using System;
using System.Collections.Generic;
using Tutorial;
using UnityEngine;
using Utils;

namespace Player
{
    /// <summary>
    /// On-disk shape of the account-level profile. Read and written by Unity's JsonUtility,
    /// so every member is a serializable field (no properties).
    /// </summary>
    [Serializable]
    public class PlayerProfileSave
    {
        // --- Version header ---

        /// <summary>Breaking change (save deleted). Mismatch resets the profile to defaults.</summary>
        public int VersionMajor;

        /// <summary>Field added. Read side reads older minors fine. Not checked on load.</summary>
        public int VersionMinor;

        // --- Account state ---

        /// <summary>Account-wide settings. Values are the settings' serialized (string) form, keyed by setting id.</summary>
        public List<SettingEntry> Settings;

        /// <summary>Tutorial Step IDs completed at the account level.</summary>
        public List<string> CompletedTutorialStepIds;

        /// <summary>Account-wide "stop showing me the tutorials".</summary>
        public bool SkipAllTutorials;

        /// <summary>Quest IDs toggled complete at the account level.</summary>
        public List<string> AccountWideQuests;

        /// <summary>Received purchases, by product id. Written, never read.</summary>
        public List<string> Purchases;

        /// <summary>
        /// The campaign whose saved settings, tutorial steps and quests were merged into this
        /// profile at the account layer (the pre-rework files play that role). Empty until the
        /// migration has run.
        /// </summary>
        public string MigratedLegacyCampaignId;
    }

    /// <summary>
    /// Account-level player profile (game concept I.A.8): one profile per save slot, so adding
    /// a slot gets a fresh profile automatically. Holds the progress that outlives a campaign:
    /// account-wide settings, completed Tutorial Steps and per-Step quests. Loaded at boot
    /// (ProfileLoader) once per launch; the slot id lives in SaveSettings.
    /// </summary>
    public class PlayerProfile
    {
        /// <summary>
        /// File name inside the slot's save area, as resolved by FileManager.
        /// </summary>
        public const string FileName = "profile.json";
        /// <summary>
        /// Raising the major version discards every existing profile on load; raising the minor
        /// version does not.
        /// </summary>
        public const int CurrentMajorVersion = 1;
        public const int CurrentMinorVersion = 0;

        private readonly Dictionary<string, string> _settings = new Dictionary<string, string>();
        private readonly HashSet<string> _completedTutorialStepIds = new HashSet<string>();
        private readonly HashSet<string> _accountWideQuests = new HashSet<string>();
        private readonly List<string> _purchases = new List<string>();
        private bool _skipAllTutorials;
        private string _migratedLegacyCampaignId;

        // Writes coalesce: scene-exit flushes SaveIfDirty instead of writing on every change.
        private bool _dirty;

        /// <summary>
        /// The slot's profile, set by ProfileLoader.LoadCurrent during the boot snapshot load.
        /// Reads raced against that load are a programming error - subscribe to OnLoaded.
        /// </summary>
        public static PlayerProfile Instance { get; private set; }

        // Static on purpose: the snapshot load resets every instance field of the object
        // (SaveSnapshot assigns a brand-new ContentSnapshot, whose values are field
        // initializers), so an instance event would be wiped mid-load.

        /// <summary>Fires each time a profile loads (snapshot load resets Instance):
        /// gameplay managers resync account-wide state here. Subscribe / unsubscribe explicitly.</summary>
        public static event Action OnLoaded;

        /// <summary>True once LoadCurrent has run for the active slot.</summary>
        public bool IsLoaded { get; private set; }

        /// <summary>
        /// One-run ledger: set by ProfileLoader with the campaign whose legacy files this
        /// profile absorbed, so the migration notice and its audit copy fire once.
        /// </summary>
        public string MigratedLegacyCampaignId => _migratedLegacyCampaignId;

        // --- Load / save ---

        /// <summary>Load the active slot's profile (defaults when the file is missing, unreadable or
        /// a version mismatch), make it the singleton and fire OnLoaded.</summary>
        public static PlayerProfile LoadCurrent()
        {
            // Instance is replaced and IsLoaded set before OnLoaded fires, so handlers read the
            // new profile.
            PlayerProfile profile = new PlayerProfile();
            profile.Load();
            Instance = profile;
            profile.IsLoaded = true;
            OnLoaded?.Invoke();
            return profile;
        }

        /// <summary>
        /// Read a slot's profile from disk without touching Instance or firing OnLoaded
        /// (the migration inspecting legacy account state for other slots).
        /// </summary>
        public static PlayerProfile ReadFromDisk()
        {
            PlayerProfile profile = new PlayerProfile();
            profile.Load();
            return profile;
        }

        private void Load()
        {
            // Any early return leaves the fresh defaults in place. IsLoaded is still set by
            // LoadCurrent.
            if (!FileManager.LoadFromFile(FileName, out string json) || string.IsNullOrWhiteSpace(json))
                return;

            PlayerProfileSave save;
            try
            {
                save = JsonUtility.FromJson<PlayerProfileSave>(json);
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"PLAYER_PROFILE : unreadable profile, using defaults ({ex.Message})");
                return;
            }

            if (save == null)
                return;

            if (save.VersionMajor != CurrentMajorVersion)
            {
                Debug.Log($"PLAYER_PROFILE : version mismatch (found major {save.VersionMajor}, expected {CurrentMajorVersion}). Using defaults.");
                return;
            }

            if (save.Settings != null)
                foreach (SettingEntry e in save.Settings)
                {
                    // Entries without a key or value are dropped, and the last duplicate key wins.
                    if (e != null && !string.IsNullOrEmpty(e.Key) && e.Value != null)
                        _settings[e.Key] = e.Value;
                }

            if (save.CompletedTutorialStepIds != null)
                foreach (string id in save.CompletedTutorialStepIds)
                {
                    if (!string.IsNullOrEmpty(id)) _completedTutorialStepIds.Add(id);
                }

            if (save.AccountWideQuests != null)
                foreach (string id in save.AccountWideQuests)
                {
                    if (!string.IsNullOrEmpty(id)) _accountWideQuests.Add(id);
                }

            // Purchases are copied as they are, with no null or duplicate filtering.
            if (save.Purchases != null) _purchases.AddRange(save.Purchases);

            _skipAllTutorials = save.SkipAllTutorials;
            // An empty string is read back as null, because JsonUtility writes a null string as
            // empty.
            _migratedLegacyCampaignId = string.IsNullOrEmpty(save.MigratedLegacyCampaignId)
                ? null : save.MigratedLegacyCampaignId;
        }

        /// <summary>
        /// Write the profile to disk; returns false on a write failure (logged by FileManager).
        /// The file is rewritten whole each time - single writer by design.
        /// </summary>
        public bool Save()
        {
            // The dirty flag is cleared only on a successful write, so a failed write is retried
            // by the next SaveIfDirty.
            PlayerProfileSave save = new PlayerProfileSave
            {
                VersionMajor = CurrentMajorVersion,
                VersionMinor = CurrentMinorVersion,
                Settings = new List<SettingEntry>(),
                CompletedTutorialStepIds = new List<string>(_completedTutorialStepIds),
                SkipAllTutorials = _skipAllTutorials,
                AccountWideQuests = new List<string>(_accountWideQuests),
                Purchases = new List<string>(_purchases),
                MigratedLegacyCampaignId = _migratedLegacyCampaignId
            };

            foreach (KeyValuePair<string, string> pair in _settings)
                save.Settings.Add(new SettingEntry { Key = pair.Key, Value = pair.Value });

            bool written = FileManager.WriteToFile(FileName, JsonUtility.ToJson(save, true));
            if (written) _dirty = false;
            return written;
        }

        /// <summary>Save only if something changed since the last write (the scene-exit flush).</summary>
        public void SaveIfDirty()
        {
            if (_dirty) Save();
        }

        /// <summary>A single change (quest graduation, skip flag, migration note): written straight
        /// away, matching the earlier per-change saves of that state.</summary>
        private void SaveChange()
        {
            _dirty = true;
            Save();
        }

        // --- Settings (serialized string value, setting id key) ---

        public string GetSetting(string key)
            => string.IsNullOrEmpty(key) || !_settings.TryGetValue(key, out string value) ? null : value;

        /// <summary>
        /// A null value removes the setting; the profile is marked dirty even if nothing changed.
        /// </summary>
        public void SetSetting(string key, string value)
        {
            if (string.IsNullOrEmpty(key)) return;
            if (value == null) _settings.Remove(key);
            else _settings[key] = value;
            _dirty = true;
        }

        // --- Account-wide tutorial state ---

        public IReadOnlyCollection<string> CompletedTutorialStepIds => _completedTutorialStepIds;

        public bool SkipAllTutorials => _skipAllTutorials;

        public bool IsTutorialStepCompleted(string stepId)
            => !string.IsNullOrEmpty(stepId) && _completedTutorialStepIds.Contains(stepId);

        /// <summary>Returns true when this call changed the state (new completion), so the dialog
        /// can fire OnTutorialCompleted exactly once. Written by the staged-save flow
        /// (SaveSnapshot.SetTutorialStepCompleted).</summary>
        public bool SetTutorialStepCompleted(string stepId)
        {
            // HashSet.Add returns false for a step that is already done, so a repeated completion
            // neither marks the profile dirty nor reports a change.
            if (string.IsNullOrEmpty(stepId) || !_completedTutorialStepIds.Add(stepId))
                return false;
            _dirty = true;
            return true;
        }

        /// <summary>Forget every completed Step (from-scratch rebuilds restart the first-run tour).</summary>
        public void ClearTutorialStepCompletions()
        {
            _completedTutorialStepIds.Clear();
            _dirty = true;
        }

        public void SetSkipAllTutorials(bool skip)
        {
            _skipAllTutorials = skip;
            _dirty = true;
        }

        // --- Account-wide quests ---

        public bool IsAccountWideQuestCompleted(string questId)
            => !string.IsNullOrEmpty(questId) && _accountWideQuests.Contains(questId);

        public void SetAccountWideQuestCompleted(string questId)
        {
            // Saved straight away only when the set actually changed.
            if (!string.IsNullOrEmpty(questId) && _accountWideQuests.Add(questId))
                SaveChange();
        }

        public void ClearAccountWideQuestCompleted(string questId)
        {
            if (!string.IsNullOrEmpty(questId) && _accountWideQuests.Remove(questId))
                SaveChange();
        }

        /// <summary>
        /// One-time absorb of a campaign's pre-rework account files (settings.json, tutorial.json,
        /// quests.json) at SaveSnapshot.MigrateLegacy. Non-destructive: settings only fill gaps,
        /// the skip flag is sticky, quest ids union.
        /// </summary>
        public void MergeLegacy(IEnumerable<SettingEntry> settings, IEnumerable<string> tutorialStepIds,
            bool skipAllTutorials, IEnumerable<string> accountWideQuests)
        {
            if (settings != null)
                foreach (SettingEntry e in settings)
                {
                    // Existing profile settings win over legacy ones. Example: a legacy volume
                    // entry is ignored if the profile already holds one.
                    if (e != null && !string.IsNullOrEmpty(e.Key) && e.Value != null
                        && !_settings.ContainsKey(e.Key)) _settings[e.Key] = e.Value;
                }
            if (tutorialStepIds != null)
                foreach (string id in tutorialStepIds)
                {
                    if (!string.IsNullOrEmpty(id)) _completedTutorialStepIds.Add(id);
                }
            if (accountWideQuests != null)
                foreach (string id in accountWideQuests)
                {
                    if (!string.IsNullOrEmpty(id)) _accountWideQuests.Add(id);
                }
            _skipAllTutorials |= skipAllTutorials; // account-wide skip is sticky
            _dirty = true; // staged until the caller's next flush, which also writes the ledger
        }

        /// <summary>Record the campaign whose legacy files were just absorbed (audit trail).</summary>
        public void SetMigratedLegacyCampaignId(string campaignId)
        {
            _migratedLegacyCampaignId = campaignId;
            _dirty = true; // staged until the caller's next flush
        }
    }

    /// <summary>A resource type paired with an amount, shown as an inspector-friendly list.</summary>
    [Serializable]
    public class ResourceAmount
    {
        [Tooltip("Tipo di risorsa")]
        public Enums.ResourceTypeEnum resourceType;

        [Tooltip("Quantità")]
        public int amount;
    }
}
