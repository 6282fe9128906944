/*
 * Each test drives one or two sessions through Player.Play with scripted clicks, typing and screen
 * dumps, then checks the dumped texts and the JSON the program saved. Fresh campaigns use
 * NewCampaign with the welcome spliced in after the consent click; Migrated instead writes an old
 * account save of a chosen prestige and vault first. Json, Account and Vault read the saved files
 * once play ends. A second Play on the same Player reuses its data folder, kept until Dispose, so
 * it shows what a new session restores.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace Tests
{
    // The quests from the program's start (Assets/Quests/): the welcome over the root menu, the guild's opening quest on
    // the hub, whose turn-in registers the guild and asks its name on the guild card, and on the Quests tab the
    // objectives of the Abyss's depths (a run) and of the gem hoard (the vault), each paid by its report quest once done,
    // and the guild hall, closed below prestige 3; on the Alchemy tab, the alchemist's lesson. A quest's pages are
    // turned with its overlay's Complete button. The hub's Abyss is locked below prestige 2, the library's Upgrade tab
    // until the witch's quest (ObjectiveTests) is done, and the Quests tab notes that its quests wait for the charter.
    public class QuestTests
    {
        /// <summary>
        /// Path prefixes of the main menu's quest overlay, the registered guild's card and the
        /// Quests tab's board; screen lines are such paths followed by a child's name and its text.
        /// </summary>
        const string Overlay = "Canvas/MainMenu/QuestOverlay/Box/";
        const string Card = "Canvas/MainMenu/Hub/GuildInfo/Registered/";
        const string Board = "Canvas/MainMenu/Quests/Board/";
        /// <summary>
        /// Each click on Complete turns a page or, on a quest's last page, takes its first ending;
        /// Ongoing takes the second.
        /// </summary>
        const string Next = "click " + Overlay + "Complete";
        const string ToQuests = "click Canvas/MainMenu/Tabs/Quests";
        /// <summary>
        /// Item ids as saved vault slots carry them; Vault prints a slot as its id, an x and its
        /// quantity, so 100 gold reads 1100 x100.
        /// </summary>
        const int Gold = 1100, Gems = 2002, TomePages = 2008;

        /// <summary>
        /// A new campaign from a fresh folder: wait for the root menu, decline telemetry, then New
        /// campaign and its confirmation. Tests insert Player.Welcome after the first two steps, as
        /// the welcome covers the entries until turned in.
        /// </summary>
        static readonly string[] NewCampaign = { "wait 3", "click Canvas/TelemetryConsentDialog/Decline", "click Canvas/RootMenu/Entries/Buttons/NewCampaign",
            "click Canvas/ConfirmationDialog/Panel/Confirm", "wait 2" };

        /// <summary>
        /// For sessions after the first, which the tests expect to show the entries with no consent
        /// dialog or welcome to click.
        /// </summary>
        static readonly string[] Continue = { "wait 3", "click Canvas/RootMenu/Entries/Buttons/Continue", "wait 1" };

        // A campaign migrated from an old save of that prestige and guild vault, continued after the welcome.
        static string Migrated(Player player, int guildLevel, string vault, params string[] lines)
        {
            // The data folder does not exist before the first Play, and the save must be in place
            // before the program starts.
            Directory.CreateDirectory(player.DataPath);
            // Doubled braces are literal ones and vault is pasted as the Slots array's contents:
            // Migrated(player, 2, "") writes {"VersionMajor": 1, "GuildLevel": 2, "Xp": 30,
            // "Inventories": [{"Key": "GuildVault", "Slots": []}]}.
            File.WriteAllText(Path.Combine(player.DataPath, "accountData.json"), $"{{\"VersionMajor\": 1, \"GuildLevel\": {guildLevel}, \"Xp\": 30, " +
                $"\"Inventories\": [{{\"Key\": \"GuildVault\", \"Slots\": [{vault}]}}]}}");
            // The session declines telemetry, turns in the welcome, then continues; Continue waits
            // 3 seconds again before the test's own lines run.
            return player.Play(new[] { "wait 3", "click Canvas/TelemetryConsentDialog/Decline" }.Concat(Player.Welcome).Concat(Continue).Concat(lines).ToArray());
        }

        /// <summary>
        /// Searches every subfolder of the data folder; Single throws unless exactly one file
        /// matches, so a save written twice or not at all fails the test.
        /// </summary>
        static JsonElement Json(Player player, string pattern) => JsonDocument.Parse(File.ReadAllText(
            Directory.GetFiles(player.DataPath, pattern, SearchOption.AllDirectories).Single())).RootElement;

        static JsonElement Account(Player player) => Json(player, "accountData.json");

        /// <summary>
        /// Joins the guild vault's slots in saved order; an empty vault gives an empty string, and
        /// slots a quest emptied no longer appear.
        /// </summary>
        static string Vault(JsonElement account) => string.Join(", ", account.GetProperty("Inventories").EnumerateArray()
            .Single(i => i.GetProperty("Key").GetString() == "GuildVault").GetProperty("Slots").EnumerateArray()
            .Select(s => $"{s.GetProperty("ItemId").GetInt32()} x{s.GetProperty("Quantity").GetInt32()}"));

        [Fact]
        public void TheWelcomeStandsBeforeTheEntriesUntilTurnedInAndItsSecondEndingSkipsTheTutorials()
        {
            using var player = new Player();
            const string Welcome = "Canvas/RootMenu/QuestOverlay/Box/";
            // Screen 0 is the welcome's first page; after two Complete clicks screen 1 offers its
            // two endings, and Ongoing takes the second, so screen 2 shows the entries.
            var screens = Run.Screens(player.Play("wait 3", "click Canvas/TelemetryConsentDialog/Decline", "screen", "click " + Welcome + "Complete",
                "click " + Welcome + "Complete", "wait 0.5", "screen", "click " + Welcome + "Ongoing", "wait 0.5", "screen"));
            // A second session on the same folder, where the turned-in welcome must not return.
            var again = player.Play("wait 3", "screen");

            Assert.Contains(Welcome + "Title: ~ Welcome", screens[0]);
            Assert.Contains(Welcome + "Description: Traveller, the guild lands await you.", screens[0]);
            Assert.Contains(Welcome + "Complete/Label: Next", screens[0]);
            Assert.DoesNotContain("Canvas/RootMenu/Entries", screens[0]);
            Assert.Contains(Welcome + "Description: Will you take your first steps with a guide, or find your own way?", screens[1]);
            Assert.Contains(Welcome + "Complete/Label: With a guide", screens[1]);
            Assert.Contains(Welcome + "Ongoing/Label: My own way", screens[1]);
            Assert.DoesNotContain(Welcome, screens[2]);
            Assert.Contains("Canvas/RootMenu/Entries/Buttons/NewCampaign/Label: New campaign", screens[2]);
            // The welcome is kept account-wide in profile.json, together with the skip flag its
            // second ending sets.
            var profile = Json(player, "profile.json");
            Assert.Equal("quest_story_welcome", Assert.Single(profile.GetProperty("AccountWideQuests").EnumerateArray()).GetString());
            Assert.True(profile.GetProperty("SkipAllTutorials").GetBoolean());
            Assert.DoesNotContain(Welcome, again);
            Assert.Contains("Canvas/RootMenu/Entries/Buttons/NewCampaign/Label: New campaign", again);
        }

        [Fact]
        public void SigningTheOpeningQuestRegistersTheGuildUnderTheNameTypedAndPaysItsRewards()
        {
            using var player = new Player();
            // Screen 0 shows the hub under the charter's first page; two Nexts reach the page
            // offering Sign or the clerk, a third signs, and the guild's name is typed into the
            // card's input and confirmed with Enter.
            var screens = Run.Screens(player.Play(NewCampaign.Take(2).Concat(Player.Welcome).Concat(NewCampaign.Skip(2)).Concat(new[]
            {
                "screen", Next, Next, "wait 0.5", "screen", Next, "click " + Card + "Name/Input", "type Ironhold", "key Enter", "wait 0.5", "screen",
            }).ToArray()));
            // Continued in a new session, the name stays and the charter does not reopen.
            var again = player.Play(Continue.Append("screen").ToArray());

            Assert.Contains("Canvas/MainMenu/Hub/GuildInfo/Unregistered/Label: Your guild is not registered yet", screens[0]);
            Assert.Contains(Overlay + "Title: ~ The guild's charter", screens[0]);
            Assert.Contains(Overlay + "Rewards/Items/InventorySlot(Clone)/Quantity: 100", screens[0]);
            Assert.Contains(Overlay + "Rewards/Other/InventorySlot(Clone)/Quantity: 50", screens[0]);
            Assert.Contains("Canvas/MainMenu/Tabs/Dungeons/Alert/QuestAlert(Clone): !", screens[0]);
            Assert.Contains(Overlay + "Complete/Label: Sign", screens[1]);
            Assert.Contains(Overlay + "Ongoing/Label: Let the clerk write", screens[1]);
            Assert.Contains(Card + "GuildName: Ironhold", screens[2]);
            // The overlay's 100-item reward shows as the card's funds and as the vault's only slot
            // below; the Dungeons tab's quest alert is gone too.
            Assert.Contains(Card + "Funds/Value: 100", screens[2]);
            Assert.DoesNotContain("Unregistered", screens[2]);
            Assert.DoesNotContain(Overlay, screens[2]);
            Assert.DoesNotContain("Alert", screens[2]);
            var account = Account(player);
            Assert.Equal("Ironhold", account.GetProperty("GuildName").GetString());
            Assert.Equal(50, account.GetProperty("Xp").GetInt32());
            Assert.Equal($"{Gold} x100", Vault(account));
            Assert.Contains(Card + "GuildName: Ironhold", again);
            Assert.DoesNotContain(Overlay, again);
        }

        // The field selects its whole text when clicked, so a new name typed there replaces the old one.
        [Fact]
        public void ANameTypedOverTheGuildsNameRenamesIt()
        {
            using var player = new Player();
            // Registers as Ironhold, then Rename shows the input again; clicking it selects the
            // old name, so typing Stonewatch replaces it.
            var output = player.Play(NewCampaign.Take(2).Concat(Player.Welcome).Concat(NewCampaign.Skip(2)).Concat(new[]
            {
                Next, Next, Next, "click " + Card + "Name/Input", "type Ironhold", "key Enter", "wait 0.5",
                "click " + Card + "Name/Rename", "click " + Card + "Name/Input", "type Stonewatch", "key Enter", "wait 0.5", "screen",
            }).ToArray());

            Assert.Contains(Card + "GuildName: Stonewatch", Run.LastScreen(output));
            Assert.Equal("Stonewatch", Account(player).GetProperty("GuildName").GetString());
        }

        [Fact]
        public void TheClerksEndingRegistersTheUsualNameAndAnEmptyOrTooShortNameIsRefused()
        {
            using var player = new Player();
            // Ongoing on the charter's second page is the clerk's ending; then, each after Rename,
            // Enter on an empty input and on the two-letter name ab.
            var output = player.Play(NewCampaign.Take(2).Concat(Player.Welcome).Concat(NewCampaign.Skip(2)).Concat(new[]
            {
                Next, Next, "click " + Overlay + "Ongoing", "wait 0.5", "screen",
                "click " + Card + "Name/Rename", "click " + Card + "Name/Input", "key Enter", "wait 0.5",
                "click " + Card + "Name/Rename", "click " + Card + "Name/Input", "type ab", "key Enter", "wait 0.5", "screen",
            }).ToArray());
            var screens = Run.Screens(output);

            // The card shows Unnamed guild while the account keeps The Guild; both refused names
            // leave these as they were and close the input.
            Assert.Contains(Card + "GuildName: Unnamed guild", screens[0]);
            Assert.DoesNotContain(Card + "Name/Input", screens[0]);
            Assert.Contains(Card + "GuildName: Unnamed guild", screens[1]);
            Assert.DoesNotContain(Card + "Name/Input", screens[1]);
            Assert.Equal("The Guild", Account(player).GetProperty("GuildName").GetString());
        }

        [Fact]
        public void TheAbyssQuestAdvancesInARunAndItsReportPaysIntoTheVault()
        {
            using var player = new Player();
            const string Objective = Board + "AbyssDepths/QuestObjectiveWidget(Clone)/";
            // Leaves a run from its pause menu, goes from the summary back to the guild and shows
            // the Quests tab.
            string[] Leave = { "wait 3", "click Canvas/InGameMenu/Run/Pause", "wait 0.5", "click Canvas/InGameMenu/Pause/Leave", "wait 1",
                "click Canvas/InGameMenu/Summary/ToGuild", "wait 1", ToQuests, "wait 0.5", "screen" };
            string[] Explore = { "click Canvas/MainMenu/Tabs/Dungeons", "click Canvas/MainMenu/Hub/Abyss/New/Explore", "wait 1" };
            // A run left before its first tile stays at depth 1; the next one's corridor fills the first row and it sinks.
            var output = Migrated(player, 2, "", new[] { ToQuests, "wait 0.5", "screen" }.Concat(Explore).Concat(Leave).Concat(Explore)
                .Concat(Run.PlayCorridor(turns: 1)).Concat(Leave).Concat(new[] { Next, "wait 0.5", "screen" }).ToArray());
            // Screens: before any run, after the empty run, after the corridor run with the report
            // open, and after claiming it.
            var screens = Run.Screens(output);
            // A new session checks that the objective stays done and the claimed report does not
            // reopen.
            var again = player.Play(Continue.Concat(new[] { ToQuests, "wait 0.5", "screen" }).ToArray());

            Assert.Contains(Objective + "Description: Let the Abyss sink a level", screens[0]);
            Assert.Contains(Objective + "Progress: 0/2", screens[0]);
            Assert.DoesNotContain(Overlay, screens[0]);
            Assert.Contains(Objective + "Progress: 1/2", screens[1]);
            Assert.DoesNotContain(Objective + "Done: Done", screens[1]);
            Assert.DoesNotContain(Overlay, screens[1]);
            Assert.Contains(Objective + "Done: Done", screens[2]);
            Assert.Contains(Overlay + "Title: ~ Back from the Abyss", screens[2]);
            Assert.Contains(Overlay + "Complete/Label: Claim", screens[2]);
            Assert.DoesNotContain(Overlay, screens[3]);
            var account = Account(player);
            // The migrated vault was empty, so the report's two tome pages are its only slot.
            Assert.Equal($"{TomePages} x2", Vault(account));
            // 30 before, 20 for the tile the run explored, 100 for the report.
            Assert.Equal(150, account.GetProperty("Xp").GetInt32());
            Assert.Contains(Objective + "Done: Done", again);
            Assert.DoesNotContain(Overlay, again);
        }

        [Fact]
        public void TheGemReportOpensOnceTheVaultHoldsThreeGemsAndTakesThemForItsPay()
        {
            using var player = new Player();
            const string Objective = Board + "GemHoard/QuestObjectiveWidget(Clone)/";
            // 100 gold and 2 gems, one short of the objective; buying one gem at the market
            // completes it.
            var vault = $"{{\"SlotIndex\": 0, \"ItemId\": {Gold}, \"Quantity\": 100}}, {{\"SlotIndex\": 1, \"ItemId\": {Gems}, \"Quantity\": 2}}";
            // The Quests tab is shown before buying, after buying with the report open, and after
            // Next hands the gems over; inspect's output for the sparkles falls between the last
            // two screens.
            var screens = Run.Screens(Migrated(player, 2, vault, ToQuests, "wait 0.5", "screen", "click Canvas/MainMenu/Tabs/Market", "wait 0.5",
                "click Canvas/MainMenu/Market/Stock/Slots/InventorySlot(Clone)", "click Canvas/QuantityDialog/Panel/Confirm", "wait 0.5",
                ToQuests, "wait 0.5", "screen", Next, "inspect Canvas/UiParticles/Sparkles", "wait 0.5", "screen"));

            Assert.Contains(Objective + "Description: Keep 3 gems in the vault", screens[0]);
            Assert.Contains(Objective + "Progress: 2/3", screens[0]);
            Assert.DoesNotContain(Overlay, screens[0]);
            Assert.Contains(Objective + "Done: Done", screens[1]);
            Assert.Contains(Overlay + "Title: ~ The jeweller's order", screens[1]);
            Assert.Contains(Overlay + "Complete/Label: Hand over 3 gems", screens[1]);
            // Handing over all three gems empties their slot, which is why the vault below lists
            // gold alone.
            Assert.DoesNotContain(Overlay, screens[2]);
            // The gems handed over sparkle, their particles moved to the canvas's container.
            Assert.Contains("Canvas/UiParticles/Sparkles: position", string.Join("\n", screens));
            // 100 gold, 25 for the gem bought, 120 for the gems handed over.
            Assert.Equal($"{Gold} x195", Vault(Account(player)));
        }

        // The Alchemy tab's alchemist, once the guild is registered: her lesson's first ending teaches gem powder, its second
        // the waygate stone; either leaves two waygate stones and an iron passe-partout in the vault.
        [Fact]
        public void TheAlchemistOfARegisteredGuildTeachesTheRecipeHerLessonsEndingChoosesAndLeavesMissionItems()
        {
            using var first = new Player();
            using var second = new Player();
            const string Recipe = "Canvas/MainMenu/Alchemy/Recipes/Slots/RecipeListSlot(Clone)[2]/Name: ";
            // Opens Alchemy before registering, registers through the clerk's ending, returns to
            // Alchemy where the lesson opens, then turns its page and takes the given ending.
            string Lesson(Player player, string ending) => player.Play(NewCampaign.Take(2).Concat(Player.Welcome).Concat(NewCampaign.Skip(2)).Concat(new[]
            {
                "click Canvas/MainMenu/Tabs/Alchemy", "wait 0.5", "screen", "click Canvas/MainMenu/Tabs/Dungeons", Next, Next, "click " + Overlay + "Ongoing",
                "wait 0.5", "click Canvas/MainMenu/Tabs/Alchemy", "wait 0.5", "screen", Next, "click " + Overlay + ending, "wait 0.5", "screen",
            }).ToArray());
            // Complete takes the first ending, Ongoing the second, each on its own Player so the
            // two lessons share no save.
            var screens = Run.Screens(Lesson(first, "Complete"));
            var waygate = Run.LastScreen(Lesson(second, "Ongoing"));

            Assert.DoesNotContain(Overlay, screens[0]);
            Assert.Contains(Overlay + "Title: ~ The alchemist's lesson", screens[1]);
            Assert.Contains(Recipe + "<color=#FFFFFFFF>Gem powder</color>", screens[2]);
            Assert.Contains(Recipe + "<color=#FFFFFFFF>Waygate stone</color>", waygate);
            Assert.DoesNotContain(Overlay, waygate);
            // The charter's 100 gold, then the two mission items the lesson leaves.
            Assert.Equal($"{Gold} x100, 3000 x2, 3001 x1", Vault(Account(first)));
            Assert.Equal("1000, 2000", string.Join(", ", Account(second).GetProperty("UnlockedRecipeIds").EnumerateArray()));
        }

        [Fact]
        public void TheGuildHallStaysClosedBelowPrestigeThreeAndAtItWaitsForItsGold()
        {
            using var closed = new Player();
            using var open = new Player();
            // 150 gold, short of the 200 the hall asks; only the prestige differs between the two
            // players.
            var vault = $"{{\"SlotIndex\": 0, \"ItemId\": {Gold}, \"Quantity\": 150}}";
            var below = Migrated(closed, 2, vault, ToQuests, "wait 0.5", "screen");
            var at = Migrated(open, 3, vault, ToQuests, "wait 0.5", "screen");

            Assert.DoesNotContain(Overlay, Run.LastScreen(below));
            var screen = Run.LastScreen(at);
            Assert.Contains(Overlay + "Title: ~ A hall for the guild", screen);
            Assert.Contains(Overlay + "Complete/Label: Pay 200 gold", screen);
            Assert.Contains(Overlay + "Description: A guild of renown deserves a hall. The builders ask for gold.", screen);
            // Screens list clickable paths after Buttons:, each on its own line with two leading
            // spaces; Complete missing there means the hall cannot be paid with 150 gold.
            Assert.DoesNotContain("  " + Overlay + "Complete\n", screen.Substring(screen.IndexOf("Buttons:")));
            Assert.DoesNotContain("Name is null or empty", at);

            // With 200 gold the hall is paid: the gold goes, its prestige experience comes.
            using var rich = new Player();
            // At 200 gold, Next pays the hall at once, and the Quests tab shown afterwards has no
            // overlay.
            Assert.DoesNotContain(Overlay, Run.LastScreen(Migrated(rich, 3, vault.Replace("150", "200"), ToQuests, "wait 0.5", Next, "wait 0.5", ToQuests, "wait 0.5", "screen")));
            Assert.Equal("", Vault(Account(rich)));
            // 30 migrated experience plus 150 from the hall.
            Assert.Equal(180, Account(rich).GetProperty("Xp").GetInt32());
        }

        [Fact]
        public void TheAbyssStaysLockedBelowPrestigeTwoWithItsNeedsAndTheUpgradeTabUntilTheWitchsQuestIsDone()
        {
            using var player = new Player();
            const string Abyss = "Canvas/MainMenu/Hub/Abyss/New/";
            // Screens: the lock's tooltip at prestige 1, the library after clicking the greyed
            // Upgrade tab, the Quests tab, the Quests tab after the charter's clerk ending, the
            // hub, and the run Explore then starts.
            var screens = Run.Screens(Run.OpenHub("Decline", player, "{\"VersionMajor\": 1, \"GuildLevel\": 1, \"Xp\": 60}", "wait 1",
                "point " + Abyss + "Locked", "wait 1", "screen", "click " + Abyss + "Explore", "wait 1", "click Canvas/MainMenu/Tabs/Library", "wait 0.5",
                "click Canvas/MainMenu/Library/Tabs/Upgrade", "wait 0.5", "screen", ToQuests, "wait 0.5", "screen", "click Canvas/MainMenu/Tabs/Dungeons", "wait 0.5",
                Next, Next, "click " + Overlay + "Ongoing", "wait 0.5", ToQuests, "wait 0.5", "screen", "click Canvas/MainMenu/Tabs/Dungeons", "wait 0.5", "screen",
                "click " + Abyss + "Explore", "wait 1", "screen"));

            // At prestige 1 the lock's tooltip names what is missing, and Explore takes no click.
            Assert.Contains("Canvas/Tooltips/GenericTooltip/Name: Locked: needs", screens[0]);
            Assert.Contains("Canvas/Tooltips/GenericTooltip/Text: - Guild prestige 2", screens[0]);
            Assert.DoesNotContain("  " + Abyss + "Explore\n", screens[0]);
            Assert.Contains("Canvas/MainMenu/Library/Tabs/Locked: Upgrades open once the witch's quest is done", screens[1]);
            Assert.Contains("Canvas/MainMenu/Library/Research/Shelf/Title: Basics", screens[1]);
            Assert.DoesNotContain("Canvas/MainMenu/Library/Upgrade/", screens[1]);
            Assert.DoesNotContain("  Canvas/MainMenu/Library/Tabs/Upgrade\n", screens[1]);
            Assert.Contains("Canvas/MainMenu/Quests/Unregistered: Quests open to a registered guild: sign its charter on the hub", screens[2]);
            // The charter's prestige brings the guild to 2: the Abyss opens, and the Quests tab's notice is gone.
            Assert.DoesNotContain("Canvas/MainMenu/Quests/Unregistered", screens[3]);
            Assert.Contains("Canvas/MainMenu/Hub/GuildInfo/Registered/Prestige/Value: 2", screens[4]);
            // Explore is now listed among the clickable paths, so the next click starts a run, at
            // depth 1.
            Assert.Contains("  " + Abyss + "Explore\n", screens[4]);
            Assert.DoesNotContain("Canvas/Tooltips/GenericTooltip", screens[4]);
            Assert.Contains("Canvas/InGameMenu/Run/DepthMode/Depth/Value: 1", screens[5]);
        }
    }
}
