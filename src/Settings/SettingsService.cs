using System;
using System.Collections.Generic;
using Helpers;
using Player;
using UI.Dialogs;
using Utils;
using UnityEngine;
using UnityEngine.Audio;

namespace Settings
{
    /// <summary>
    /// The one gate for all reads and writes of the settings.
    /// Reads check the stored value first (account-scoped keys through the
    /// profile, device-scoped keys through deviceSettings.json), then the live
    /// value where the key has one, then the default. A stored value the
    /// current build does not accept has every reader fall back to the
    /// default, with one warning per key.
    ///
    /// Changes on a tab that confirms its changes are staged until the tab's
    /// Accept; other changes are saved and applied at once.
    ///
    /// Display confirmation. Changing the window mode or the resolution
    /// applies the new display at once and opens the confirmation dialog; the
    /// new display is kept when the player keeps it and the previous one
    /// returns when the player reverts it.
    /// </summary>
    public class SettingsService : MonoBehaviour
    {
        /// <summary>
        /// Device-scoped values live in this file, separate from the account profile, so they stay
        /// with the machine whatever account is loaded.
        /// </summary>
        private const string DeviceFileName = "deviceSettings.json";
        /// <summary>
        /// Device writes are debounced: each save pushes the write this far into the future, so a
        /// dragged slider writes the file once after it settles.
        /// </summary>
        private const float DeviceWriteDelaySeconds = 0.5f;

        /// <summary>Time the new display waits for the confirmation dialog
        /// answer.</summary>
        public const float DisplayConfirmSeconds = 10f;

        private const string DisplayConfirmLabel = "ui_settings_display_keep_question";
        private const string DisplayConfirmKeepLabel = "ui_settings_display_keep";
        private const string DisplayConfirmRevertLabel = "ui_settings_display_revert";

        /// <summary>Raised with the key whenever the shown or effective value
        /// of a setting may have changed.</summary>
        public static event Action<string> OnSettingChanged;

        public static SettingsService Instance => _instance;
        public SettingsConfig Config => _config;
        /// <summary>The project audio mixer.</summary>
        public AudioMixer AudioMixer => _audioMixer;

        [SerializeField] private SettingsConfig _config;
        [SerializeField] private AudioMixer _audioMixer;

        /// <summary>
        /// Last loaded or set device values, keyed by catalog key; this map is the source the file
        /// is written from.
        /// </summary>
        private readonly Dictionary<string, string> _deviceValues = new Dictionary<string, string>();
        // The display change waiting for the confirmation answer: stored when
        // the player keeps it, dropped when the player reverts it.
        private readonly Dictionary<string, string> _pendingDisplayValues = new Dictionary<string, string>();
        // The changes of one tab waiting for its Accept.
        private readonly Dictionary<string, string> _stagedValues = new Dictionary<string, string>();
        /// <summary>
        /// Keys already warned about for an unaccepted stored value, so the warning is logged once
        /// per key and not on every read.
        /// </summary>
        private readonly HashSet<string> _reportedInvalidKeys = new HashSet<string>();
        private static SettingsService _instance;
        private bool _accountLoaded;
        private bool _started;
        /// <summary>
        /// Unscaled time when the device file is due to be written; a negative value means nothing
        /// is waiting.
        /// </summary>
        private float _deviceWriteDueTime = -1f;

        #region Unity hooks

        private void Awake()
        {
            // A second service neither replaces the instance nor loads the file; its later hooks
            // still run, but OnDestroy leaves the first instance in place.
            if (_instance != null && _instance != this)
            {
                Debug.LogError("SETTINGS : Multiple instances detected - this one is ignored.", this);
                return;
            }
            _instance = this;
            // Device values load in Awake so that reads made by other components before Start
            // already see the stored values.
            LoadDeviceValues();
        }

        private void OnEnable()
        {
            PlayerProfile.OnLoaded += OnAccountLoaded;
            // The account may have loaded while this component was disabled and unsubscribed; on
            // re-enable it is caught up. Before Start, Start does the catch-up.
            if (_started) CatchUpAccount();
        }

        private void OnDisable()
        {
            PlayerProfile.OnLoaded -= OnAccountLoaded;
        }

        private void Start()
        {
            // Set before the catch-up so that a later OnEnable knows Start has already run.
            _started = true;
            CatchUpAccount();
            // Only device keys are applied here. Account keys are applied by OnAccountLoaded once
            // the profile is ready.
            foreach (SettingDefinition definition in SettingsCatalog.All)
            {
                if (definition.Scope == SettingScope.DEVICE) ApplyLoaded(definition);
            }
        }

        private void Update()
        {
            // Uses unscaled time so that a paused or slowed timeScale does not hold back the
            // write.
            if (_deviceWriteDueTime >= 0f && Time.unscaledTime >= _deviceWriteDueTime) WriteDeviceValues();
        }

        private void OnApplicationFocus(bool hasFocus)
        {
            AudioVolumeSettings.SetFocused(hasFocus);
        }

        private void OnApplicationQuit()
        {
            // When shutdown writes are suppressed, a due device write is dropped rather than
            // flushed.
            if (SystemConsoleState.SuppressShutdownWrites) return;
            FlushDeviceValues();
        }

        private void OnApplicationPause(bool paused)
        {
            // Mobile platforms may kill a paused app without a quit callback, so a due write is
            // flushed on pause.
            if (paused) FlushDeviceValues();
        }

        private void OnDestroy()
        {
            // Only the registered instance clears the static, so destroying an ignored duplicate
            // leaves the live one reachable.
            if (_instance == this) _instance = null;
        }

        #endregion

        /// <summary>The effective, accepted value of a catalog key, normalized
        /// and defaulted; the player's staged changes are not reflected in it. An
        /// unknown key is reported and yields null.</summary>
        public static string Get(string key)
        {
            SettingDefinition definition = SettingsCatalog.Find(key);
            if (definition == null)
            {
                Debug.LogError($"SETTINGS : No option is declared with key '{key}'.");
                return null;
            }
            // Without a service, callers get the default; stored and live values are not
            // consulted.
            if (_instance == null) return definition.GetDefault();
            return _instance.GetValue(definition);
        }

        /// <summary>Get for switches.</summary>
        public static bool GetBool(string key) => SettingDefinition.ParseBool(Get(key));

        /// <summary>Accepted value of a slider key as a 0-1 factor.</summary>
        public static float GetFloat(string key) => SettingDefinition.ParseFloat(Get(key));

        /// <summary>The value a key shows: the player's staged change of the
        /// open tab when there is one, the effective value otherwise.</summary>
        public static string GetShown(string key)
        {
            // A staged value is returned as is, without catalog lookup. Stage only keeps values
            // that were normalized.
            if (_instance != null && _instance._stagedValues.TryGetValue(key, out string staged)) return staged;
            return Get(key);
        }

        /// <summary>Shown-value variant of GetBool, for initialising a tab's
        /// views.</summary>
        public static bool GetShownBool(string key) => SettingDefinition.ParseBool(GetShown(key));

        /// <summary>True when the key has a stored value.</summary>
        public static bool HasStoredValue(string key)
        {
            SettingDefinition definition = SettingsCatalog.Find(key);
            // A stored value counts even when it is one the build does not accept.
            return definition != null && _instance != null && _instance.ReadStored(definition) != null;
        }

        private string GetValue(SettingDefinition definition)
        {
            // While the display question waits, the value the player asked
            // for is the one in effect.
            if (_pendingDisplayValues.TryGetValue(definition.Key, out string pending)) return pending;

            // A stored value that is present but not accepted falls through to the default, not to
            // the live state; the live read below only runs when nothing is stored.
            string stored = ReadStored(definition);
            if (stored != null)
            {
                if (definition.TryNormalize(stored, out string accepted)) return accepted;
                if (_reportedInvalidKeys.Add(definition.Key))
                    Debug.LogWarning($"SETTINGS : Stored value '{stored}' for '{definition.Key}' is not accepted - using the default.");
            }
            // Without a stored value a key with a live state reads that state.
            if (stored == null && definition.ReadLive != null) return definition.ReadLive();
            return definition.GetDefault();
        }

        private string ReadStored(SettingDefinition definition)
        {
            if (definition.Scope == SettingScope.DEVICE)
            {
                return _deviceValues.TryGetValue(definition.Key, out string deviceValue) ? deviceValue : null;
            }
            // Account keys read as unset while there is no profile instance.
            PlayerProfile profile = GetAccountData();
            return profile != null ? profile.GetSetting(definition.Key) : null;
        }

        /// <summary>
        /// Write path for every caller that wants a key to take this value.
        /// On a tab that confirms its changes the value is only staged until
        /// the tab's Accept; display keys go through the confirmation;
        /// otherwise it is saved and applied at once. An unknown key or a
        /// value the key does not accept is refused and nothing changes.
        /// </summary>
        public static void Set(string key, string value)
        {
            if (_instance == null)
            {
                Debug.LogWarning($"SETTINGS : No settings service - '{key}' is not changed.");
                return;
            }
            _instance.SetValue(key, value);
        }

        /// <summary>Set for switches.</summary>
        public static void SetBool(string key, bool value) => Set(key, SettingDefinition.FormatBool(value));

        /// <summary>Set for sliders, stored as the formatted 0-1 factor.</summary>
        public static void SetFloat(string key, float value) => Set(key, SettingDefinition.FormatFloat(value));

        private void SetValue(string key, string raw)
        {
            SettingDefinition definition = SettingsCatalog.Find(key);
            if (definition == null)
            {
                Debug.LogError($"SETTINGS : No option is declared with key '{key}'.");
                return;
            }
            if (!definition.TryNormalize(raw, out string value))
            {
                Debug.LogWarning($"SETTINGS : '{raw}' is not a value '{key}' accepts.");
                return;
            }

            if (ConfirmsChanges(definition.Tab))
            {
                Stage(definition, value);
                return;
            }
            // Display keys go through the confirmation.
            if (definition.ConfirmsDisplayChange)
            {
                // Reached only on tabs that do not confirm their changes; on the Video tab,
                // display keys are staged first and reach ChangeDisplay through ApplyPendingOf.
                ChangeDisplay(new Dictionary<string, string> { [key] = value });
                return;
            }

            // Skips the write only when the value is already stored. A value equal to the live or
            // default fallback but not yet stored is still stored, so it survives later changes of
            // that fallback.
            if (value == GetValue(definition) && ReadStored(definition) != null) return;
            Store(definition, value);
            SaveScope(definition.Scope);
            ApplyAndNotify(definition, value);
        }

        /// <summary>
        /// Takes every available key of the tab back to its default: staged
        /// on a tab that confirms its changes, otherwise saved and applied,
        /// with the display keys confirmed together.
        /// </summary>
        public static void RestoreDefaults(SettingsTab tab)
        {
            if (_instance == null) return;
            _instance.RestoreDefaultsOf(tab);
        }

        private void RestoreDefaultsOf(SettingsTab tab)
        {
            // Keys of a confirming tab stage instead of saving, even the
            // back-to-default.
            if (ConfirmsChanges(tab))
            {
                foreach (SettingDefinition definition in SettingsCatalog.All)
                {
                    if (definition.Tab != tab || !definition.IsAvailable) continue;
                    // The default is normalized like player input, so a staged default compares
                    // equal to an effective value in Stage and is dropped as no change.
                    if (definition.TryNormalize(definition.GetDefault(), out string defaultValue)) Stage(definition, defaultValue);
                    else Debug.LogError($"SETTINGS : The default of '{definition.Key}' is not a value it accepts - left as it is.");
                }
                return;
            }

            var displayValues = new Dictionary<string, string>();
            var writtenScopes = new HashSet<SettingScope>();
            foreach (SettingDefinition definition in SettingsCatalog.All)
            {
                if (definition.Tab != tab || !definition.IsAvailable) continue;
                if (!definition.TryNormalize(definition.GetDefault(), out string defaultValue))
                {
                    Debug.LogError($"SETTINGS : The default of '{definition.Key}' is not a value it accepts - left as it is.");
                    continue;
                }
                // The display keys are collected, then the question is asked
                // for the whole reset at once.
                if (definition.ConfirmsDisplayChange)
                {
                    displayValues[definition.Key] = defaultValue;
                    continue;
                }
                Store(definition, defaultValue);
                writtenScopes.Add(definition.Scope);
                ApplyAndNotify(definition, defaultValue);
            }
            // Each scope is saved once after the loop, not once per key. For example, five account
            // keys cause one profile save.
            foreach (SettingScope scope in writtenScopes) SaveScope(scope);
            if (displayValues.Count > 0) ChangeDisplay(displayValues);
        }

        /// <summary>True when changes on the tab are staged until the tab's
        /// Accept: the Video tab only.</summary>
        public static bool ConfirmsChanges(SettingsTab tab)
        {
            return tab == SettingsTab.VIDEO;
        }

        /// <summary>True when the tab has changes the player has not accepted.
        /// Tabs that stage nothing never have any.</summary>
        public static bool HasPendingChanges(SettingsTab tab)
        {
            if (_instance == null) return false;
            foreach (string key in _instance._stagedValues.Keys)
            {
                SettingDefinition definition = SettingsCatalog.Find(key);
                if (definition != null && definition.Tab == tab) return true;
            }
            return false;
        }

        /// <summary>Puts a change into the tab's staged set without touching
        /// the store; the views are told about it like any other change.</summary>
        private void Stage(SettingDefinition definition, string value)
        {
            // Choosing what is already in effect is no change: nothing is held
            // back.
            if (value == GetValue(definition)) _stagedValues.Remove(definition.Key);
            else _stagedValues[definition.Key] = value;
            OnSettingChanged?.Invoke(definition.Key);
        }

        /// <summary>
        /// Accepts the tab's staged changes: stored, applied, told, saved per
        /// scope. An empty set is a quiet no-op, so the tab's Accept can
        /// always call it. Staged display keys are confirmed together after
        /// the other keys.
        /// </summary>
        public static void ApplyPending(SettingsTab tab)
        {
            if (_instance == null) return;
            _instance.ApplyPendingOf(tab);
        }

        private void ApplyPendingOf(SettingsTab tab)
        {
            // Taking the staged values first empties the staged set, so the views notified below
            // show effective values and not the old staged ones.
            List<(SettingDefinition definition, string value)> pending = TakeStaged(tab);
            if (pending.Count == 0) return;

            var displayValues = new Dictionary<string, string>();
            var deferred = new List<(SettingDefinition definition, string value)>();
            var written = new HashSet<SettingScope>();
            foreach ((SettingDefinition definition, string value) in pending)
            {
                // Display keys are collected and confirmed together at the end.
                if (definition.ConfirmsDisplayChange)
                {
                    displayValues[definition.Key] = value;
                    continue;
                }
                Store(definition, value);
                written.Add(definition.Scope);
                deferred.Add((definition, value));
            }
            // Every key is stored before any Apply runs, so an apply hook that reads another key
            // of the same accept, as ApplyFrameRate reads vsync and the fps limit, sees the new
            // value.
            foreach ((SettingDefinition definition, string value) in deferred) ApplyAndNotify(definition, value);
            foreach (SettingScope scope in written) SaveScope(scope);
            // The display comes last, so the confirmation dialog opens after all other changes are
            // already in effect.
            if (displayValues.Count > 0) ChangeDisplay(displayValues);
        }

        /// <summary>
        /// Drops the tab's staged changes without accepting them; the views
        /// are told so they show the effective values again.
        /// </summary>
        public static void DiscardPending(SettingsTab tab)
        {
            if (_instance == null) return;
            foreach ((SettingDefinition definition, _) in _instance.TakeStaged(tab))
                OnSettingChanged?.Invoke(definition.Key);
        }

        /// <summary>Removes and returns the tab's staged changes in catalog
        /// order.</summary>
        private List<(SettingDefinition definition, string value)> TakeStaged(SettingsTab tab)
        {
            var result = new List<(SettingDefinition, string)>();
            foreach (SettingDefinition definition in SettingsCatalog.All)
            {
                if (definition.Tab != tab || !_stagedValues.TryGetValue(definition.Key, out string value)) continue;
                result.Add((definition, value));
                _stagedValues.Remove(definition.Key);
            }
            return result;
        }

        private void Store(SettingDefinition definition, string value)
        {
            if (definition.Scope == SettingScope.DEVICE)
            {
                _deviceValues[definition.Key] = value;
                return;
            }
            PlayerProfile profile = GetAccountData();
            if (profile == null)
            {
                Debug.LogWarning($"SETTINGS : No profile to store '{definition.Key}' in.");
                return;
            }
            profile.SetSetting(definition.Key, value);
        }

        private void SaveScope(SettingScope scope)
        {
            if (scope == SettingScope.DEVICE)
            {
                _deviceWriteDueTime = Time.unscaledTime + DeviceWriteDelaySeconds;
            }
            else
            {
                PlayerProfile profile = GetAccountData();
                if (profile != null) profile.Save();
            }
        }

        private static void ApplyAndNotify(SettingDefinition definition, string value)
        {
            Apply(definition, value);
            OnSettingChanged?.Invoke(definition.Key);
        }

        private static void Apply(SettingDefinition definition, string value)
        {
            // Keys without a hook only store and notify.
            if (definition.Apply == null) return;
            try
            {
                // A throwing hook is logged and contained; the value stays stored and the notify
                // still runs.
                definition.Apply(value);
            }
            catch (Exception exception)
            {
                Debug.LogError($"SETTINGS : Applying '{definition.Key}' = '{value}' failed - {exception}");
            }
        }

        private void ApplyLoaded(SettingDefinition definition)
        {
            // Unavailable keys are never applied on load, even when a value is stored.
            if (!definition.IsAvailable) return;
            // A key with a live state and no stored value stays on that
            // state: applying the default would move the player's screen
            // silently.
            if (definition.ReadLive != null && ReadStored(definition) == null) return;
            Apply(definition, GetValue(definition));
        }

        /// <summary>
        /// Applies the display at once, asks, and keeps or reverts.
        /// </summary>
        private void ChangeDisplay(Dictionary<string, string> newValues)
        {
            // Only one display question at a time. The refused change is notified so views snap
            // back to the value in effect.
            if (_pendingDisplayValues.Count > 0)
            {
                Debug.LogWarning("SETTINGS : A display change is still waiting for its answer - this one is refused.");
                NotifyAll(newValues.Keys);
                return;
            }

            // What goes back when the player reverts.
            var previous = new Dictionary<string, string>();
            bool changed = false;
            foreach (var newValue in newValues)
            {
                SettingDefinition definition = SettingsCatalog.Find(newValue.Key);
                // Read before the pending values are set, so this is the value in effect before
                // the change; the revert returns to it.
                string current = GetValue(definition);
                previous[newValue.Key] = current;
                changed |= current != newValue.Value;
            }
            // Nothing to ask about and nothing to move: the screen is already
            // the requested one.
            if (!changed)
            {
                // Stored even when unchanged, so a live-state key becomes a stored one. The store
                // is a device save, which holds only while the display keys are device-scoped.
                foreach (var newValue in newValues) Store(SettingsCatalog.Find(newValue.Key), newValue.Value);
                SaveScope(SettingScope.DEVICE);
                NotifyAll(newValues.Keys);
                return;
            }

            // No dialog controller is treated the same as no global manager; the change is then
            // kept without asking.
            ConfirmationDialogController dialog = Managers.GlobalManager.Instance != null ? Managers.GlobalManager.ConfirmationDialogController : null;
            if (dialog != null && dialog.IsOpen)
            {
                // Stacking a question on an open dialog would lose its
                // answer; the player retries once the other one is closed.
                Debug.LogWarning("SETTINGS : The confirmation dialog is busy - the display change is refused.");
                NotifyAll(newValues.Keys);
                return;
            }

            // Pending values are set before ApplyDisplay so that GetValue returns the requested
            // mode and resolution for both keys, including the one not in this change.
            foreach (var newValue in newValues) _pendingDisplayValues[newValue.Key] = newValue.Value;
            VideoSettings.ApplyDisplay(GetValue(SettingsCatalog.Find("video.window_mode")), GetValue(SettingsCatalog.Find("video.resolution")));
            NotifyAll(newValues.Keys);

            if (dialog == null)
            {
                Debug.LogWarning("SETTINGS : No confirmation dialog - the display change is kept without asking.");
                // With no dialog the pending values are cleared by KeepDisplay, so the next
                // display change is not refused.
                KeepDisplay(newValues);
                return;
            }

            // The question with two custom buttons and the seconds left on
            // screen.
            dialog.Open(
                DisplayConfirmLabel,
                null,
                () => KeepDisplay(newValues),
                () => RevertDisplay(previous),
                null,
                DisplayConfirmKeepLabel,
                DisplayConfirmRevertLabel,
                null,
                true,
                DisplayConfirmSeconds);
        }

        private void KeepDisplay(Dictionary<string, string> newValues)
        {
            // Cleared before storing; otherwise the pending entries would keep overriding reads
            // after the keep.
            _pendingDisplayValues.Clear();
            foreach (var newValue in newValues) Store(SettingsCatalog.Find(newValue.Key), newValue.Value);
            SaveScope(SettingScope.DEVICE);
            NotifyAll(newValues.Keys);
        }

        private void RevertDisplay(Dictionary<string, string> previous)
        {
            // Cleared first, so the fallback reads below return the stored or live value, not the
            // refused one.
            _pendingDisplayValues.Clear();
            // A key missing from the revert set takes its current effective value, so the other
            // display key stays as it is.
            string windowMode = previous.TryGetValue("video.window_mode", out string previousMode) ? previousMode : GetValue(SettingsCatalog.Find("video.window_mode"));
            string resolution = previous.TryGetValue("video.resolution", out string previousResolution) ? previousResolution : GetValue(SettingsCatalog.Find("video.resolution"));
            VideoSettings.ApplyDisplay(windowMode, resolution);
            NotifyAll(previous.Keys);
        }

        /// <summary>Tells the views one key may have changed without going
        /// through a set.</summary>
        public static void Notify(string key)
        {
            OnSettingChanged?.Invoke(key);
        }

        private static void NotifyAll(IEnumerable<string> keys)
        {
            foreach (string key in keys) OnSettingChanged?.Invoke(key);
        }

        #region Account timing

        private void CatchUpAccount()
        {
            // Runs only once per service, whether reached from Start, OnEnable or the profile
            // event.
            if (_accountLoaded) return;
            if (PlayerProfile.Instance != null && PlayerProfile.Instance.IsLoaded) OnAccountLoaded();
        }

        private void OnAccountLoaded()
        {
            _accountLoaded = true;
            foreach (SettingDefinition definition in SettingsCatalog.All)
            {
                if (definition.Scope != SettingScope.ACCOUNT) continue;
                // The language key is handed its raw stored value, which may be null or
                // unaccepted, instead of going through the generic apply.
                if (definition.Key == "game.language")
                {
                    LanguageSettings.OnAccountLoaded(ReadStored(definition));
                }
                else
                {
                    ApplyLoaded(definition);
                    OnSettingChanged?.Invoke(definition.Key);
                }
            }
        }

        /// <summary>
        /// Stores a value directly into the loaded profile. It does not
        /// apply, notify or save. Ignored when the key is unknown, not
        /// account-scoped or there is no settings service.
        /// </summary>
        public static void RecordAccountValue(string key, string value)
        {
            SettingDefinition definition = SettingsCatalog.Find(key);
            if (_instance == null || definition == null || definition.Scope != SettingScope.ACCOUNT) return;
            _instance.Store(definition, value);
        }

        /// <summary>True once the values of the current profile have been
        /// applied.</summary>
        public static bool AccountLoaded => _instance != null && _instance._accountLoaded;

        private static PlayerProfile GetAccountData() => PlayerProfile.Instance;

        #endregion

        #region Device settings file

        private void LoadDeviceValues()
        {
            _deviceValues.Clear();
            // A missing, unreadable or blank file leaves every device key at its live or default
            // value.
            if (!FileManager.LoadFromFile(DeviceFileName, out string json) || string.IsNullOrWhiteSpace(json)) return;

            DeviceSettingsSave save = null;
            try
            {
                save = JsonUtility.FromJson<DeviceSettingsSave>(json);
            }
            catch (Exception exception)
            {
                Debug.LogWarning($"SETTINGS : {DeviceFileName} could not be read, every device option is at its default - {exception.Message}");
            }
            // JSON that parses to no entries list is treated like a missing file.
            if (save?.Entries == null) return;
            foreach (SettingEntry entry in save.Entries)
            {
                // Null entries, empty keys and null values are skipped. A duplicate key keeps its
                // last value.
                if (entry == null || string.IsNullOrEmpty(entry.Key) || entry.Value == null) continue;
                _deviceValues[entry.Key] = entry.Value;
            }
        }

        private void FlushDeviceValues()
        {
            if (_deviceWriteDueTime >= 0f) WriteDeviceValues();
        }

        private void WriteDeviceValues()
        {
            // Cleared before writing, so a failed write is not retried on every frame.
            _deviceWriteDueTime = -1f;
            var save = new DeviceSettingsSave { Entries = new List<SettingEntry>() };
            foreach (var value in _deviceValues)
            {
                save.Entries.Add(new SettingEntry { Key = value.Key, Value = value.Value });
            }
            FileManager.WriteToFile(DeviceFileName, JsonUtility.ToJson(save, true));
        }

        #endregion
    }
}
