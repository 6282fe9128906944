using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace Tests
{
    // The hub's guild library from the program's start: a campaign migrated from an old save at guild level 1, whose
    // vault holds 100 gold and 5 tome pages, with 50 experience to spend. The Basics shelf is open from the start and
    // holds the Adventurer's Firebolt, Wall hammer and Early strike (owned), Shadow bolt, Soul tap, Summon door, Entangle,
    // Meddling tangle and Meditation (six cards a page), the Druid's cards and the Guild's Endless whacks; the Arcane shelf
    // (Soul burst, Shadow slash, Death promise, Blood pact, the sprouts, Mirror affliction, Shadow radiance, Sealed pact, Spirits flow, Life drain, Last word, Fear, Lightning and Minor healing, and the Druid's Wild form and Nature shield) opens at guild level 2. On Basics a random research
    // costs 2 tome pages and a targeted one 40 experience. Firebolt's first upgrade adds 1 to its damage of 3 for 20
    // gold, its second 2 more for 40 gold once the guild is at level 3.
    public class LibraryTests
    {
        const string Library = "Canvas/MainMenu/Library/";
        const string Shelves = Library + "Research/Shelves/Slots/";
        const string Shelf = Library + "Research/Shelf/";
        const string Cards = Shelf + "Targeted/Cards/";
        const string Study = Library + "Research/Study/";
        const string Pages = Shelf + "Targeted/Pagination/";
        const string Detail = Library + "Upgrade/Detail/";
        const string Confirmation = "Canvas/ConfirmationDialog/Panel/";
        const string Discovered = "Canvas/LibraryCardDiscoveredDialog/";
        const string Vault = "[{\"SlotIndex\": 0, \"ItemId\": 1100, \"Quantity\": 100}, {\"SlotIndex\": 1, \"ItemId\": 2008, \"Quantity\": 5}]";
        const int Firebolt = 1006, ShadowBolt = 1001, SoulTap = 1003;

        // The cards a random research on Basics may find, by name: their id and telemetry name.
        static readonly Dictionary<string, (int id, string name)> Findable = new Dictionary<string, (int, string)>
        {
            ["Shadow bolt"] = (ShadowBolt, "SHADOW_BOLT"), ["Soul tap"] = (SoulTap, "SOUL_TAP"), ["Summon door"] = (1007, "SUMMON_DOOR"),
            ["Entangle"] = (1013, "ENTANGLE"), ["Meddling tangle"] = (1029, "MEDDLING_TANGLE"), ["Meditation"] = (1030, "MEDITATION"),
        };

        // The campaign continued; the first start answers the telemetry question and goes through the welcome quest.
        static string[] Continue(string consent = "Decline", bool first = false) =>
            new[] { "wait 3", "click Canvas/TelemetryConsentDialog/" + consent }.Concat(first ? Player.Welcome : new string[0])
                .Concat(new[] { "click Canvas/RootMenu/Entries/Buttons/Continue", "wait 1" }).ToArray();

        static readonly string[] OpenLibrary = { "click Canvas/MainMenu/Tabs/Library", "wait 0.5" };

        // The first session, on the old save, answering the telemetry question so.
        static string Play(Player player, string consent, string account, params string[] lines)
        {
            Directory.CreateDirectory(player.DataPath);
            File.WriteAllText(Path.Combine(player.DataPath, "accountData.json"), account);
            return player.Play(Continue(consent, first: true).Concat(lines).ToArray());
        }

        // The same with 50 experience to spend, the telemetry declined and the library opened.
        static string PlayWithExperience(Player player, params string[] lines) => Play(player, "Decline",
            $"{{\"VersionMajor\": 1, \"GuildLevel\": 1, \"Xp\": 0, \"SpendableXp\": 50, \"SpendableXpSeeded\": true, \"Inventories\": [{{\"Key\": \"GuildVault\", \"Slots\": {Vault}}}]}}",
            OpenLibrary.Concat(lines).ToArray());

        // The texts a screen printed, by path, and its clickable buttons.
        static Dictionary<string, string> Texts(string screen) => screen.Split("Buttons:")[0].Split('\n')
            .Where(l => l.StartsWith("  ") && l.Contains(": ")).Select(l => l.Trim().Split(": ", 2)).ToDictionary(p => p[0], p => p[1]);

        static string[] Buttons(string screen) => screen.Split("Buttons:")[1].Split("Audio:")[0].Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();

        static int[] Ids(JsonElement account, string list) => account.GetProperty(list).EnumerateArray().Select(e => e.GetInt32()).ToArray();

        static int VaultQuantity(JsonElement account, int item) => account.GetProperty("Inventories").EnumerateArray()
            .Single(i => i.GetProperty("Key").GetString() == "GuildVault").GetProperty("Slots").EnumerateArray()
            .Where(s => s.GetProperty("ItemId").GetInt32() == item).Sum(s => s.GetProperty("Quantity").GetInt32());


        // The witch's quest done, which opens the Upgrade tab.
        const string WitchsQuestDone = "\"Properties\": [{\"Key\": \"quest_completed_quest_crypt_delve\", \"Value\": 1}], ";

        [Fact]
        public void TheLibraryShowsTheOpenAndLockedShelvesAndARandomResearchPaysAndShowsTheCardFound()
        {
            using var player = new Player();
            var output = Play(player, "Agree", $"{{\"VersionMajor\": 1, \"GuildLevel\": 1, \"Xp\": 0, \"Inventories\": [{{\"Key\": \"GuildVault\", \"Slots\": {Vault}}}]}}",
                OpenLibrary.Concat(new[] { "screen", "click " + Shelves + "LibraryShelfSlot(Clone)[2]", "click " + Shelf + "Random/Research", "screen",
                    "click " + Confirmation + "Confirm", "wait 0.5", "screen", "click " + Pages + "Next", "screen" }).ToArray());

            var screens = Run.Screens(output);
            var library = Texts(screens[0]);
            Assert.Equal(("Basics", "3/9 (6 to discover)"), (library[Shelves + "LibraryShelfSlot(Clone)/Name"], library[Shelves + "LibraryShelfSlot(Clone)/Detail"]));
            Assert.Equal(("Arcane", "Guild level 2"), (library[Shelves + "LibraryShelfSlot(Clone)[2]/Name"], library[Shelves + "LibraryShelfSlot(Clone)[2]/Detail"]));
            Assert.DoesNotContain(Shelves + "LibraryShelfSlot(Clone)[2]", Buttons(screens[0]));
            Assert.Equal(("Adventurer", "Cards of Adventurer"), (library[Library + "Heroes/Name"], library[Shelf + "CardsOf"]));
            Assert.Equal(new[] { "Soul tap", "Summon door", "Entangle", "Early strike", "Meddling tangle", "Meditation" }, library.Where(t => t.Key.StartsWith(Cards) && t.Key.EndsWith("/Name")).Select(t => t.Value));
            Assert.Equal("Page 1/2", library[Pages + "Page"]);
            Assert.Equal(new[] { "Shadow bolt", "Firebolt", "Wall hammer" }, Texts(screens[3]).Where(t => t.Key.StartsWith(Cards) && t.Key.EndsWith("/Name")).Select(t => t.Value));

            // The locked shelf's click changed nothing: the question is about the open shelf's research.
            var question = Texts(screens[1]);
            Assert.Equal("Basics", question[Shelf + "Title"]);
            Assert.Equal(("Pay this cost for a random research?", "5/2"), (question[Confirmation + "Text"], question[Confirmation + "Cost/CostWidget(Clone)/Quantity"]));

            var found = Texts(screens[2]);
            var card = found[Discovered + "Card/CardUI(Clone)/Name"];
            Assert.Contains(card, Findable.Keys);
            Assert.Equal(("Found on the shelf Basics:", "4/9 found on Basics"), (found[Discovered + "Header"], found[Discovered + "Progress"]));
            Assert.Equal("4/9 (5 to discover)", found[Shelves + "LibraryShelfSlot(Clone)/Detail"]);
            var account = RunEndTests.Account(player);
            Assert.Contains(Findable[card].id, Ids(account, "UnlockedCardIds"));
            Assert.All(Findable.Values.Where(c => c.name != Findable[card].name), c => Assert.DoesNotContain(c.id, Ids(account, "UnlockedCardIds")));
            Assert.Equal(3, VaultQuantity(account, 2008));
            var research = MarketTests.Events(player, "card_research");
            Assert.Equal(("RANDOM", "BASE", "ADVENTURER", Findable[card].name), (research.GetProperty("research_type").GetString(),
                research.GetProperty("shelf_id").GetString(), research.GetProperty("hero").GetString(), research.GetProperty("card_id").GetString()));

            // After a restart the card found is still there.
            var again = Texts(Run.LastScreen(player.Play(Continue().Concat(OpenLibrary).Concat(new[] { "screen" }).ToArray())));
            Assert.Equal("4/9 (5 to discover)", again[Shelves + "LibraryShelfSlot(Clone)/Detail"]);
        }

        // A card's Study opens its study screen in the shelf's place; its Study asks through the confirmation dialog.
        [Fact]
        public void ATargetedResearchUnlocksTheChosenCardAndOneThatCannotBePaidIsRefused()
        {
            using var player = new Player();
            var output = PlayWithExperience(player, "click " + Pages + "Next", "click " + Cards + "LibraryCardSlot(Clone)/Study", "screen", "click " + Study + "Study", "screen",
                "click " + Confirmation + "Confirm", "wait 0.5", "click " + Pages + "Previous", "click " + Cards + "LibraryCardSlot(Clone)/Study", "click " + Study + "Study", "screen",
                "click " + Study + "Back", "click " + Library + "Heroes/Buttons/LibraryHeroButton(Clone)[3]", "screen");

            var screens = Run.Screens(output);
            var study = Texts(screens[0]);
            Assert.Equal(("‹ Basics", "Shadow bolt", "On the shelf Basics", "Deck limit: 2", "Action points to play: 1", "To study it", "50/40"),
                (study[Study + "Back/Label"], study[Study + "Name"], study[Study + "Subtitle"], study[Study + "DeckLimit"], study[Study + "ApCost"],
                study[Study + "RequirementsTitle"], study[Study + "Cost/CostWidget(Clone)/Quantity"]));
            Assert.DoesNotContain(Shelf + "Title", study.Keys);
            var question = Texts(screens[1]);
            Assert.Equal(("Pay this cost to discover Shadow bolt?", "50/40"), (question[Confirmation + "Text"], question[Confirmation + "Cost/CostWidget(Clone)/Quantity"]));
            Assert.Contains("CARD_LIBRARY : TARGETED research of shelf BASE for ADVENTURER obtained SHADOW_BOLT", output);

            // Soul tap asks 40 of the 10 left: its study screen shows it, and its Study cannot be clicked.
            var refused = Texts(screens[2]);
            Assert.Equal(("Soul tap", "10/40"), (refused[Study + "Name"], refused[Study + "Cost/CostWidget(Clone)/Quantity"]));
            Assert.DoesNotContain(Study + "Study", Buttons(screens[2]));
            Assert.DoesNotContain(Confirmation + "Text", refused.Keys);
            Assert.Equal("4/9 (5 to discover)", refused[Shelves + "LibraryShelfSlot(Clone)/Detail"]);

            // Back on the shelf, the Guild, the selector's last, has its own card on it.
            var guild = Texts(screens[3]);
            Assert.Equal(("the Guild", "Cards of the Guild", "0/1 (1 to discover)"), (guild[Library + "Heroes/Name"], guild[Shelf + "CardsOf"], guild[Shelves + "LibraryShelfSlot(Clone)/Detail"]));
            Assert.Equal("Endless whacks", guild[Cards + "LibraryCardSlot(Clone)/Card/CardUI(Clone)/Name"]);
            var account = RunEndTests.Account(player);
            Assert.Contains(ShadowBolt, Ids(account, "UnlockedCardIds"));
            Assert.DoesNotContain(SoulTap, Ids(account, "UnlockedCardIds"));
            Assert.Equal(10, account.GetProperty("SpendableXp").GetInt32());
        }

        [Fact]
        public void UpgradingACardTakesItsCostAndShowsItsNewLevelAlsoInTheHandOfARun()
        {
            using var player = new Player();
            var output = Play(player, "Agree", $"{{\"VersionMajor\": 1, \"GuildLevel\": 1, \"Xp\": 0, {WitchsQuestDone}\"Inventories\": [{{\"Key\": \"GuildVault\", \"Slots\": {Vault}}}]}}",
                OpenLibrary.Concat(new[] { "click " + Library + "Tabs/Upgrade", "wait 0.5", "screen", "click " + Detail + "NextLevel/Upgrade", "wait 0.5", "screen",
                    "click Canvas/MainMenu/Tabs/Dungeons", "wait 0.5", "click Canvas/MainMenu/Hub/Crypt/New/Explore", "wait 1", "screen" }).ToArray());

            var screens = Run.Screens(output);
            var before = Texts(screens[0]);
            Assert.Equal(("Firebolt", "Can be upgraded", "Level 1/3"), (before[Library + "Upgrade/Slots/LibraryUpgradeSlot(Clone)/Name"],
                before[Library + "Upgrade/Slots/LibraryUpgradeSlot(Clone)/State"], before[Detail + "Level"]));
            Assert.Equal(("Deal 3 fire damage.", "Deal 4 fire damage."), (before[Detail + "Current/CardUI(Clone)/Description"], before[Detail + "Next/CardUI(Clone)/Description"]));
            Assert.Equal("Damage: 3 > <color=#AAFFAA>4</color>", before[Detail + "NextLevel/Differences"]);
            Assert.Equal("99+/20", before[Detail + "NextLevel/Cost/CostWidget(Clone)/Quantity"]);

            // At level 2 the next level asks for guild level 3: it is shown, and cannot be bought.
            var after = Texts(screens[1]);
            Assert.Equal(("Level 2/3", "II", "Requirements not met"), (after[Detail + "Level"], after[Detail + "Current/CardUI(Clone)/UpgradeMark"],
                after[Library + "Upgrade/Slots/LibraryUpgradeSlot(Clone)/State"]));
            Assert.Equal("Deal 6 fire damage. / Burns hotter.", after[Detail + "Next/CardUI(Clone)/Description"]);
            Assert.Equal("Guild level 3", after[Detail + "NextLevel/Requirements/Rows/LibraryUpgradeRequirementRow(Clone)/Text"]);
            Assert.DoesNotContain(Detail + "NextLevel/Upgrade", Buttons(screens[1]));

            var hand = Texts(screens[2]);
            Assert.Equal(("Firebolt", "Deal 4 fire damage.", "II"), (hand["Board/Dungeon/Hand/Cards/CombatSpellCard(Clone)/Name"],
                hand["Board/Dungeon/Hand/Cards/CombatSpellCard(Clone)/Description"], hand["Board/Dungeon/Hand/Cards/CombatSpellCard(Clone)/UpgradeMark"]));
            var account = RunEndTests.Account(player);
            var level = Assert.Single(account.GetProperty("CardLevels").EnumerateArray());
            Assert.Equal((Firebolt, 1), (level.GetProperty("Id").GetInt32(), level.GetProperty("Level").GetInt32()));
            Assert.Equal(80, VaultQuantity(account, 1100));
            var upgrade = MarketTests.Events(player, "card_upgrade");
            Assert.Equal(("FIREBOLT", 1), (upgrade.GetProperty("card_id").GetString(), upgrade.GetProperty("level").GetInt32()));
        }

        // Entangle, owned from a research: its upgrade adds a turn, for 20 gold.
        [Fact]
        public void AnUpgradeOfAStudiedCardNamesWhatItChangesAndAsksItsGold()
        {
            using var player = new Player();
            var screen = Run.LastScreen(Play(player, "Decline", $"{{\"VersionMajor\": 1, \"GuildLevel\": 1, \"Xp\": 0, {WitchsQuestDone}\"UnlockedCardIds\": [1013], " +
                $"\"Inventories\": [{{\"Key\": \"GuildVault\", \"Slots\": {Vault}}}]}}", OpenLibrary.Concat(new[] { "click " + Library + "Tabs/Upgrade", "wait 0.5", "screen" }).ToArray()));

            var texts = Texts(screen);
            Assert.Equal(("Entangle", "Can be upgraded"), (texts[Detail + "Title"], texts[Library + "Upgrade/Slots/LibraryUpgradeSlot(Clone)/State"]));
            Assert.Equal("Turns: 2 > <color=#AAFFAA>3</color>", texts[Detail + "NextLevel/Differences"]);
            Assert.Equal("99+/20", texts[Detail + "NextLevel/Cost/CostWidget(Clone)/Quantity"]);
            Assert.Contains(Detail + "NextLevel/Upgrade", Buttons(screen));
        }

        // The language switched to Italian on the hub's settings page: the library's tab, shelves and buttons speak it.
        [Fact]
        public void InItalianTheLibraryShowsItsItalianTexts()
        {
            using var player = new Player();
            const string Settings = "Canvas/MainMenu/Settings/";
            var output = Play(player, "Decline", "{\"VersionMajor\": 1, \"GuildLevel\": 1, \"Xp\": 0}", new[] { "click Canvas/MainMenu/Hub/Settings", "wait 0.2",
                "click " + Settings + "Game/game.language/Next", "wait 1.2", "click " + Settings + "Navigation/Back" }.Concat(OpenLibrary).Concat(new[] { "screen" }).ToArray());

            var library = Texts(Run.LastScreen(output));
            Assert.Equal(("Biblioteca", "Ricerca", "Potenziamento", "Vai al mazzo"), (library["Canvas/MainMenu/Tabs/Library/Label"],
                library[Library + "Tabs/Research/Label"], library[Library + "Tabs/Upgrade/Label"], library[Library + "Heroes/GoToDeck/Label"]));
            Assert.Equal(("Arcano", "Livello della gilda 2"), (library[Shelves + "LibraryShelfSlot(Clone)[2]/Name"], library[Shelves + "LibraryShelfSlot(Clone)[2]/Detail"]));
            Assert.Equal(("Carte per Avventuriero", "3/9 (6 da scoprire)", "Cerca"), (library[Shelf + "CardsOf"],
                library[Shelves + "LibraryShelfSlot(Clone)/Detail"], library[Shelf + "Random/Research/Label"]));
            Assert.DoesNotContain("Missing localization key", output);
        }

        [Fact]
        public void TheHerosDeckOpensTheLibrary()
        {
            using var player = new Player();
            var screen = Run.LastScreen(PlayWithExperience(player, "click Canvas/MainMenu/Tabs/Heroes", "wait 0.5",
                "click Canvas/MainMenu/Heroes/Hero/Tabs/Deck", "click Canvas/MainMenu/Heroes/Hero/Deck/Deck/GoToLibrary", "wait 0.5", "screen"));

            Assert.Equal("Basics", Texts(screen)[Shelf + "Title"]);
            Assert.DoesNotContain("Canvas/MainMenu/Heroes/", screen);
        }

        // The library's hero opens the Heroes tab on that hero's deck, the page opened for the first time and again.
        [Fact]
        public void TheLibrarysHeroOpensItsDeckButTheGuildHasNone()
        {
            using var player = new Player();
            const string Heroes = Library + "Heroes/", Deck = "Canvas/MainMenu/Heroes/Hero/Deck/";
            var output = PlayWithExperience(player, "click " + Heroes + "Buttons/LibraryHeroButton(Clone)[3]", "screen",
                "click " + Heroes + "Buttons/LibraryHeroButton(Clone)[2]", "click " + Heroes + "GoToDeck", "wait 0.5", "screen",
                "click " + Deck + "Deck/GoToLibrary", "wait 0.5", "click " + Heroes + "Buttons/LibraryHeroButton(Clone)", "click " + Heroes + "GoToDeck",
                "wait 0.5", "screen");

            var screens = Run.Screens(output);
            Assert.DoesNotContain(Heroes + "GoToDeck", Buttons(screens[0]));
            foreach (var (screen, card) in new[] { (screens[1], "Staff swipe"), (screens[2], "Firebolt") })
            {
                Assert.Equal(card, Texts(screen)[Deck + "Deck/Slots/CardSlotUI(Clone)/Name"]);
                Assert.DoesNotContain("Canvas/MainMenu/Heroes/Hero/Details/", screen);
                Assert.DoesNotContain(Library, screen);
            }
        }

        [Fact]
        public void ReachingTheGuildLevelOpensTheSecondShelfAndKeepsItOpen()
        {
            using var player = new Player();
            // 120 experience at level 1: the guild reaches level 2 as the campaign opens.
            Play(player, "Decline", "{\"VersionMajor\": 1, \"GuildLevel\": 1, \"Xp\": 120}", "wait 0.5");

            var account = RunEndTests.Account(player);
            Assert.Equal(2, account.GetProperty("GuildLevel").GetInt32());
            Assert.Equal(new[] { 1, 2 }, Ids(account, "UnlockedLibraryShelves"));

            var output = player.Play(Continue().Concat(OpenLibrary).Concat(new[] { "click " + Shelves + "LibraryShelfSlot(Clone)[2]", "screen" }).ToArray());
            var screen = Run.LastScreen(output);
            var library = Texts(screen);
            Assert.Equal("0/15 (15 to discover)", library[Shelves + "LibraryShelfSlot(Clone)[2]/Detail"]);
            Assert.Contains(Shelves + "LibraryShelfSlot(Clone)[2]", Buttons(screen));
            Assert.Equal(("Arcane", "Mirror affliction"), (library[Shelf + "Title"], library[Cards + "LibraryCardSlot(Clone)[6]/Card/CardUI(Clone)/Name"]));
        }
    }
}
