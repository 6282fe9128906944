using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Enums;
using UnityEngine;
using Utils;

namespace Campaigns
{
    /// <summary>
    /// One campaign's line in the list: what the player recognises it by, kept so
    /// that the title screen lists every campaign without opening one of them.
    /// </summary>
    [Serializable]
    public class CampaignIndexEntry
    {
        /// <summary>
        /// The campaign's folder name under <c>campaigns/</c>, relative to
        /// <c>Application.persistentDataPath</c>.
        /// </summary>
        public string CampaignId;

        /// <summary>
        /// Slots start at 1; 0 or less is treated as unslotted and given a free slot at load.
        /// </summary>
        public int Slot;

        // The fields below are a snapshot of the campaign's own save.

        public string GuildName;

        public int PrestigeLevel;

        /// <summary>
        /// The highest act the campaign has reached - from 1 - through the story
        /// quests it has completed.
        /// </summary>
        public int Act = 1;

        public List<HeroId> Heroes = new List<HeroId>();

        public double PlayTimeSeconds;

        public string LastSessionUtc;

        public string CreatedUtc;

        /// <summary>The last session's moment, read back from <see cref="LastSessionUtc"/>.</summary>
        public DateTime LastSession => CampaignIndex.ParseUtc(LastSessionUtc);

        public DateTime Created => CampaignIndex.ParseUtc(CreatedUtc);
    }

    /// <summary>
    /// <c>campaigns/index.json</c>, at the account root.
    ///
    /// Derived from the campaign folders: when it is missing or unreadable,
    /// <see cref="CampaignIndex.Load"/> rebuilds it from the folders.
    /// </summary>
    [Serializable]
    public class CampaignIndexSave
    {
        public int Version = 1;

        /// <summary>The campaign the title screen reopens on.</summary>
        public string LastUsedCampaignId;

        public List<CampaignIndexEntry> Campaigns = new List<CampaignIndexEntry>();
    }

    /// <summary>
    /// The campaign index and the rooted paths of one campaign.
    /// </summary>
    public static class CampaignIndex
    {
        /// <summary>
        /// Resolved relative to Application.persistentDataPath by FileManager.
        /// </summary>
        public static readonly string IndexFileName = $"{FolderName}/index.json";

        /// <summary>
        /// The root of the <c>campaigns/</c>-relative paths <see cref="FileManager"/>
        /// works with.
        /// </summary>
        public const string FolderName = "campaigns";

        public const string AccountFileName = "accountData.json";

        public static IReadOnlyList<CampaignIndexEntry> Entries => _data.Campaigns;

        public static bool HasCampaigns => _data.Campaigns.Count > 0;

        public static string LastUsedCampaignId => _data.LastUsedCampaignId;

        public static CampaignIndexEntry LastUsed => Find(_data.LastUsedCampaignId);

        /// <summary>The <c>campaigns/{id}</c> folder of a campaign, relative to <c>Application.persistentDataPath</c>.</summary>
        public static string CampaignFolder(string campaignId)
        {
            return $"{FolderName}/{campaignId}";
        }

        /// <summary>The account file of a campaign.</summary>
        public static string AccountFile(string campaignId)
        {
            return $"{CampaignFolder(campaignId)}/{AccountFileName}";
        }

        public static bool IndexFileExists()
        {
            return FileManager.Exists(IndexFileName);
        }

        public static CampaignIndexEntry Find(string campaignId)
        {
            if (string.IsNullOrEmpty(campaignId))
            {
                return null;
            }

            return _data.Campaigns.FirstOrDefault(entry => entry.CampaignId == campaignId);
        }

        public static CampaignIndexEntry FindBySlot(int slot)
        {
            return _data.Campaigns.FirstOrDefault(entry => entry.Slot == slot);
        }

        /// <summary>
        /// The lowest slot from 1 to <paramref name="slotCount"/> no campaign holds.
        /// 0 only when every slot of the range is taken.
        /// </summary>
        public static int LowestFreeSlot(int slotCount)
        {
            for (var slot = 1; slot <= slotCount; slot++)
            {
                if (FindBySlot(slot) == null)
                {
                    return slot;
                }
            }

            return 0;
        }

        /// <summary>How many rows the list shows: the configured offer, and at least up to the highest campaign.</summary>
        public static int ListedSlotCount(int slotCount)
        {
            // Max of an empty list throws, hence the 0 case. With 5 offered and a campaign in slot
            // 7, 7 rows show.
            return Math.Max(slotCount, _data.Campaigns.Count == 0 ? 0 : _data.Campaigns.Max(entry => entry.Slot));
        }

        /// <summary>
        /// Loads the index, rebuilding it from the campaign folders when it is missing
        /// or corrupt - campaigns are primary, the index derived.
        /// </summary>
        /// <param name="expectedWithoutFile">
        /// The campaign being created, whose file does not exist yet and which is not an
        /// orphan.
        /// </param>
        public static void Load(string expectedWithoutFile = null)
        {
            var rebuilt = false;

            if (FileManager.LoadFromFile(IndexFileName, out var raw)
                && TryParse(raw, out var data))
            {
                // A readable file is still reconciled below, so its entries always match the
                // folders.
                _data = data;
            }
            else
            {
                // A missing file is the normal first run and is not logged; only an unreadable one
                // is.
                if (IndexFileExists())
                {
                    Debug.LogWarning("CAMPAIGN_INDEX : index unreadable, rebuilding it from the campaign folders.");
                }

                _data = new CampaignIndexSave();
                rebuilt = true;
            }

            rebuilt |= Reconcile(expectedWithoutFile);

            // A rebuilt or reconciled index is written back at once.
            if (rebuilt)
            {
                Save();
            }
        }

        /// <summary>False when the content holds nothing an index can be read out of.</summary>
        private static bool TryParse(string json, out CampaignIndexSave data)
        {
            data = null;

            if (string.IsNullOrWhiteSpace(json))
            {
                return false;
            }

            try
            {
                data = JsonUtility.FromJson<CampaignIndexSave>(json);
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"CAMPAIGN_INDEX : unreadable index ({ex.Message})");
                return false;
            }

            if (data == null)
            {
                return false;
            }

            data.Campaigns ??= new List<CampaignIndexEntry>();
            // Entries with invalid ids are dropped so no bad id ever reaches path building.
            data.Campaigns.RemoveAll(entry => entry == null || !CampaignIds.IsValid(entry.CampaignId));

            foreach (var entry in data.Campaigns)
            {
                // JsonUtility may leave a list null when the field is absent.
                entry.Heroes ??= new List<HeroId>();
            }

            return true;
        }

        /// <summary>
        /// Aligns the index with the campaign folders, and names every anomaly visibly:
        /// nothing here resolves one silently.
        /// </summary>
        /// <returns>True when the index changed and must be saved once.</returns>
        private static bool Reconcile(string expectedWithoutFile)
        {
            var changed = false;

            // An entry whose file is gone describes nothing any more: the player sees
            // the campaign disappear rather than fail to open it.
            foreach (var entry in _data.Campaigns.ToList())
            {
                // The expected campaign is kept even without a file, since it is being created.
                if (entry.CampaignId == expectedWithoutFile || FileManager.Exists(AccountFile(entry.CampaignId)))
                {
                    continue;
                }

                Debug.LogWarning($"CAMPAIGN_INDEX : campaign {entry.CampaignId} (slot {entry.Slot}) has no file any more - dropped.");
                _data.Campaigns.Remove(entry);
                changed = true;
            }

            // A folder with no entry is a campaign nothing lists: its file is read and
            // it is listed anyway.
            foreach (var campaignId in ListCampaignFolders())
            {
                if (Find(campaignId) != null)
                {
                    continue;
                }

                if (!TryReadCampaign(campaignId, out var save))
                {
                    Debug.LogWarning($"CAMPAIGN_INDEX : folder {campaignId} holds no readable campaign - ignored.");
                    continue;
                }

                // The entry takes the slot written in the save, which may collide with another and
                // is resolved next.
                var entry = CampaignSummary.FromSave(save, campaignId);
                _data.Campaigns.Add(entry);
                Debug.LogWarning($"CAMPAIGN_INDEX : campaign {campaignId} was not listed - added back in slot {entry.Slot}.");
                changed = true;
            }

            // Two campaigns can meet on one slot, for instance two unslotted campaigns
            // read off their files: only the slot changes, whatever was played in it.
            changed |= ResolveSlotConflicts();

            // A deleted campaign, or one never saved at all: the most recently played
            // one still there.
            if (Find(_data.LastUsedCampaignId) == null)
            {
                // Becomes null when no campaign remains.
                var lastUsedId = MostRecentSession()?.CampaignId;
                if (lastUsedId != _data.LastUsedCampaignId)
                {
                    _data.LastUsedCampaignId = lastUsedId;
                    changed = true;
                }
            }

            return changed;
        }

        /// <summary>
        /// Gives every campaign a slot of its own: the most recently created one keeps
        /// a contested slot, the others move to the lowest free slots.
        /// </summary>
        /// <returns>True when at least one campaign moved, and the index needs a save.</returns>
        private static bool ResolveSlotConflicts()
        {
            var changed = false;
            var occupied = new HashSet<int>();

            // Every keeper is placed first, whatever the file order: the occupied set
            // is complete before any mover looks for a free number.
            var arrivals = (from entry in _data.Campaigns
                            orderby entry.Created descending
                            select entry).ToList();

            var moved = new List<CampaignIndexEntry>();

            foreach (var entry in arrivals)
            {
                // Entries are visited newest first, so the newest keeps a contested slot; a slot
                // below 1 always moves.
                if (entry.Slot < 1 || !occupied.Add(entry.Slot))
                {
                    moved.Add(entry);
                }
            }

            foreach (var entry in moved)
            {
                var slot = 1;
                // With slots 1 and 3 held, the first mover takes 2 and the next 4.
                while (occupied.Contains(slot))
                {
                    slot++;
                }

                Debug.LogWarning($"CAMPAIGN_INDEX : campaign {entry.CampaignId} claimed slot {entry.Slot}, which another campaign holds - moved to slot {slot}.");
                entry.Slot = slot;
                occupied.Add(slot);
                changed = true;
            }

            // Sorted so the in-memory list reads in slot order without waiting for Save.
            _data.Campaigns.Sort((a, b) => a.Slot.CompareTo(b.Slot));

            return changed;
        }

        private static CampaignIndexEntry MostRecentSession()
        {
            return _data.Campaigns.OrderByDescending(entry => entry.LastSession).FirstOrDefault();
        }

        /// <summary>
        /// The campaign folders under <c>{persistentDataPath}/campaigns/</c> whose
        /// names are valid campaign ids.
        /// </summary>
        public static IEnumerable<string> ListCampaignFolders()
        {
            var folder = FileManager.FullPath(FolderName);

            string[] folders;
            try
            {
                if (!System.IO.Directory.Exists(folder))
                {
                    // No folder yet means no campaigns, not an error.
                    yield break;
                }

                folders = System.IO.Directory.GetDirectories(folder);
            }
            catch (Exception ex)
            {
                Debug.LogError($"CAMPAIGN_INDEX : failed to list {folder}: {ex}");
                yield break;
            }

            foreach (var path in folders)
            {
                // Only folder names that are valid ids come out, so the result is fit for path
                // building.
                var campaignId = System.IO.Path.GetFileName(path);
                if (CampaignIds.IsValid(campaignId))
                {
                    yield return campaignId;
                }
            }
        }

        /// <summary>
        /// Reads a campaign's account file outright. An absent or malformed file
        /// yields nothing.
        /// </summary>
        public static bool TryReadCampaign(string campaignId, out AccountDataSave save)
        {
            save = null;

            if (!FileManager.LoadFromFile(AccountFile(campaignId), out var json) || string.IsNullOrWhiteSpace(json))
            {
                return false;
            }

            try
            {
                save = JsonUtility.FromJson<AccountDataSave>(json);
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"CAMPAIGN_INDEX : unreadable campaign file for {campaignId} ({ex.Message})");
                return false;
            }

            // JsonUtility returns null for content it cannot map, which counts as unreadable.
            return save != null;
        }

        /// <summary>Writes the whole index.</summary>
        /// <remarks>
        /// Slots make the order, so the title screen finds the campaigns where the
        /// player last left them.
        /// </remarks>
        public static void Save()
        {
            // Sorted on every save, so the file order always follows slots.
            _data.Campaigns.Sort((a, b) => a.Slot.CompareTo(b.Slot));

            var json = JsonUtility.ToJson(_data, true);
            FileManager.WriteToFile(IndexFileName, json);
        }

        /// <summary>Registers - or refreshes - a campaign's line.</summary>
        public static void Upsert(CampaignIndexEntry entry)
        {
            // Invalid ids are ignored silently and never enter the index.
            if (entry == null || !CampaignIds.IsValid(entry.CampaignId))
            {
                return;
            }

            var existing = _data.Campaigns.FindIndex(item => item.CampaignId == entry.CampaignId);
            if (existing >= 0)
            {
                // Replaced in place, so the line keeps its position until the next sort.
                _data.Campaigns[existing] = entry;
                return;
            }

            _data.Campaigns.Add(entry);
        }

        /// <summary>Drops a campaign's line.</summary>
        public static void Remove(string campaignId)
        {
            _data.Campaigns.RemoveAll(entry => entry.CampaignId == campaignId);

            // Forgetting the most recently played one would reopen the screen on a
            // campaign that no longer exists.
            if (_data.LastUsedCampaignId == campaignId)
            {
                // Picks the most recent session among those left, or null when none remain.
                _data.LastUsedCampaignId = MostRecentSession()?.CampaignId;
            }
        }

        /// <summary>
        /// Remembers which campaign opens the title screen next time; persisted with
        /// the next <see cref="Save"/>.
        /// </summary>
        public static void SetLastUsed(string campaignId)
        {
            _data.LastUsedCampaignId = campaignId;
        }

        /// <summary>The current moment, in the round-trip format of the invariant culture.</summary>
        public static string NowUtc()
        {
            // The "o" format round-trips through ParseUtc with its kind preserved.
            return DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
        }

        /// <summary><see cref="DateTime.MinValue"/> when <paramref name="value"/> cannot be read back.</summary>
        public static DateTime ParseUtc(string value)
        {
            if (!string.IsNullOrEmpty(value)
                && DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var parsed))
            {
                // Converted to UTC so sessions written with different kinds compare correctly.
                return parsed.ToUniversalTime();
            }

            // MinValue sorts an unreadable date as the oldest.
            return DateTime.MinValue;
        }

        private static CampaignIndexSave _data = new CampaignIndexSave();
    }
}
