using System.Collections.Generic;
using UnityEngine;

namespace Telemetry
{
    // One entry per tracked campaign. EconomySequence is that campaign's own event counter.
    [System.Serializable]
    internal class TelemetryCampaignEntry
    {
        public string CampaignId;

        // The campaign's half of the id: 16 lowercase hex characters. Entries without a valid one
        // are dropped on load.
        public string CampaignPart;
        public long EconomySequence;
    }

    // A recorded data-deletion request for a campaign. Entries without a payload are dropped on load.
    [System.Serializable]
    internal class TelemetryPendingDeletion
    {
        public string CampaignId;
        public string Payload;
        public string QueueFile;
    }

    // Persistent store: the consent mode in force, the install id, and the economy bookkeeping,
    // written to state.json with JsonUtility. Names are Unity's serialized-field names, so renaming
    // one orphans its value.
    //
    // InstallId is the legacy install identifier; PlayerPart is the id's first 64 bits.
    [System.Serializable]
    internal class TelemetryState
    {
        public string PlayerPart = string.Empty;

        public TelemetryConsentMode ConsentMode;

        public TelemetryConsent Consent;

        // One entry per tracked campaign.
        public List<TelemetryCampaignEntry> Campaigns = new List<TelemetryCampaignEntry>();

        public bool NoticeShown;

        // See TelemetryPendingDeletion above.
        public List<TelemetryPendingDeletion> PendingDeletions = new List<TelemetryPendingDeletion>();

        public string InstallId = string.Empty;

        public long EconomySequence;

        // Set only while loading, when a mode change discarded the stored state.
        [System.NonSerialized]
        public bool ResetByModeChange;

        // The width of one id half.
        public const int IdPartLength = 16;

        // True when InstallId still holds a full two-part id from the old layout.
        public bool HasLegacyCampaignPart => IsTwoPartId(InstallId);

        // The second half of the legacy two-part id, or null when there is none.
        public string LegacyCampaignPart => HasLegacyCampaignPart ? InstallId.Substring(IdPartLength) : null;

        // Loads the state, creating it on first run. A mode change resets the state: the store starts
        // from scratch, so nothing recorded under the old mode except pending deletion requests is kept after the switch.
        public static TelemetryState Load(TelemetryConsentMode buildMode)
        {
            TelemetryState state = null;

            // A missing, unreadable or empty file all lead to a fresh state.
            if (TelemetryPaths.TryReadText(TelemetryPaths.StateFile, out string json) && !string.IsNullOrEmpty(json))
            {
                try
                {
                    // Malformed JSON throws here and also yields a fresh state.
                    state = JsonUtility.FromJson<TelemetryState>(json);
                }
                catch (System.Exception)
                {
                    state = null;
                }
            }

            if (state == null)
            {
                // A first-run state has empty ids and empty lists, and ResetByModeChange stays
                // false.
                return new TelemetryState { ConsentMode = buildMode };
            }

            if (state.ConsentMode != buildMode)
            {
                // The old file is not deleted here; the next Save overwrites it.
                List<TelemetryPendingDeletion> pending = state.PendingDeletions ?? new List<TelemetryPendingDeletion>();
                pending.RemoveAll(entry => entry == null || string.IsNullOrEmpty(entry.Payload));
                return new TelemetryState { ConsentMode = buildMode, ResetByModeChange = true, PendingDeletions = pending };
            }

            // Fields missing from an older file may load as null; resolve them before anything reads the state.
            state.InstallId ??= string.Empty;
            state.PlayerPart ??= string.Empty;
            state.Campaigns ??= new List<TelemetryCampaignEntry>();
            state.PendingDeletions ??= new List<TelemetryPendingDeletion>();

            // Campaigns without a valid id part cannot be addressed, so they are dropped.
            state.Campaigns.RemoveAll(entry => entry == null || string.IsNullOrEmpty(entry.CampaignId) || !IsIdPart(entry.CampaignPart));
            // Deletions without a payload have nothing to send, so they are dropped.
            state.PendingDeletions.RemoveAll(entry => entry == null || string.IsNullOrEmpty(entry.Payload));

            // State saved before the per-campaign layout held only a two-part install id; its first
            // half becomes the player part.
            if (string.IsNullOrEmpty(state.PlayerPart) && state.HasLegacyCampaignPart)
            {
                // For a 32-character id, the first 16 characters become PlayerPart. The second
                // half stays reachable through LegacyCampaignPart because InstallId is left as is.
                state.PlayerPart = state.InstallId.Substring(0, IdPartLength);
            }

            return state;
        }

        public bool Save()
        {
            // Saved pretty-printed to keep the file readable when copied off a device.
            return TelemetryPaths.TryWriteText(TelemetryPaths.StateFile, JsonUtility.ToJson(this, true));
        }

        // Null when the id is empty or no entry matches.
        public TelemetryCampaignEntry FindCampaign(string campaignId)
        {
            if (string.IsNullOrEmpty(campaignId))
            {
                return null;
            }
            foreach (TelemetryCampaignEntry entry in Campaigns)
            {
                // The first match wins, using ordinal string equality.
                if (entry.CampaignId == campaignId)
                {
                    return entry;
                }
            }
            return null;
        }

        // True when a deletion request is recorded for the campaign.
        public bool IsPendingDeletion(string campaignId)
        {
            // A null id matches entries whose CampaignId is null.
            foreach (TelemetryPendingDeletion entry in PendingDeletions)
            {
                if (entry.CampaignId == campaignId)
                {
                    return true;
                }
            }
            return false;
        }

        // Accepts 16 lowercase hex characters.
        public static bool IsIdPart(string part)
        {
            return part != null && part.Length == IdPartLength && IsHex(part);
        }

        // The two-part form: 32 lowercase hex characters.
        public static bool IsTwoPartId(string id)
        {
            return id != null && id.Length == IdPartLength * 2 && IsHex(id);
        }

        private static bool IsHex(string value)
        {
            foreach (char c in value)
            {
                // Uppercase hex is rejected, so an id using 'A' to 'F' fails validation.
                if ((c < '0' || c > '9') && (c < 'a' || c > 'f'))
                {
                    return false;
                }
            }
            return true;
        }
    }
}
