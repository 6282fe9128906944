/*
 * Runs the program from a save written before campaigns and checks what telemetry does with the
 * economy event that opening the campaign records, under each consent answer. Play writes
 * accountData.json into the player's data folder, answers the consent dialog and continues the
 * campaign. The helpers then read the telemetry folder's state.json and queue, and the files the
 * collector received.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace Tests
{
    // Telemetry from the program's start. The save is one from the build before campaigns: it migrates into a
    // campaign, and opening that campaign seeds the spendable XP balance, recorded as a px_seeded economy event
    // (a new campaign starts seeded and records nothing).
    public class TelemetryTests
    {
        /// <summary>
        /// Each test appends the dialog's button name to this prefix, Agree or Decline.
        /// </summary>
        const string Answer = "click Canvas/TelemetryConsentDialog/";
        const string Continue = "click Canvas/RootMenu/Entries/Buttons/Continue";

        static string Play(Player player, params string[] lines)
        {
            Directory.CreateDirectory(player.DataPath);
            // The old-format account file must exist before the program starts, so the folder is
            // created first; the tests expect the program to seed 130 XP from this file.
            File.WriteAllText(Path.Combine(player.DataPath, "accountData.json"), "{\"VersionMajor\": 1, \"GuildLevel\": 2, \"Xp\": 30}");
            return player.Play(new[] { "wait 3", "screen" }.Concat(Player.Welcome).Concat(lines).Concat(new[] { "wait 2" }).ToArray());
        }

        static string Telemetry(Player player, string path) => Path.Combine(player.DataPath, "telemetry", path);

        /// <summary>
        /// An absent queue folder reads as no files, so Assert.Empty holds when nothing was ever
        /// queued, where Directory.GetFiles would throw.
        /// </summary>
        static string[] Queued(Player player) =>
            Directory.Exists(Telemetry(player, "queue")) ? Directory.GetFiles(Telemetry(player, "queue")) : new string[0];

        static string[] Received(Player player) =>
            Directory.Exists(player.ReceivedPath) ? Directory.GetFiles(player.ReceivedPath, "*.json") : new string[0];

        [Fact]
        public void AgreedEconomyEventIsFlushedSignedAndSent()
        {
            using var player = new Player();
            var output = Play(player, Answer + "Agree", Continue);

            Assert.Contains("Canvas/TelemetryConsentDialog/Body: May the game send anonymous gameplay statistics?", output);
            Assert.Contains("Seeded the spendable XP balance with the account's lifetime XP: 130", output);
            Assert.Contains("TELEMETRY : flushed 1 economy events", output);
            Assert.Contains("TELEMETRY : sent ", output);
            // Exactly one payload file must reach the collector, and it holds the single seeded
            // event.
            var received = Assert.Single(Received(player));
            using var payload = JsonDocument.Parse(File.ReadAllText(received));
            Assert.Equal("economy", payload.RootElement.GetProperty("payload_type").GetString());
            var seeded = Assert.Single(payload.RootElement.GetProperty("events").EnumerateArray());
            Assert.Equal("px_seeded", seeded.GetProperty("action").GetString());
            Assert.Equal(130, seeded.GetProperty("px").GetInt32());
            using var state = JsonDocument.Parse(File.ReadAllText(Telemetry(player, "state.json")));
            Assert.Equal(1, state.RootElement.GetProperty("Consent").GetInt32()); // Granted
            Assert.Empty(Queued(player));
        }

        [Fact]
        public void DeclinedNothingIsRecordedOrSent()
        {
            using var player = new Player();
            var output = Play(player, Answer + "Decline", Continue);

            Assert.Contains("CAMPAIGN : opened", output);
            Assert.Contains("Seeded the spendable XP balance", output);
            Assert.DoesNotContain("TELEMETRY : queued", output);
            Assert.Empty(Queued(player));
            // Declining creates no economy folder at all, not even an empty one.
            Assert.False(Directory.Exists(Telemetry(player, "economy")));
            Assert.Empty(Received(player));
        }

        // A campaign's deletion request recorded under the other consent mode, its queued file gone with the switch.
        [Fact]
        public void ADeletionRequestOutlivesAConsentModeChangeAndIsSent()
        {
            using var player = new Player();
            // An empty path yields the telemetry folder itself, which must exist before state.json
            // is written into it.
            Directory.CreateDirectory(Telemetry(player, ""));
            // The pending deletion names a queue file that does not exist, so its stored Payload
            // is the only copy left to send.
            File.WriteAllText(Telemetry(player, "state.json"), """
                {"ConsentMode": 0, "PendingDeletions": [{"CampaignId": "old", "QueueFile": "gone.json.gz",
                 "Payload": "{\"payload_type\":\"economy\",\"events\":[{\"action\":\"campaign_deleted\"}]}"}]}
                """);
            Play(player, Answer + "Agree", Continue);

            Assert.Contains(Received(player), path => File.ReadAllText(path).Contains("\"campaign_deleted\""));
            Assert.Empty(Queued(player));
        }

        [Fact]
        public void ServerDownLeavesThePayloadQueued()
        {
            using var player = new Player();
            player.Settings["PROGRAM_TELEMETRY_PORT"] = "47899"; // the collector elsewhere: nothing on the endpoint's port
            var output = Play(player, Answer + "Agree", Continue);

            Assert.Contains("- it stays queued", output);
            // The failed send leaves exactly one file in the queue and delivers nothing.
            Assert.Single(Queued(player));
            Assert.Empty(Received(player));
        }

        [Fact]
        public void FullQueueDropsTheOldestPayload()
        {
            using var player = new Player();
            player.Settings["PROGRAM_TELEMETRY_PORT"] = "47899";
            Directory.CreateDirectory(Telemetry(player, "queue"));
            // Fifty one-byte files named 1 to 50 and padded to 19 digits, so their names sort in
            // numeric order; old[0] is the one numbered 1.
            var old = Enumerable.Range(1, 50).Select(i => Telemetry(player, "queue/" + i.ToString("D19") + ".json.gz")).ToList();
            old.ForEach(path => File.WriteAllBytes(path, new byte[] { 0 }));
            var output = Play(player, Answer + "Agree", Continue);

            Assert.Contains("queue full, dropped " + Path.GetFileName(old[0]), output);
            // The new payload is queued and one file is dropped, so the count stays at 50.
            Assert.Equal(50, Queued(player).Length);
            // The file numbered 1 is removed and the one numbered 2 remains, so only the
            // first-numbered file went.
            Assert.False(File.Exists(old[0]));
            Assert.True(File.Exists(old[1]));
        }
    }
}
