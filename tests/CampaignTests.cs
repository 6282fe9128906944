/*
 * Each test drives the game through one or more Player sessions of scripted commands, then checks
 * the printed log lines, the screen texts and the JSON files written under the player's data
 * folder. CreateCampaign runs the first session, answering consent and confirming a new campaign,
 * and CreatedId pulls the new campaign's id from its log. Later Play calls on the same Player find
 * that campaign, so the first session must run before any step that continues, loads or deletes
 * it. Index and Data read the files after a session has ended, so they show what that session left
 * behind.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    // The campaigns from the root menu of DungeonScene, as the player reaches it from the program's start: boot,
    // New campaign, and, started again on the same data folder, Continue, Load and Delete.
    public class CampaignTests
    {
        /// <summary>
        /// Prefix of the root menu's buttons; checking for it with DoesNotContain asserts that no
        /// entry button was printed at all.
        /// </summary>
        const string Entries = "Canvas/RootMenu/Entries/Buttons/";
        /// <summary>
        /// The unindexed row is the first; rows after it carry suffixes [2] to [5], which the Load
        /// test counts.
        /// </summary>
        const string FirstRow = "Canvas/RootMenu/CampaignList/Rows/CampaignSlotRow(Clone)/";
        /// <summary>
        /// A whole screen line, path and text together; its presence in the last screen shows that
        /// the hub opened.
        /// </summary>
        const string Hub = "Canvas/MainMenu/Hub/GuildInfo/Unregistered/Label: Your guild is not registered yet";

        // The first session: the consent answered, then New campaign confirmed. Returns its output.
        static string CreateCampaign(Player player) =>
            player.Play(new[] { "wait 3", "click Canvas/TelemetryConsentDialog/Decline" }.Concat(Player.Welcome).Concat(new[] {
                "click " + Entries + "NewCampaign", "screen", "click Canvas/ConfirmationDialog/Panel/Confirm", "wait 2", "screen" }).ToArray());

        /// <summary>
        /// Matches only a 32-digit lowercase hex id created in slot 1; on no match Groups[1].Value
        /// is an empty string, which is why callers assert NotEmpty.
        /// </summary>
        static string CreatedId(string output) => Regex.Match(output, @"CAMPAIGN : created ([0-9a-f]{32}) in slot 1\.").Groups[1].Value;

        static string Data(Player player, string path) => Path.Combine(player.DataPath, path);

        /// <summary>
        /// Parses index.json anew on each call, so it reflects the state after the latest session.
        /// </summary>
        static JsonElement Index(Player player) => JsonDocument.Parse(File.ReadAllText(Data(player, "campaigns/index.json"))).RootElement;

        // What the screen printed last.
        static string LastScreen(string output) => output.Substring(output.LastIndexOf("Screen texts:"));

        [Fact]
        public void BootShowsTheRootMenuWithNoCampaign()
        {
            using var player = new Player();
            // The trailing "screen" prints the root menu, the only way its buttons reach the
            // output.
            var output = player.Play(new[] { "wait 3" }.Concat(Player.Welcome).Append("screen").ToArray());

            Assert.Contains("Tables finished loading.", output);
            Assert.Contains(Entries + "NewCampaign/Label: New campaign", output);
            Assert.DoesNotContain(Entries + "Continue", output);
            Assert.DoesNotContain(Entries + "LoadCampaign", output);
            Assert.DoesNotContain("Canvas/MainMenu", output);
            // Booting alone already writes index.json, with an empty Campaigns array.
            Assert.Empty(Index(player).GetProperty("Campaigns").EnumerateArray());
        }

        [Fact]
        public void NewCampaignIsCreatedInAFreeSlotSavedAndShown()
        {
            using var player = new Player();
            var output = CreateCampaign(player);

            // CreateCampaign printed the screen before Confirm, so the dialog's text is in the
            // output.
            Assert.Contains("Canvas/ConfirmationDialog/Panel/Text: Start a new campaign?", output);
            var id = CreatedId(output);
            // Without this check, an empty id would still let the later Contains and Equal checks
            // run against a missing id.
            Assert.NotEmpty(id);
            Assert.Contains($"CAMPAIGN : opened {id} (slot 1, Created).", output);
            // Only the screen printed after Confirm counts, since an earlier screen showed the
            // root menu.
            var screen = LastScreen(output);
            Assert.Contains(Hub, screen);
            Assert.DoesNotContain("Canvas/RootMenu", screen);

            var index = Index(player);
            Assert.Equal(id, index.GetProperty("LastUsedCampaignId").GetString());
            var entry = Assert.Single(index.GetProperty("Campaigns").EnumerateArray());
            Assert.Equal(id, entry.GetProperty("CampaignId").GetString());
            Assert.Equal(1, entry.GetProperty("Slot").GetInt32());
            // Each campaign keeps its own accountData.json in a folder named by its id.
            using var account = JsonDocument.Parse(File.ReadAllText(Data(player, $"campaigns/{id}/accountData.json")));
            Assert.Equal(id, account.RootElement.GetProperty("CampaignId").GetString());
            Assert.Equal(1, account.RootElement.GetProperty("SlotIndex").GetInt32());
            Assert.Equal("The Guild", account.RootElement.GetProperty("GuildName").GetString());
            // The profile sits at the data folder's root, outside any campaign's folder.
            using var profile = JsonDocument.Parse(File.ReadAllText(Data(player, "profile.json")));
            Assert.Equal(1, profile.RootElement.GetProperty("VersionMajor").GetInt32());
        }

        [Fact]
        public void ContinueOpensTheLastCampaignAgain()
        {
            using var player = new Player();
            var id = CreatedId(CreateCampaign(player));
            // The first "screen" is taken before Continue, so the button's summary is printed
            // while the root menu is still shown.
            var output = player.Play("wait 3", "screen", "click " + Entries + "Continue", "wait 2", "screen");

            Assert.Contains(Entries + "Continue/Summary: Unnamed guild · Prestige 1 · 0h 00min", output);
            Assert.Contains($"CAMPAIGN : opened {id} (slot 1, Loaded).", output);
            Assert.Contains(Hub, LastScreen(output));
        }

        [Fact]
        public void LoadListsTheSlotsAndOpensOne()
        {
            using var player = new Player();
            var id = CreatedId(CreateCampaign(player));
            var output = player.Play("wait 3", "click " + Entries + "LoadCampaign", "screen", "click " + FirstRow + "Filled/Load", "wait 2", "screen");

            Assert.Contains("Canvas/RootMenu/CampaignList/Title: Load a campaign", output);
            Assert.Contains(FirstRow + "Slot: Slot 1", output);
            Assert.Contains(FirstRow + "Filled/Guild: Unnamed guild", output);
            Assert.Contains(FirstRow + "Filled/Load/Label: Load", output);
            // Rows 2 to 5 must each read Empty slot, which makes 4 matches; with the filled first
            // row that is five slots.
            Assert.Equal(4, Regex.Matches(output, Regex.Escape(FirstRow.TrimEnd('/')) + @"\[[2-5]\]/Empty/Text: Empty slot").Count);
            Assert.Contains(FirstRow.TrimEnd('/') + "[5]/Slot: Slot 5", output);
            Assert.Contains($"CAMPAIGN : opened {id} (slot 1, Loaded).", output);
            Assert.Contains(Hub, LastScreen(output));
        }

        [Fact]
        public void TheSecondRowLoadsAndDeletesTheSecondCampaign()
        {
            using var player = new Player();
            var first = CreatedId(CreateCampaign(player));
            // Slot 1 is taken by the first campaign, so the new one is expected in slot 2.
            var second = Regex.Match(player.Play("wait 3", "click " + Entries + "NewCampaign", "click Canvas/ConfirmationDialog/Panel/Confirm", "wait 2"),
                @"CAMPAIGN : created ([0-9a-f]{32}) in slot 2\.").Groups[1].Value;
            const string SecondRow = "Canvas/RootMenu/CampaignList/Rows/CampaignSlotRow(Clone)[2]/";
            var loaded = player.Play("wait 3", "click " + Entries + "LoadCampaign", "click " + SecondRow + "Filled/Load", "wait 2");
            // The second row is deleted in a session of its own, after the load session has ended.
            var deleted = player.Play("wait 3", "click " + Entries + "LoadCampaign", "click " + SecondRow + "Filled/Delete",
                "click Canvas/ConfirmationDialog/Panel/Confirm", "type delete", "click Canvas/TextInputDialog/Panel/Confirm", "wait 1", "screen");

            Assert.NotEmpty(second);
            Assert.Contains($"CAMPAIGN : opened {second} (slot 2, Loaded).", loaded);
            Assert.False(Directory.Exists(Data(player, $"campaigns/{second}")));
            // After the deletion the index keeps a single entry, and it is the first campaign.
            Assert.Equal(first, Assert.Single(Index(player).GetProperty("Campaigns").EnumerateArray()).GetProperty("CampaignId").GetString());
            // The list stays, alone: the entries do not come over it.
            Assert.Contains(FirstRow + "Filled/Load", LastScreen(deleted));
            Assert.DoesNotContain(Entries, LastScreen(deleted));
        }

        [Fact]
        public void DeleteAsksTwiceThenRemovesTheCampaignAndItsFolder()
        {
            using var player = new Player();
            var id = CreatedId(CreateCampaign(player));
            // Delete takes two steps: a Confirm click, then typing "delete" into the text input
            // before its own Confirm.
            var output = player.Play("wait 3", "click " + Entries + "LoadCampaign", "click " + FirstRow + "Filled/Delete", "screen",
                "click Canvas/ConfirmationDialog/Panel/Confirm", "screen", "type delete", "click Canvas/TextInputDialog/Panel/Confirm",
                "wait 1", "screen");

            Assert.Contains("Canvas/ConfirmationDialog/Panel/Text: Delete Unnamed guild? This cannot be undone.", output);
            Assert.Contains("Canvas/TextInputDialog/Panel/Title: Type delete to confirm", output);
            Assert.Contains($"CAMPAIGN : deleted {id}.", output);
            Assert.False(Directory.Exists(Data(player, $"campaigns/{id}")));
            Assert.Empty(Index(player).GetProperty("Campaigns").EnumerateArray());
            var screen = LastScreen(output);
            Assert.Contains(Entries + "NewCampaign/Label: New campaign", screen);
            Assert.DoesNotContain(Entries + "Continue", screen);
            // With no campaign left, the list closes and the entries return without Continue,
            // unlike the two-campaign case, where the list stays open.
            Assert.DoesNotContain("Canvas/RootMenu/CampaignList", screen);
        }
    }
}
