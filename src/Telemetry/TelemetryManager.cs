using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using Cards.Shelves;
using Enums;
using Events;
using Game;
using Game.Experience;
using Game.Save;
using Guild;
using Inventory;
using Managers;
using Player;
using UI.Dialogs;
using UnityEngine;
using UnityEngine.Localization.Settings;
using UnityEngine.Networking;

namespace Telemetry
{
    /// <summary>
    /// Joins the telemetry pieces: asks for consent as the config's mode says, records economy events into
    /// the current campaign's buffer and flushes it into the queue as one payload, queues a payload per
    /// finished run, and sends the queue oldest first. Nothing is recorded or sent without consent.
    /// Other code reaches the live instance through GlobalManager.TelemetryManager; the static calls do
    /// nothing while there is none.
    /// </summary>
    public class TelemetryManager : MonoBehaviour
    {
        private const string BuildTypeDevelopment = "development";
        private const string BuildTypeRelease = "release";

        [SerializeField]
        private TelemetryConfig _config;

        [SerializeField]
        private RunTelemetryCollector _runCollector;

        // Null while telemetry is off for this build.
        private TelemetryState _state;

        // The campaign the running game wears, set before its account loads.
        private string _campaignId;
        private bool _migratedFromLegacy;

        // Until the account has loaded, the buffer is not flushed on size, so a payload's envelope
        // never describes a half-loaded guild.
        private bool _campaignLoaded;

        private bool _consentAsked;
        private bool _sending;
        private long _lastQueueTicks;

        public RunTelemetryCollector RunCollector => _runCollector;

        /// <summary>True whenever telemetry is on for this build: both modes let the player change the answer.</summary>
        public bool OffersConsentChoice => _state != null;

        public TelemetryConsent Consent => _state.Consent;

        private bool IsEnabledForThisBuild => _config != null && (!Application.isEditor || _config.EnableInEditor);

        private bool IsRecording => _state != null && _state.Consent == TelemetryConsent.Granted;

        // The Editor counts as a development build.
        private static bool IsDevelopment => Debug.isDebugBuild || Application.isEditor;

        private string Endpoint => IsDevelopment ? _config.DevEndpoint : _config.ReleaseEndpoint;

        private static TelemetryManager Live => GlobalManager.Instance != null ? GlobalManager.TelemetryManager : null;

        private void Awake()
        {
            if (IsEnabledForThisBuild)
            {
                _state = TelemetryState.Load(_config.ConsentMode);
                if (_state.ResetByModeChange)
                {
                    // Nothing recorded under the old mode but its deletion requests survives the switch.
                    TelemetryPaths.DeleteQueue();
                    TelemetryPaths.DeleteEconomyBuffers();
                    _state.Save();
                }
            }

            GameEventDispatcher.OnLocalizationLoaded += OnLocalizationLoaded;
        }

        private void OnDestroy()
        {
            GameEventDispatcher.OnLocalizationLoaded -= OnLocalizationLoaded;
        }

        private void Start()
        {
            // The dialog's texts need the tables, which may have loaded before this manager subscribed.
            LocalizationManager localization = GlobalManager.LocalizationManager;
            if (localization != null && localization.TablesLoaded)
            {
                AskForConsent();
            }

            StartSending();
        }

        private void OnDisable()
        {
            // Coroutines stop with the component.
            _sending = false;
        }

        private void OnLocalizationLoaded(LocalizationLoadedEvent eventData)
        {
            AskForConsent();
        }

        // ---- Consent ----

        // Once a session, and only while no answer is stored: the notice in Notice mode, the question in OptIn mode.
        private void AskForConsent()
        {
            if (_consentAsked || _state == null || _state.Consent != TelemetryConsent.Unknown)
            {
                return;
            }

            TelemetryConsentDialogController dialog = GlobalManager.TelemetryConsentDialogController;
            if (dialog == null)
            {
                return;
            }

            _consentAsked = _config.ConsentMode == TelemetryConsentMode.Notice
                ? dialog.OpenNotice(OnNoticeAcknowledged)
                : dialog.OpenQuestion(null, _config.PrivacyNoteUrl, AnswerOptIn, AnswerOptOut);
        }

        private void OnNoticeAcknowledged()
        {
            _state.NoticeShown = true;
            // Tracking runs from the acknowledgement on, unless the player has already turned it off.
            if (_state.Consent == TelemetryConsent.Unknown)
            {
                _state.Consent = TelemetryConsent.Granted;
            }
            _state.Save();
            StartSending();
        }

        public void AnswerOptIn()
        {
            _state.Consent = TelemetryConsent.Granted;
            _state.Save();
            Log("consent granted");
            StartSending();
        }

        // What was buffered or queued is dropped with the answer; recorded deletion requests are kept
        // for a later opt-in.
        public void AnswerOptOut()
        {
            _state.Consent = TelemetryConsent.Denied;
            _state.Save();
            TelemetryPaths.DeleteQueue();
            TelemetryPaths.DeleteEconomyBuffers();
            Log("consent denied, queue and buffers deleted");
        }

        // The question with the current answer on its status line, in either mode.
        public void OpenConsentChoice()
        {
            TelemetryConsentDialogController dialog = GlobalManager.TelemetryConsentDialogController;
            if (dialog == null)
            {
                return;
            }

            bool? current = _state.Consent == TelemetryConsent.Unknown ? (bool?)null : _state.Consent == TelemetryConsent.Granted;
            dialog.OpenQuestion(current, _config.PrivacyNoteUrl, AnswerOptIn, AnswerOptOut);
        }

        // ---- Campaigns ----

        public static void ActivateCampaign(string campaignId, bool migratedFromLegacy)
        {
            TelemetryManager manager = Live;
            if (manager == null)
            {
                return;
            }
            manager._campaignId = campaignId;
            manager._migratedFromLegacy = migratedFromLegacy;
            manager._campaignLoaded = false;
        }

        public static void NotifyCampaignLoaded()
        {
            TelemetryManager manager = Live;
            if (manager == null)
            {
                return;
            }
            manager._campaignLoaded = true;
            // Events the load recorded wait for the loaded account before a size flush.
            if (manager.IsRecording && !string.IsNullOrEmpty(manager._campaignId) && manager.BufferIsFull(manager._campaignId))
            {
                manager.Flush(manager._campaignId, out _, out _);
            }
            manager.StartSending();
        }

        public static void FlushCurrentCampaign()
        {
            TelemetryManager manager = Live;
            if (manager != null && manager.IsRecording && !string.IsNullOrEmpty(manager._campaignId))
            {
                manager.Flush(manager._campaignId, out _, out _);
            }
        }

        // A deletion request: a campaign_deleted event closes the campaign's buffer, which is flushed at
        // once. The payload is kept in the state until the server has accepted it.
        public static void RecordCampaignDeleted(string campaignId)
        {
            TelemetryManager manager = Live;
            if (manager != null)
            {
                manager.DeleteCampaign(campaignId);
            }
        }

        private void DeleteCampaign(string campaignId)
        {
            if (!IsRecording || _state.IsPendingDeletion(campaignId))
            {
                return;
            }

            if (campaignId == _campaignId)
            {
                _campaignId = null;
            }

            // A campaign without an entry never had anything recorded, so the server holds nothing of it.
            TelemetryCampaignEntry entry = _state.FindCampaign(campaignId);
            if (entry == null)
            {
                return;
            }

            if (!Buffer(campaignId, entry, new EconomyEventRecord { Action = EconomyEventRecord.ActionCampaignDeleted }))
            {
                return;
            }

            if (Flush(campaignId, out string payload, out string queueFile))
            {
                _state.PendingDeletions.Add(new TelemetryPendingDeletion
                {
                    CampaignId = campaignId,
                    Payload = payload,
                    QueueFile = Path.GetFileName(queueFile)
                });
                _state.Campaigns.Remove(entry);
                _state.Save();
            }
        }

        // ---- Economy events ----

        public static void RecordBuy(ItemId itemId, int quantity, int unitPrice)
        {
            Record(new EconomyEventRecord { Action = EconomyEventRecord.ActionBuy, ItemId = itemId.ToString(), Quantity = quantity, UnitPrice = unitPrice });
        }

        public static void RecordSell(ItemId itemId, int quantity, int unitPrice)
        {
            Record(new EconomyEventRecord { Action = EconomyEventRecord.ActionSell, ItemId = itemId.ToString(), Quantity = quantity, UnitPrice = unitPrice });
        }

        public static void RecordCraft(RecipeId recipeId, int crafts, int outcomeQuantity, int spentXp)
        {
            Record(new EconomyEventRecord { Action = EconomyEventRecord.ActionCraft, RecipeId = recipeId.ToString(), Crafts = crafts, Produced = outcomeQuantity, PxSpent = spentXp });
        }

        public static void RecordPxSeeded(int lifetimeXp)
        {
            Record(new EconomyEventRecord { Action = EconomyEventRecord.ActionPxSeeded, Px = lifetimeXp });
        }

        public static void RecordQuestReward(string questId, int gold, int xp)
        {
            Record(new EconomyEventRecord { Action = EconomyEventRecord.ActionQuestReward, QuestId = questId, Gold = gold, Px = xp });
        }

        public static void RecordQuestCompleted(string questId)
        {
            Record(new EconomyEventRecord { Action = EconomyEventRecord.ActionQuestCompleted, QuestId = questId });
        }

        public static void RecordGuildRenamed(string guildName)
        {
            Record(new EconomyEventRecord { Action = EconomyEventRecord.ActionGuildRenamed, GuildName = guildName });
        }

        public static void RecordCardResearch(LibraryResearchType type, LibraryShelfId shelfId, HeroId heroId, CardId cardId, List<(ItemId item, int quantity)> totals)
        {
            Record(new EconomyEventRecord
            {
                Action = EconomyEventRecord.ActionCardResearch,
                ResearchType = type.ToString(),
                ShelfId = shelfId.ToString(),
                HeroId = heroId.ToString(),
                CardId = cardId.ToString(),
                Cost = Cost(totals)
            });
        }

        public static void RecordCardUpgrade(CardId cardId, HeroId heroId, int nextLevel, List<(ItemId item, int quantity)> totals)
        {
            Record(new EconomyEventRecord
            {
                Action = EconomyEventRecord.ActionCardUpgrade,
                HeroId = heroId.ToString(),
                CardId = cardId.ToString(),
                Level = nextLevel,
                Cost = Cost(totals)
            });
        }

        private static List<EconomyCostEntry> Cost(List<(ItemId item, int quantity)> totals)
        {
            List<EconomyCostEntry> cost = new List<EconomyCostEntry>();
            foreach ((ItemId item, int quantity) in totals)
            {
                cost.Add(new EconomyCostEntry { ItemId = item.ToString(), Quantity = quantity });
            }
            return cost;
        }

        // Into the current campaign's buffer; a priority action or a full buffer flushes it.
        private static void Record(EconomyEventRecord record)
        {
            TelemetryManager manager = Live;
            if (manager == null || !manager.IsRecording || string.IsNullOrEmpty(manager._campaignId)
                || manager._state.IsPendingDeletion(manager._campaignId))
            {
                return;
            }

            string campaignId = manager._campaignId;
            TelemetryCampaignEntry entry = manager._state.FindCampaign(campaignId) ?? manager.AddCampaign(campaignId);
            if (!manager.Buffer(campaignId, entry, record))
            {
                return;
            }

            if (EconomyEventRecord.IsPriority(record.Action) || (manager._campaignLoaded && manager.BufferIsFull(campaignId)))
            {
                manager.Flush(campaignId, out _, out _);
            }
        }

        private bool BufferIsFull(string campaignId)
        {
            return TelemetryPaths.ReadLines(TelemetryPaths.EconomyBufferFileFor(campaignId)).Length >= _config.EconomyFlushSize;
        }

        // Numbers and stamps the event, then appends it as one JSON line to the campaign's buffer.
        private bool Buffer(string campaignId, TelemetryCampaignEntry entry, EconomyEventRecord record)
        {
            entry.EconomySequence++;
            record.Sequence = entry.EconomySequence;
            record.TimeUnixSeconds = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            // The figures after the event, when the account in the scene is this campaign's.
            AccountData account = AccountOf(campaignId);
            if (account != null)
            {
                record.PlayTimeSeconds = (long)account.PlayTimeSeconds;
                record.GuildLevel = account.GuildLevel;
                record.GoldAfter = VaultGold();
                // The balance means something only once the spendable pool has been seeded.
                record.HasPxBalanceAfter = account.SpendableXpSeeded;
                record.PxBalanceAfter = account.SpendableXp;
            }

            _state.Save();
            return TelemetryPaths.TryAppendLine(TelemetryPaths.EconomyBufferFileFor(campaignId), JsonUtility.ToJson(record));
        }

        // Turns the campaign's buffer into one economy payload in the queue. The buffer is removed only
        // once the payload is queued.
        private bool Flush(string campaignId, out string payload, out string queueFile)
        {
            payload = null;
            queueFile = null;

            string bufferFile = TelemetryPaths.EconomyBufferFileFor(campaignId);
            List<EconomyEventRecord> events = new List<EconomyEventRecord>();
            foreach (string line in TelemetryPaths.ReadLines(bufferFile))
            {
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }
                try
                {
                    EconomyEventRecord record = JsonUtility.FromJson<EconomyEventRecord>(line);
                    if (record != null)
                    {
                        events.Add(record);
                    }
                }
                catch (Exception)
                {
                    // A torn last line from a killed process is skipped.
                }
            }

            TelemetryCampaignEntry entry = _state.FindCampaign(campaignId);
            if (events.Count == 0 || entry == null)
            {
                TelemetryPaths.TryDelete(bufferFile);
                return false;
            }

            payload = TelemetryPayloads.Economy(Envelope(campaignId, entry), events);
            queueFile = Enqueue(payload);
            if (queueFile == null)
            {
                return false;
            }

            TelemetryPaths.TryDelete(bufferFile);
            Log("flushed " + events.Count + " economy events of " + campaignId);
            StartSending();
            return true;
        }

        // ---- Runs ----

        public static void ReportRunEnd(IReadOnlyList<ItemStack> bankedLoot, IReadOnlyList<ItemStack> foundGear)
        {
            TelemetryManager manager = Live;
            if (manager != null)
            {
                manager.ReportRun(bankedLoot, foundGear);
            }
        }

        private void ReportRun(IReadOnlyList<ItemStack> bankedLoot, IReadOnlyList<ItemStack> foundGear)
        {
            if (!IsRecording || string.IsNullOrEmpty(_campaignId) || _state.IsPendingDeletion(_campaignId))
            {
                return;
            }

            TelemetryCampaignEntry entry = _state.FindCampaign(_campaignId) ?? AddCampaign(_campaignId);
            RunTelemetrySnapshot run = _runCollector != null ? _runCollector.CaptureSnapshot() : new RunTelemetrySnapshot();
            string payload = TelemetryPayloads.Run(Envelope(_campaignId, entry), run, BuildRunResult(bankedLoot, foundGear));
            if (Enqueue(payload) != null)
            {
                Log("queued the run " + run.RunId);
                StartSending();
            }
        }

        private static RunResult BuildRunResult(IReadOnlyList<ItemStack> bankedLoot, IReadOnlyList<ItemStack> foundGear)
        {
            GameContext context = GlobalManager.GameContext;
            GameManager gameManager = GlobalManager.GameManager;
            PlayerInstance player = context.PlayerInstance;
            RunExperienceTransfer transfer = context.LastRunExperienceTransfer;
            GameModeEnum mode = context.GameMode;

            return new RunResult
            {
                EndedAtUnixSeconds = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                Mode = mode,
                // The dungeon's setup tag is its identity; an infinite dungeon has none.
                DungeonId = mode == GameModeEnum.INFINITE ? string.Empty : context.CurrentDungeonTag,
                DungeonLevel = mode == GameModeEnum.FLOORS ? context.DungeonLevel : 0,
                LastFloorReached = gameManager != null && gameManager.IsOnLastFloor,
                ShiftCount = context.DungeonShiftCount,
                Turns = context.GameTurnNumber,
                Outcome = context.EndOutcome,
                PlayerDead = player.UnitHP <= 0,
                // The gold the hero carried out, as the account's gold-looted total counts it, and the
                // part of it that landed in the vault.
                GoldLooted = player.GetResource(ResourceTypeEnum.GOLD),
                GoldEarned = GoldIn(bankedLoot),
                PxEarned = transfer.BaseXp,
                DungeonTier = transfer.Tier,
                XpTransferPercent = transfer.Percent,
                PxTransferred = transfer.TransferredXp,
                Loot = Loot(bankedLoot, foundGear)
            };
        }

        private static int GoldIn(IReadOnlyList<ItemStack> stacks)
        {
            int gold = 0;
            foreach (ItemStack stack in stacks)
            {
                if (stack.definition.Id == ItemId.ITEM_GOLD_COIN)
                {
                    gold += stack.quantity;
                }
            }
            return gold;
        }

        // One entry per item id, the vaulted loot and the banked gear together.
        private static List<RunLootEntry> Loot(IReadOnlyList<ItemStack> bankedLoot, IReadOnlyList<ItemStack> foundGear)
        {
            List<RunLootEntry> loot = new List<RunLootEntry>();
            foreach (IReadOnlyList<ItemStack> stacks in new[] { bankedLoot, foundGear })
            {
                foreach (ItemStack stack in stacks)
                {
                    string id = stack.definition.Id.ToString();
                    int index = loot.FindIndex(entry => entry.Id == id);
                    if (index >= 0)
                    {
                        RunLootEntry entry = loot[index];
                        entry.Count += stack.quantity;
                        loot[index] = entry;
                    }
                    else
                    {
                        loot.Add(new RunLootEntry { Id = id, Count = stack.quantity });
                    }
                }
            }
            return loot;
        }

        // ---- Ids and envelope ----

        // The install id is the device's player part followed by the campaign part. The campaign made from
        // the pre-campaign save carries on under the legacy id, with its buffer and event counter.
        private TelemetryCampaignEntry AddCampaign(string campaignId)
        {
            if (!TelemetryState.IsIdPart(_state.PlayerPart))
            {
                _state.PlayerPart = NewIdPart();
            }

            TelemetryCampaignEntry entry = new TelemetryCampaignEntry { CampaignId = campaignId };
            string legacyPart = _state.LegacyCampaignPart;
            if (_migratedFromLegacy && legacyPart != null
                && !_state.Campaigns.Exists(other => other.CampaignPart == legacyPart))
            {
                entry.CampaignPart = legacyPart;
                entry.EconomySequence = _state.EconomySequence;
                TelemetryPaths.TryMove(TelemetryPaths.LegacyEconomyBufferFile, TelemetryPaths.EconomyBufferFileFor(campaignId));
            }
            else
            {
                entry.CampaignPart = NewIdPart();
            }

            _state.Campaigns.Add(entry);
            _state.Save();
            return entry;
        }

        private static string NewIdPart()
        {
            return Guid.NewGuid().ToString("N").Substring(0, TelemetryState.IdPartLength);
        }

        private TelemetryEnvelope Envelope(string campaignId, TelemetryCampaignEntry entry)
        {
            TelemetryEnvelope envelope = new TelemetryEnvelope
            {
                GameVersion = Application.version,
                BuildType = IsDevelopment ? BuildTypeDevelopment : BuildTypeRelease,
                Platform = Application.platform.ToString(),
                Locale = LocalizationSettings.SelectedLocale != null ? LocalizationSettings.SelectedLocale.Identifier.Code : string.Empty,
                InstallId = _state.PlayerPart + entry.CampaignPart,
                CampaignId = campaignId,
                SentAtUnixSeconds = DateTimeOffset.UtcNow.ToUnixTimeSeconds()
            };

            // A campaign that is not the one in the scene goes out with an empty guild.
            AccountData account = AccountOf(campaignId);
            if (account != null)
            {
                envelope.GuildPrestigeLevel = account.GuildLevel;
                envelope.GuildPx = account.Xp;
                envelope.GuildVaultGold = VaultGold();
                envelope.GuildPxBalance = account.SpendableXp;
            }
            return envelope;
        }

        private static AccountData AccountOf(string campaignId)
        {
            AccountData account = GlobalManager.GameContext.AccountData;
            return account != null && account.CampaignId == campaignId ? account : null;
        }

        private static int VaultGold()
        {
            GuildLogic guild = GlobalManager.GuildLogic;
            return guild != null ? guild.GetResourceAmount(GuildResourceTypeEnum.GOLD) : 0;
        }

        // ---- Queue ----

        // Writes the payload gzip'd as the newest queue file, then drops the oldest files beyond the
        // capacity. Returns the file's path, or null when it could not be written.
        private string Enqueue(string payload)
        {
            byte[] body;
            using (MemoryStream output = new MemoryStream())
            {
                using (GZipStream gzip = new GZipStream(output, CompressionMode.Compress))
                {
                    byte[] json = new UTF8Encoding(false).GetBytes(payload);
                    gzip.Write(json, 0, json.Length);
                }
                body = output.ToArray();
            }

            // Names sort by creation time, so the ordinal order of QueueFiles is oldest first.
            long ticks = Math.Max(DateTime.UtcNow.Ticks, _lastQueueTicks + 1);
            _lastQueueTicks = ticks;
            string path = Path.Combine(TelemetryPaths.QueueFolder, ticks.ToString("D19", CultureInfo.InvariantCulture) + TelemetryPaths.QueueFileExtension);
            if (!TelemetryPaths.TryWriteBytesAtomic(path, body))
            {
                Log("could not write " + path);
                return null;
            }
            Log("queued " + Path.GetFileName(path));

            string[] files = TelemetryPaths.QueueFiles();
            for (int i = 0; i < files.Length - _config.QueueCapacity; i++)
            {
                TelemetryPaths.TryDelete(files[i]);
                Log("queue full, dropped " + Path.GetFileName(files[i]));
            }
            return path;
        }

        // A deletion request whose queue file is gone (dropped from a full queue, or deleted on an
        // opt-out) is queued again from its kept payload.
        private void RequeuePendingDeletions()
        {
            bool changed = false;
            foreach (TelemetryPendingDeletion deletion in _state.PendingDeletions)
            {
                if (!string.IsNullOrEmpty(deletion.QueueFile) && File.Exists(Path.Combine(TelemetryPaths.QueueFolder, deletion.QueueFile)))
                {
                    continue;
                }
                string path = Enqueue(deletion.Payload);
                if (path != null)
                {
                    deletion.QueueFile = Path.GetFileName(path);
                    changed = true;
                }
            }
            if (changed)
            {
                _state.Save();
            }
        }

        // ---- Sending ----

        private bool CanSend => IsRecording && EndpointIsUsable(Endpoint);

        // Development builds may send over http; a release build needs https unless the config allows http.
        private bool EndpointIsUsable(string url)
        {
            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                return false;
            }
            if (uri.Scheme == Uri.UriSchemeHttps)
            {
                return true;
            }
            return uri.Scheme == Uri.UriSchemeHttp && (IsDevelopment || _config.AllowInsecureHttpInRelease);
        }

        private void StartSending()
        {
            if (_sending || !CanSend || !isActiveAndEnabled)
            {
                return;
            }
            _sending = true;
            StartCoroutine(SendQueue());
        }

        // Sends the queue oldest first, removing each file the server accepts. The first failure stops the
        // round and leaves the file queued; the next queued payload or the next launch tries again.
        private IEnumerator SendQueue()
        {
            RequeuePendingDeletions();

            while (CanSend)
            {
                string[] files = TelemetryPaths.QueueFiles();
                if (files.Length == 0)
                {
                    break;
                }

                string file = files[0];
                if (!TelemetryPaths.TryReadBytes(file, out byte[] body))
                {
                    Log("could not read " + file);
                    break;
                }

                string endpoint = Endpoint;
                bool accepted;
                using (UnityWebRequest request = new UnityWebRequest(endpoint, "POST"))
                {
                    request.uploadHandler = new UploadHandlerRaw(body);
                    request.timeout = _config.TimeoutSeconds;
                    request.SetRequestHeader("Content-Type", "application/json");
                    request.SetRequestHeader("Content-Encoding", "gzip");
                    request.SetRequestHeader("X-Signature", Sign(body));
#if DEVELOPMENT_BUILD || UNITY_EDITOR
                    // For a local https listener; this code is not compiled into release builds.
                    if (_config.AcceptSelfSignedInDevelopment)
                    {
                        request.certificateHandler = new AcceptAnyCertificate();
                    }
#endif

                    yield return request.SendWebRequest();

                    accepted = request.result == UnityWebRequest.Result.Success
                               && request.responseCode >= 200 && request.responseCode < 300;
                    if (!accepted)
                    {
                        Log("could not send " + Path.GetFileName(file) + " to " + endpoint
                            + " (" + request.result + ", " + request.responseCode + ") - it stays queued");
                    }
                }
                if (!accepted)
                {
                    break;
                }

                TelemetryPaths.TryDelete(file);
                string name = Path.GetFileName(file);
                Log("sent " + name);
                if (_state.PendingDeletions.RemoveAll(deletion => deletion.QueueFile == name) > 0)
                {
                    _state.Save();
                }
            }

            _sending = false;
        }

        // X-Signature: the lowercase hex HMAC-SHA256 of the request body exactly as sent (the gzip bytes),
        // keyed with the UTF-8 bytes of TelemetryConfig.HmacKey.
        private string Sign(byte[] body)
        {
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(_config.HmacKey)))
            {
                byte[] hash = hmac.ComputeHash(body);
                StringBuilder hex = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    hex.Append(b.ToString("x2", CultureInfo.InvariantCulture));
                }
                return hex.ToString();
            }
        }

#if DEVELOPMENT_BUILD || UNITY_EDITOR
        private sealed class AcceptAnyCertificate : CertificateHandler
        {
            protected override bool ValidateCertificate(byte[] certificateData)
            {
                return true;
            }
        }
#endif

        private void Log(string message)
        {
            // A server being down is an expected state: nothing is logged without VerboseLog.
            if (_config.VerboseLog)
            {
                Debug.Log("TELEMETRY : " + message);
            }
        }
    }
}
