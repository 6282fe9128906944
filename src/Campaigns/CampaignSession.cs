using System;
using Managers;
using Player;
using Telemetry;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Campaigns
{
    /// <summary>
    /// Which campaign the running game wears (CAMPAIGNS.md). A campaign is a save, not a scene:
    /// boot shows the root menu with the campaigns, and opening one loads its account in place.
    /// Returning to the campaign the root menu was shown over is a plain return; opening another
    /// one, or any campaign in a scene that already held one, reloads the scene and leaves the
    /// campaign pending for the new scene to open. Deleting the campaign in play reloads the scene
    /// onto the root menu.
    /// </summary>
    public static class CampaignSession
    {
        static string _pendingOpenId;
        static bool _reloading;
        static bool _sceneHeldCampaign;

        /// <summary>
        /// The campaign whose account the running game wears, or null when none is open. It stays
        /// set while the root menu is shown over the campaign.
        /// </summary>
        public static string CurrentCampaignId { get; private set; }

        /// <summary>
        /// True at boot and whenever the root menu is shown; false while a campaign is being played.
        /// </summary>
        public static bool IsOnRootMenu { get; private set; } = true;

        public static bool IsOpen => !string.IsNullOrEmpty(CurrentCampaignId);

        /// <summary>Folder of the current campaign, relative to the data folder.</summary>
        public static string CurrentFolder => IsOpen ? CampaignIndex.CampaignFolder(CurrentCampaignId) : null;

        /// <summary>Fires after a campaign's account is loaded, or when play returns to the current one.</summary>
        public static event Action OnCampaignOpened;

        /// <summary>Fires when the root menu takes the screen over the campaign.</summary>
        public static event Action OnRootMenuShown;

        /// <summary>
        /// Scene boot: the campaign-shaped state belongs to the previous scene, whose modules are gone.
        /// </summary>
        internal static void ResetForNewScene()
        {
            // The previous scene's campaign is forgotten, so the next Open goes down the in-place
            // path, driven by any pending id.
            CurrentCampaignId = null;
            IsOnRootMenu = true;
            _reloading = false;
            _sceneHeldCampaign = false;
        }

        /// <summary>
        /// Whether a campaign can be opened without a scene reload: the one already open is a plain
        /// return, and otherwise the scene must not have held a campaign yet. False means reload first.
        /// </summary>
        public static bool OpensInPlace(string campaignId)
        {
            if (IsOpen)
            {
                // While a campaign is open, only that same campaign avoids a reload. Any other id
                // needs a fresh scene.
                return campaignId == CurrentCampaignId;
            }
            // Once a scene has loaded one account, it is never reused for another, even after that
            // campaign was deleted.
            return !_sceneHeldCampaign;
        }

        /// <summary>
        /// The pending id outlives the scene reload because it is static. TakePendingOpen reads it
        /// once and clears it.
        /// </summary>
        internal static string PendingOpenId => _pendingOpenId;

        internal static string TakePendingOpen()
        {
            string pending = _pendingOpenId;
            _pendingOpenId = null;
            return pending;
        }

        private static AccountData Account =>
            GlobalManager.Instance != null ? GlobalManager.GameContext.AccountData : null;

        /// <summary>
        /// Opens a campaign: a plain return when it is the one already open, in place when the scene
        /// has not held a campaign yet, and through a scene reload otherwise.
        /// </summary>
        public static bool Open(string campaignId)
        {
            if (!CampaignIds.IsValid(campaignId))
            {
                Debug.LogError($"CAMPAIGN : cannot open campaign '{campaignId}'.");
                return false;
            }

            if (IsOpen)
            {
                if (campaignId == CurrentCampaignId)
                {
                    return ReturnToCurrent();
                }
                ReloadAndOpen(campaignId);
                return true;
            }

            // A scene that has already held a campaign is reloaded before another one opens
            if (_sceneHeldCampaign)
            {
                ReloadAndOpen(campaignId);
                return true;
            }
            return OpenInPlace(campaignId);
        }

        /// <summary>
        /// Back to the campaign the root menu was shown over: its account is still loaded, so this
        /// only marks it last used, saves and hides the root menu.
        /// </summary>
        private static bool ReturnToCurrent()
        {
            CampaignIndex.SetLastUsed(CurrentCampaignId);
            Account?.Save();
            IsOnRootMenu = false;
            Debug.Log($"CAMPAIGN : back to {CurrentCampaignId}.");
            OnCampaignOpened?.Invoke();
            return true;
        }

        /// <summary>
        /// The in-place path: the account loads from the campaign's own file. A save from another
        /// major version is not kept - the campaign is replaced with a fresh one in the same slot.
        /// </summary>
        private static bool OpenInPlace(string campaignId)
        {
            AccountData account = Account;
            if (account == null)
            {
                Debug.LogError($"CAMPAIGN : cannot open campaign '{campaignId}' - no account data in the scene.");
                return false;
            }

            CampaignIndexEntry entry = CampaignIndex.Find(campaignId);
            // A campaign missing from the index gets the lowest free slot, with no cap applied.
            int slot = entry != null ? entry.Slot : CampaignIndex.LowestFreeSlot(int.MaxValue);

            bool migratedFromLegacy = false;
            if (CampaignIndex.TryReadCampaign(campaignId, out AccountDataSave peek))
            {
                // A peek that fails to read is not treated as deprecated. The load below then
                // decides.
                if (peek.VersionMajor != account.CurrentMajorVersion)
                {
                    return ReplaceDeprecated(campaignId, slot);
                }
                migratedFromLegacy = peek.MigratedFromLegacy;
            }

            CurrentCampaignId = campaignId;
            // This is set before Load, so even a failed or deprecated load marks the scene as
            // used.
            _sceneHeldCampaign = true;

            // Before Load: the telemetry the load emits already belongs to this campaign
            TelemetryManager.ActivateCampaign(campaignId, migratedFromLegacy);

            AccountLoadResult result = account.Load(campaignId, slot);
            if (result == AccountLoadResult.Deprecated)
            {
                // Forget the campaign and replace it with a fresh one
                CurrentCampaignId = null;
                // The id is cleared first, so Delete does not treat the campaign as current and
                // does not trigger a reload.
                return ReplaceDeprecated(campaignId, slot);
            }

            TelemetryManager.NotifyCampaignLoaded();
            CampaignIndex.SetLastUsed(campaignId);
            account.Save();

            IsOnRootMenu = false;
            Debug.Log($"CAMPAIGN : opened {campaignId} (slot {account.SlotIndex}, {result}).");
            OnCampaignOpened?.Invoke();
            return true;
        }

        private static bool ReplaceDeprecated(string campaignId, int slot)
        {
            Debug.Log($"CAMPAIGN : {campaignId} has an incompatible save and is replaced by a new campaign in slot {slot}.");
            // This is the reloading Delete, but the campaign is never current here, so no reload
            // fires.
            Delete(campaignId);
            return CreateAndOpen(slot);
        }

        /// <summary>
        /// Mints a campaign in a slot the player has already committed to - enforcing the cap is
        /// the caller's job.
        /// </summary>
        public static bool CreateAndOpen(int slot)
        {
            // Slots are numbered from 1. Zero is what LowestFreeSlot returns when no slot is free.
            if (slot < 1)
            {
                return false;
            }

            // The index entry is the handoff to the opening, so it is written here already
            string campaignId = CampaignIds.NewId();
            string now = CampaignIndex.NowUtc();
            CampaignIndex.Upsert(new CampaignIndexEntry
            {
                CampaignId = campaignId,
                Slot = slot,
                GuildName = "The Guild",
                PrestigeLevel = 1,
                LastSessionUtc = now,
                CreatedUtc = now
            });
            CampaignIndex.SetLastUsed(campaignId);
            CampaignIndex.Save();

            Debug.Log($"CAMPAIGN : created {campaignId} in slot {slot}.");
            // The new campaign has no folder yet, so Open either reads nothing and loads it fresh,
            // or reloads the scene and opens it from the pending id.
            return Open(campaignId);
        }

        /// <summary>New campaign in the lowest free slot of the given cap, false when none is free.</summary>
        public static bool CreateInFreeSlot(int slotCount)
        {
            int slot = CampaignIndex.LowestFreeSlot(slotCount);
            return slot > 0 && CreateAndOpen(slot);
        }

        /// <summary>
        /// Deletes a campaign and creates a fresh one in its slot - the overwrite for a player at the cap.
        /// </summary>
        public static bool ReplaceAndOpen(string campaignId)
        {
            CampaignIndexEntry entry = CampaignIndex.Find(campaignId);
            if (entry == null)
            {
                return false;
            }

            int slot = entry.Slot;
            // Without the reload, the slot is re-filled at once. Any needed reload then comes from
            // CreateAndOpen going through Open.
            if (!Delete(campaignId, reloadIfCurrent: false))
            {
                return false;
            }

            return CreateAndOpen(slot);
        }

        /// <summary>
        /// Removes a campaign's folder and its index entry; deleting the one in play reloads the
        /// scene onto the root menu.
        /// </summary>
        public static bool Delete(string campaignId)
        {
            return Delete(campaignId, reloadIfCurrent: true);
        }

        private static bool Delete(string campaignId, bool reloadIfCurrent)
        {
            if (string.IsNullOrEmpty(campaignId))
            {
                return false;
            }

            bool wasCurrent = campaignId == CurrentCampaignId;

            if (wasCurrent)
            {
                // Leaving loaded would keep dirty debounce- and quit-time saves alive for files
                // that no longer exist
                Account?.Unload();
                CurrentCampaignId = null;
            }
            TelemetryManager.RecordCampaignDeleted(campaignId);

            // If the folder cannot be deleted, the index entry is kept. The campaign stays listed,
            // but a current one has already been unloaded.
            if (!Utils.FileManager.DeleteFolder(CampaignIndex.CampaignFolder(campaignId)))
            {
                return false;
            }

            CampaignIndex.Remove(campaignId);
            CampaignIndex.Save();

            Debug.Log($"CAMPAIGN : deleted {campaignId}.");
            if (wasCurrent && reloadIfCurrent)
            {
                // No campaign left to stand on: back to the root menu
                Reload(null);
            }
            return true;
        }

        /// <summary>
        /// Stop playing without quitting: saves the loaded account, flushes the campaign's telemetry
        /// and the profile, and shows the root menu over the campaign, which stays loaded behind it.
        /// </summary>
        public static void ShowRootMenu()
        {
            AccountData account = Account;
            if (account != null && account.IsLoaded)
            {
                account.Save();
            }

            TelemetryManager.FlushCurrentCampaign();
            PlayerProfile.Instance?.SaveIfDirty();

            IsOnRootMenu = true;
            Debug.Log($"CAMPAIGN : root menu shown, {CurrentCampaignId ?? "no campaign"} loaded behind it.");
            OnRootMenuShown?.Invoke();
        }

        private static void ReloadAndOpen(string campaignId)
        {
            AccountData account = Account;
            if (account != null && account.IsLoaded)
            {
                account.Save();
            }
            TelemetryManager.FlushCurrentCampaign();
            Reload(campaignId);
        }

        private static void Reload(string campaignToOpen)
        {
            if (_reloading)
            {
                // A second reload requested in the same frame is ignored, and the first pending id
                // wins. The flag is cleared by ResetForNewScene.
                return;
            }
            _reloading = true;
            _pendingOpenId = campaignToOpen;

            // Whatever of the profile is still dirty would die with the scene
            PlayerProfile.Instance?.SaveIfDirty();

            Scene scene = SceneManager.GetActiveScene();
            Debug.Log($"CAMPAIGN : reloading {scene.name}"
                      + (campaignToOpen != null ? $" to open {campaignToOpen}" : " onto the root menu") + ".");

            // A scene missing from the build settings has a buildIndex of -1, so it is loaded by
            // its path instead of its name.
            SceneManager.LoadScene(scene.buildIndex >= 0 ? scene.name : scene.path);
        }
    }
}
