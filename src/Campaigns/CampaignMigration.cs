using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Enums;
using Player;
using UnityEngine;

namespace Campaigns
{
    /// <summary>
    /// Moves the pre-manifold flat account install into the campaign collection (CAMPAIGNS.md).
    /// The old build wrote the profile at the data folder's root (accountData.json) and the hero
    /// snapshots beside it; the new one writes <c>&lt;campaignId&gt;/</c> folders under an
    /// index. An existing install must lose neither its progress nor its settings, so on the first
    /// launch with the manifold code in place the loose profile's settings merge into the player
    /// profile, the account becomes a campaign in slot 1, and its snapshots move beside it.
    ///
    /// Trigger: the root profile exists and campaigns.json does not. Every outcome is final and
    /// idempotent - a second run finds campaigns.json and returns. If the move itself fails halfway
    /// the originals stay and the next launch retries from the same state; if only the cleanup fails,
    /// the marker left on the profile lets the next launch finish it instead of adopting the
    /// migrated campaign a second time.
    /// </summary>
    public static class CampaignMigration
    {
        /// <summary>The old build's account file, at the data folder's root.</summary>
        private const string LegacyAccountFileName = "accountData.json";

        /// <summary>The old build's per-hero snapshots, at the data folder's root.</summary>
        private const string LegacySnapshotPattern = "runSnapshot*.json";

        /// <summary>Prefix of the old save's property keys that mark a completed quest.</summary>
        private const string QuestCompletedPrefix = "quest_completed_";

        //
        // ENTRY
        //

        public static void RunIfNeeded()
        {
            // Any failure below leaves the root files in place, so the next launch sees the same
            // trigger and retries the whole migration.
            try
            {
                // No root profile means either a fresh install or a migration already finished,
                // and both outcomes need nothing done.
                if (!Utils.FileManager.Exists(LegacyAccountFileName))
                {
                    return;
                }

                // The index already exists, so the campaign was adopted on an earlier run. Only
                // the root files may remain, and re-migrating would adopt them a second time.
                if (CampaignIndex.IndexFileExists())
                {
                    FinishCleanup();
                    return;
                }

                Migrate();
            }
            catch (Exception exception)
            {
                // The old files are untouched; the next launch retries from scratch
                Debug.LogError($"CAMPAIGN_MIGRATION : failed, the single account is left in place for the next attempt. {exception}");
            }
        }

        //
        // MIGRATION
        //

        /// <summary>
        /// The shape the old account file had. Only the fields the profile needs - the snapshot
        /// lists inside are not read, they travel with their files as they are.
        /// </summary>
        [Serializable]
        private class LegacyAccountFields
        {
            public List<SettingEntry> Settings;
            public List<string> CompletedTutorialStepIds;
            public bool SkipAllTutorials;
            public List<PropertyEntry> Properties;
        }

        private static void Migrate()
        {
            // An unreadable or blank file is left where it is. With no index written, the same
            // check runs again on every launch.
            if (!Utils.FileManager.LoadFromFile(LegacyAccountFileName, out string json) || string.IsNullOrWhiteSpace(json))
            {
                Debug.LogWarning("CAMPAIGN_MIGRATION : the single account file cannot be read - nothing migrated.");
                return;
            }

            // Read twice off the one read: the profile's fields and the whole campaign file
            LegacyAccountFields legacy = JsonUtility.FromJson<LegacyAccountFields>(json);
            // Both parses come from the same text. JsonUtility ignores the fields a type lacks, so
            // each type takes only its own part.
            AccountDataSave account = JsonUtility.FromJson<AccountDataSave>(json);

            if (legacy == null || account == null)
            {
                Debug.LogWarning("CAMPAIGN_MIGRATION : the single account file is not an account - nothing migrated.");
                return;
            }

            // Reused over minted if a previous attempt crashed between the two writes: the profile
            // then already carries the merge, and orphaning a fresh campaign would be worse than
            // letting the old payload win its own recovery.
            PlayerProfile profile = PlayerProfile.ReadFromDisk();
            // The marker is reused so that a crash after the profile save keeps pointing at the
            // same campaign id instead of minting a second one.
            string campaignId = CampaignIds.IsValid(profile.MigratedLegacyCampaignId)
                ? profile.MigratedLegacyCampaignId
                : CampaignIds.NewId();
            // The marker is written into the profile in the same save as the merge, so
            // FinishCleanup can later find the campaign the root files belong to.
            profile.SetMigratedLegacyCampaignId(campaignId);
            profile.MergeLegacy(legacy.Settings, legacy.CompletedTutorialStepIds, legacy.SkipAllTutorials,
                AccountWideQuestCompletions(legacy.Properties));
            // The profile must be saved before the campaign files are written. Otherwise a crash
            // could leave a campaign on disk that no profile marker names.
            if (!profile.Save())
            {
                throw new IOException("the profile could not be written");
            }

            string newFolder = CampaignIndex.CampaignFolder(campaignId);
            string now = CampaignIndex.NowUtc();

            account.CampaignId = campaignId;
            account.SlotIndex = 1;
            account.MigratedFromLegacy = true;
            // Old saves may not carry timestamps. Values already present are kept, so these lines
            // only fill in the blanks.
            if (string.IsNullOrEmpty(account.CreatedUtc))
            {
                account.CreatedUtc = now;
            }
            if (string.IsNullOrEmpty(account.LastSessionUtc))
            {
                account.LastSessionUtc = now;
            }

            // A save with games played but no hero history sees its current hero as played
            if (account.HeroesPlayed == null || account.HeroesPlayed.Count == 0)
            {
                // With no games played, the history stays empty rather than crediting the default
                // selected hero.
                if (account.TotalGamesPlayed > 0)
                {
                    account.HeroesPlayed = new List<HeroId> { account.SelectedHeroId };
                }
            }

            if (!Utils.FileManager.WriteToFile(CampaignIndex.AccountFile(campaignId), JsonUtility.ToJson(account, true)))
            {
                throw new IOException("the campaign's account file could not be written");
            }

            int moved = 0;
            foreach (string snapshot in LegacySnapshotFiles())
            {
                // The snapshots are copied, not moved, and overwrite is on. A retry after a
                // partial copy can then write the same files again, and the originals go only in
                // DeleteOriginals.
                File.Copy(snapshot, Path.Combine(Utils.FileManager.FullPath(newFolder), Path.GetFileName(snapshot)), true);
                moved++;
            }

            // The campaign is complete on disk before the index names it: a crash in between leaves
            // an <id> folder for a later sweep, never an index entry with nothing behind it
            CampaignIndex.Upsert(CampaignSummary.FromSave(account, campaignId));
            // The index is saved only after the account file and the snapshots are in place.
            CampaignIndex.SetLastUsed(campaignId);
            CampaignIndex.Save();

            Debug.Log($"CAMPAIGN_MIGRATION : the single account is now campaign {campaignId} in slot 1 ({moved} snapshot file(s) moved).");

            // Deletion is last. If it fails, the index and the marker let FinishCleanup finish it
            // on the next launch.
            DeleteOriginals();
        }

        /// <summary>
        /// The campaign is fully in the index; what remains is removing the root files the
        /// migration left behind. Safe to repeat.
        /// </summary>
        private static void FinishCleanup()
        {
            string campaignId = PlayerProfile.ReadFromDisk().MigratedLegacyCampaignId;

            // Both checks are needed: a valid marker alone does not prove the campaign's account
            // file exists. Without both, the root files are the only copy and must stay.
            if (!CampaignIds.IsValid(campaignId) || !Utils.FileManager.Exists(CampaignIndex.AccountFile(campaignId)))
            {
                // The marker names a campaign that is not where it should be - never delete on a guess
                Debug.LogWarning("CAMPAIGN_MIGRATION : an account file is at the root beside the campaign index, and no migrated campaign matches it - left in place.");
                return;
            }

            Debug.Log("CAMPAIGN_MIGRATION : finishing an interrupted migration - removing the single account's files.");
            DeleteOriginals();
        }

        private static void DeleteOriginals()
        {
            Utils.FileManager.Delete(LegacyAccountFileName);

            // The list is materialised before any file is deleted, so removal never changes the
            // set being walked.
            foreach (string snapshot in LegacySnapshotFiles().ToList())
            {
                try
                {
                    // Each file is deleted on its own, so one locked snapshot does not stop the
                    // others from going.
                    File.Delete(snapshot);
                }
                catch (Exception exception)
                {
                    Debug.LogError($"CAMPAIGN_MIGRATION : failed to delete {snapshot}: {exception}");
                }
            }
        }

        /// <summary>
        /// The old build's snapshot files at the data folder's root, with their backup and
        /// temporary copies.
        /// </summary>
        private static IEnumerable<string> LegacySnapshotFiles()
        {
            string root = Application.persistentDataPath;

            // The .bak and .tmp patterns may match the same file as the base pattern does, so
            // names are de-duplicated case-insensitively. This prevents the same path from being
            // copied or deleted twice.
            return new[] { LegacySnapshotPattern, LegacySnapshotPattern + ".bak", LegacySnapshotPattern + ".tmp" }
                .SelectMany(pattern => Directory.GetFiles(root, pattern))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }

        //
        // ACCOUNT-WIDE QUESTS
        //

        /// <summary>
        /// The ids of the quests that are account-wide and done in the old save - in its
        /// properties as "quest_completed_&lt;id&gt;", where the id is what
        /// <see cref="Quests.Quest.Id"/> carries. Only such keys in the properties list are read;
        /// nothing else of the old save is looked at.
        /// </summary>
        private static IEnumerable<string> AccountWideQuestCompletions(List<PropertyEntry> properties)
        {
            if (properties == null)
            {
                yield break;
            }

            // Only quests loaded in the scene at migration time are known. A completed quest that
            // has no loaded Quest object is dropped from the merge.
            HashSet<string> accountWide = new HashSet<string>(UnityEngine.Object
                .FindObjectsByType<Quests.Quest>(FindObjectsInactive.Include, FindObjectsSortMode.None)
                .Where(quest => quest != null && quest.AccountWide && !string.IsNullOrEmpty(quest.Id))
                .Select(quest => quest.Id));

            foreach (PropertyEntry entry in properties)
            {
                // A zero or negative value counts as not completed.
                if (entry == null || entry.Value <= 0 || entry.Key == null)
                {
                    continue;
                }
                if (!entry.Key.StartsWith(QuestCompletedPrefix, StringComparison.Ordinal))
                {
                    continue;
                }

                string name = entry.Key.Substring(QuestCompletedPrefix.Length);
                if (accountWide.Contains(name))
                {
                    yield return name;
                }
            }
        }
    }
}
