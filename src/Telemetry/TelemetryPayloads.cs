/*
 * Turns run results and buffered economy events into telemetry-v1 JSON strings, one payload per
 * call, using TelemetryJsonWriter. Run and Economy both open a root object, write the shared
 * envelope through WriteEnvelope, and then write their own body under a key named after the
 * payload type. Run also works out the seed fields and a checksum from values it reads once into
 * locals, so the shipped fields and their derived values always agree. The Write* helpers hold no
 * state, and each one closes every object or array it opens.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Game.Save;
using Enums;

namespace Telemetry
{
    // Renders telemetry-v1 payloads by hand. Writing the JSON ourselves keeps the field order stable
    // and the wire format independent of how JsonUtility happens to serialize this week.
    //
    // Every count is written as a full `long`; timestamps are ISO-8601 UTC strings
    // (`sent_at`, `started_at`, `ended_at`, `time`).
    internal static class TelemetryPayloads
    {
        public const int SchemaVersion = 1;
        public const string TypeRun = "run";
        public const string TypeEconomy = "economy";

        // cause_of_end.kind values besides the damage kinds recorded on the run.
        public const string CauseRetreat = "retreat";
        public const string CauseObjectiveFailed = "objective_failed";

        /// <summary>
        /// The run body goes in a fixed order: identity and seed fields, then deck, outcome,
        /// counters, card and loot lists, and finally partial, debug and checksum.
        /// </summary>
        public static string Run(TelemetryEnvelope envelope, RunTelemetrySnapshot run, RunResult result)
        {
            long dungeonLevel = result.DungeonLevel;
            long shiftCount = result.ShiftCount;
            // The enum name is lowercased, so VICTORY becomes "victory". The same string is
            // written as "outcome" and passed to RunSeedTable.Index.
            string outcome = result.Outcome.ToString().ToLowerInvariant();

            // Computed once and read again where the field is written: the checksum must hash the
            // exact values shipped.
            long turns = result.Turns;
            // Math.Round rounds midpoints to even here, so 12.5 seconds ships as 12 and 13.5
            // seconds as 14.
            long durationSeconds = (long)Math.Round(run.PlaySeconds);
            long maxAp = run.MaxActionPointsReached;
            long kills = run.Kills;
            long damageTaken = run.DamageTaken;
            long resumeCount = run.ResumeCount;
            long goldLooted = result.GoldLooted;
            long goldEarned = result.GoldEarned;
            long pxEarned = result.PxEarned;
            bool debug = run.Debug;
            // Zero when rng_calls are zero, and shipped as zero rather than omitted.
            uint chestSeed = 0;
            uint encounterRoll = 0;
            // Its own column, not a checksum input.
            long rngCalls = 0;

            // No chest traffic means there is no seed provenance to record.
            if (run.RngCalls != 0)
            {
                // Raw draw plus install base.
                chestSeed = unchecked(run.ChestSeed + RunSeedTable.InstallBase(envelope.InstallId));
                rngCalls = run.RngCalls;
                // Each long is cast to uint and keeps only its low 32 bits, so a negative count
                // enters the roll as a large value. The outcome enters as the index RunSeedTable
                // gives for its string.
                encounterRoll = RunSeedTable.Roll(new uint[]
                {
                    chestSeed,
                    (uint)rngCalls,
                    (uint)turns,
                    (uint)kills,
                    (uint)damageTaken,
                    (uint)maxAp,
                    (uint)durationSeconds,
                    (uint)goldLooted,
                    (uint)goldEarned,
                    (uint)pxEarned,
                    (uint)dungeonLevel,
                    (uint)shiftCount,
                    (uint)resumeCount,
                    RunSeedTable.Index(outcome)
                });
            }

            // The root object opened on the next line stays open until just before ToString, and
            // every nested object and array in between is closed on its own.
            TelemetryJsonWriter writer = new TelemetryJsonWriter();
            writer.BeginObject();
            WriteEnvelope(writer, envelope, TypeRun);
            // The body object's key is the payload type, "run". It stays open across the helper
            // calls below and is closed by the EndObject after the checksum.
            writer.BeginObject(TypeRun)
                .Field("run_id", run.RunId)
                .Field("started_at", Iso(run.StartedAtUnixSeconds))
                .Field("ended_at", Iso(result.EndedAtUnixSeconds))
                .Field("mode", result.Mode.ToString())
                .Field("dungeon_id", result.DungeonId)
                .Field("dungeon_level", dungeonLevel)
                .Field("last_floor_reached", result.LastFloorReached)
                .Field("shift_count", shiftCount)
                .Field("chest_seed", chestSeed)
                .Field("encounter_roll", encounterRoll)
                .Field("rng_calls", rngCalls)
                .Field("hero", run.HeroId.ToString());
            WriteStrings(writer, "deck", run.DeckAtStart);
            // deck_levels is left out of the payload when HasDeckLevels is false. Each key is the
            // card id's ToString and its value is that card's level.
            if (run.HasDeckLevels)
            {
                writer.BeginObject("deck_levels");
                foreach (CardLevelEntry entry in run.DeckLevels)
                {
                    writer.Field(entry.Id.ToString(), entry.Level);
                }
                writer.EndObject();
            }
            WriteStrings(writer, "artifacts", run.ArtifactsAtStart);
            writer.Field("outcome", outcome);
            WriteCause(writer, run, result);
            writer.Field("turns", turns)
                .Field("duration_seconds", durationSeconds)
                .Field("max_ap", maxAp)
                .Field("kills", kills)
                .Field("damage_taken", damageTaken);
            WriteCardCounts(writer, "cards_played", run.CardsPlayed);
            WriteCardCounts(writer, "cards_discarded", run.CardsDiscarded);
            List<TrapJamEntry> trapJams = run.TrapJams;
            // trap_jams is left out entirely when the list is null or empty. The deck, artifacts,
            // card counts and loot arrays are different: they are always written, even when empty.
            if (trapJams != null && trapJams.Count > 0)
            {
                WriteTrapJams(writer, trapJams);
            }
            writer.Field("resume_count", resumeCount)
                .Field("gold_looted", goldLooted)
                .Field("gold_earned", goldEarned)
                .Field("px_earned", pxEarned);
            writer.Field("dungeon_tier", result.DungeonTier)
                .Field("xp_transfer_percent", result.XpTransferPercent)
                .Field("px_transferred", result.PxTransferred);
            WriteLoot(writer, result.Loot);
            writer.Field("partial", run.Partial)
                .Field("debug", debug)
                .Field("checksum", ComputeChecksum(turns, kills, damageTaken, maxAp, goldEarned, pxEarned))
                .EndObject();
            writer.EndObject();
            return writer.ToString();
        }

        // Must stay in step with the server's run_checksum().
        private static long ComputeChecksum(long turns, long kills, long damageTaken, long maxAp, long goldEarned, long pxEarned)
        {
            // Masking with 0xFFFF keeps the low 16 bits, so the result is always between 0 and
            // 65535. For example, turns 40, kills 12, damage 300, max AP 6, gold 70000 and px 200
            // add up to 70558, which masks to 70558 - 65536 = 5022.
            return (turns + kills + damageTaken + maxAp + goldEarned + pxEarned) & 0xFFFF;
        }

        public static string Economy(TelemetryEnvelope envelope, IReadOnlyList<EconomyEventRecord> events)
        {
            TelemetryJsonWriter writer = new TelemetryJsonWriter();
            writer.BeginObject();
            WriteEnvelope(writer, envelope, TypeEconomy);
            writer.BeginArray("events");
            foreach (EconomyEventRecord item in events)
            {
                // Every event opens with the same five fields: seq, time, play_time_seconds,
                // guild_level and action.
                writer.BeginObject()
                    .Field("seq", item.Sequence)
                    .Field("time", Iso(item.TimeUnixSeconds))
                    .Field("play_time_seconds", item.PlayTimeSeconds)
                    .Field("guild_level", item.GuildLevel)
                    .Field("action", item.Action);
                // Each action adds its own fields. An action with no case here, such as
                // campaign_deleted, gets only the common fields plus gold_after.
                switch (item.Action)
                {
                    case EconomyEventRecord.ActionBuy:
                    case EconomyEventRecord.ActionSell:
                        writer.Field("item_id", item.ItemId).Field("quantity", item.Quantity).Field("unit_price", item.UnitPrice);
                        break;
                    case EconomyEventRecord.ActionCraft:
                        writer.Field("recipe_id", item.RecipeId).Field("crafts", item.Crafts).Field("produced", item.Produced);
                        // px_spent is written only when it is positive, so a craft with zero or
                        // negative px spent leaves the field out.
                        if (item.PxSpent > 0)
                        {
                            writer.Field("px_spent", item.PxSpent);
                        }
                        break;
                    case EconomyEventRecord.ActionPxSeeded:
                        writer.Field("px", item.Px);
                        break;
                    case EconomyEventRecord.ActionQuestReward:
                        writer.Field("quest_id", item.QuestId).Field("gold", item.Gold).Field("px", item.Px);
                        break;
                    case EconomyEventRecord.ActionQuestCompleted:
                        writer.Field("quest_id", item.QuestId);
                        break;
                    case EconomyEventRecord.ActionGuildRenamed:
                        writer.Field("guild_name", item.GuildName);
                        break;
                    case EconomyEventRecord.ActionCardResearch:
                        writer.Field("research_type", item.ResearchType).Field("shelf_id", item.ShelfId).Field("hero", item.HeroId).Field("card_id", item.CardId);
                        // A cost array is always written for research and upgrade events, and it
                        // is empty when Cost is null.
                        WriteCost(writer, item.Cost);
                        break;
                    case EconomyEventRecord.ActionCardUpgrade:
                        writer.Field("hero", item.HeroId).Field("card_id", item.CardId).Field("level", item.Level);
                        WriteCost(writer, item.Cost);
                        break;
                }
                // gold_after is written for every event, whatever its action.
                writer.Field("gold_after", item.GoldAfter);
                if (item.HasPxBalanceAfter)
                {
                    writer.Field("px_balance_after", item.PxBalanceAfter);
                }
                writer.EndObject();
            }
            writer.EndArray();
            writer.EndObject();
            return writer.ToString();
        }

        private static void WriteEnvelope(TelemetryJsonWriter writer, TelemetryEnvelope envelope, string payloadType)
        {
            // These fields go into the root object the caller has already opened, ahead of the
            // payload-specific key. The guild figures go in a nested object that is closed here.
            writer.Field("schema_version", SchemaVersion)
                .Field("game_version", envelope.GameVersion)
                .Field("build_type", envelope.BuildType)
                .Field("platform", envelope.Platform)
                .Field("locale", envelope.Locale)
                .Field("install_id", envelope.InstallId)
                .Field("campaign_id", envelope.CampaignId)
                .Field("payload_type", payloadType)
                .Field("sent_at", Iso(envelope.SentAtUnixSeconds))
                .BeginObject("guild")
                .Field("prestige_level", envelope.GuildPrestigeLevel)
                .Field("px", envelope.GuildPx)
                .Field("vault_gold", envelope.GuildVaultGold)
                .Field("px_balance", envelope.GuildPxBalance)
                .EndObject();
        }

        private static void WriteCause(TelemetryJsonWriter writer, RunTelemetrySnapshot run, RunResult result)
        {
            string kind;
            string id = null;

            // VICTORY ships an explicit null cause_of_end. RETREAT ships kind "retreat". Any other
            // outcome uses the recorded damage kind only when the player is dead and a kind was
            // recorded; otherwise it uses "objective_failed".
            switch (result.Outcome)
            {
                case GameEndOutcome.VICTORY:
                    writer.Null("cause_of_end");
                    return;
                case GameEndOutcome.RETREAT:
                    kind = CauseRetreat;
                    break;
                default:
                    if (result.PlayerDead && !string.IsNullOrEmpty(run.LastDamageKind))
                    {
                        kind = run.LastDamageKind;
                        // The damage id is written only when it is non-empty, so a damage cause
                        // can ship with a kind alone.
                        id = run.LastDamageId;
                    }
                    else
                    {
                        kind = CauseObjectiveFailed;
                    }
                    break;
            }

            writer.BeginObject("cause_of_end").Field("kind", kind);
            if (!string.IsNullOrEmpty(id))
            {
                writer.Field("id", id);
            }
            writer.EndObject();
        }

        private static void WriteCost(TelemetryJsonWriter writer, List<EconomyCostEntry> cost)
        {
            writer.BeginArray("cost");
            if (cost != null)
            {
                foreach (EconomyCostEntry entry in cost)
                {
                    writer.BeginObject().Field("item_id", entry.ItemId).Field("quantity", entry.Quantity).EndObject();
                }
            }
            writer.EndArray();
        }

        private static void WriteStrings(TelemetryJsonWriter writer, string name, List<string> values)
        {
            // A null list still produces an empty array, so the key is always present.
            writer.BeginArray(name);
            if (values != null)
            {
                foreach (string value in values)
                {
                    writer.Value(value);
                }
            }
            writer.EndArray();
        }

        private static void WriteLoot(TelemetryJsonWriter writer, List<RunLootEntry> loot)
        {
            writer.BeginArray("loot");
            if (loot != null)
            {
                foreach (RunLootEntry entry in loot)
                {
                    writer.BeginObject().Field("id", entry.Id).Field("count", entry.Count).EndObject();
                }
            }
            writer.EndArray();
        }

        private static void WriteCardCounts(TelemetryJsonWriter writer, string name, List<CardCountEntry> counts)
        {
            writer.BeginArray(name);
            if (counts != null)
            {
                foreach (CardCountEntry entry in counts)
                {
                    writer.BeginObject().Field("id", entry.Key).Field("count", entry.Count).EndObject();
                }
            }
            writer.EndArray();
        }

        private static void WriteTrapJams(TelemetryJsonWriter writer, List<TrapJamEntry> trapJams)
        {
            writer.BeginArray("trap_jams");
            foreach (TrapJamEntry entry in trapJams)
            {
                // Null entries are skipped. A null card or trap name is written as an empty
                // string, so these fields never ship as JSON null.
                if (entry == null)
                {
                    continue;
                }
                writer.BeginObject()
                    .Field("card", entry.Card ?? string.Empty)
                    .Field("trap", entry.Trap ?? string.Empty)
                    .Field("trap_damage", entry.TrapDamage)
                    .Field("turns", entry.Turns)
                .EndObject();
            }
            writer.EndArray();
        }

        private static string Iso(long unixSeconds)
        {
            // Gives UTC at whole-second resolution with a literal Z suffix, fixed to the invariant
            // culture so device settings cannot change the digits. A value outside
            // DateTimeOffset's range throws, and nothing in this class catches it.
            return DateTimeOffset.FromUnixTimeSeconds(unixSeconds).UtcDateTime
                .ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
        }
    }
}
