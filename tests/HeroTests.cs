using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace Tests
{
    // The hub's heroes, from a campaign the program opens at its start: the Adventurer (Jack of all trades; owns Early strike,
    // Firebolt and Wall hammer, in the roster's order of cost; Lightning is his but not owned) and the Druid (Early
    // riser; Staff swipe, Thorn lash, Clingy vines). A deck holds one or two cards; a new deck starts with the first
    // owned card. The game is read from what it shows, saves and logs.
    public class HeroTests
    {
        const string Hero = "Canvas/MainMenu/Heroes/Hero/";
        const string Details = Hero + "Details/";
        const string DeckPage = Hero + "Deck/";
        const string Roster = DeckPage + "Roster/Cards/CardUI(Clone)";
        const string Slot = DeckPage + "Deck/Slots/CardSlotUI(Clone)";
        const string DeckTab = "click " + Hero + "Tabs/Deck";

        [Fact]
        public void TheHeroesTabShowsTheHeroItsTraitsRosterAndDeckAndPagesToTheOtherHero()
        {
            using var player = new Player();
            var output = Open(player, null, "click Canvas/MainMenu/Tabs/Heroes", "wait 0.5", "screen", DeckTab, "screen",
                $"click {Hero}Next", "screen", $"click {Hero}Tabs/Details", "screen");

            // Each hero on its two tabs, Details and Deck.
            var screens = output.Split("Screen texts:");
            var adventurer = screens[^4] + screens[^3];
            Assert.Contains(Details + "Name: Adventurer", adventurer);
            Assert.Contains(Details + "Hp/Value: 10", adventurer);
            Assert.Contains(Details + "Traits/TraitWidget(Clone)/Name: Jack of all trades", adventurer);
            Assert.Contains(Roster + "/Name: Early strike", adventurer);
            Assert.Contains(Roster + "[3]/Name: Wall hammer", adventurer);
            Assert.DoesNotContain("Lightning", adventurer);
            Assert.Contains(Roster + "[2]/Counter/Limit: 1/2", adventurer); // Firebolt, once in the deck
            Assert.Contains(Slot + "/Name: Firebolt", adventurer);
            Assert.Contains(DeckPage + "Deck/Count: 1/2", adventurer);

            var druid = screens[^2] + screens[^1];
            Assert.Contains(Details + "Name: Druid", druid);
            Assert.Contains(Details + "Traits/TraitWidget(Clone)/Name: Early riser", druid);
            Assert.Contains(Roster + "[3]/Name: Clingy vines", druid);
            Assert.Contains(Slot + "/Name: Staff swipe", druid);
            Assert.DoesNotContain("Firebolt", druid);
        }

        [Fact]
        public void CardsMovedIntoAndOutOfTheDeckAreKeptAfterARestartAndTheNextRunDrawsFromThatDeck()
        {
            using var player = new Player();
            var output = Open(player, null, "click Canvas/MainMenu/Tabs/Heroes", "wait 0.5", DeckTab,
                $"click {Roster}[3]/Click", // Wall hammer in
                $"click {Roster}/Click", // Early strike: the deck is full, so it stays out
                $"rightclick {Slot}/Click", // Firebolt out
                "wait 0.2", $"click {DeckPage}Deck/Confirm", "screen");

            var screen = Run.LastScreen(output);
            Assert.Contains(Slot + "/Name: Wall hammer", screen);
            Assert.DoesNotContain(Slot + "[2]", screen);
            Assert.Contains(DeckPage + "Deck/Count: 1/2", screen);
            Assert.Equal(new[] { 1008 }, Deck(player, "ADVENTURER_default")); // WALL_HAMMER

            output = player.Play(Continue("click Canvas/MainMenu/Tabs/Heroes", "wait 0.5", DeckTab, "screen",
                "click Canvas/MainMenu/Tabs/Dungeons", "click Canvas/MainMenu/Hub/Crypt/New/Explore", "wait 1", "screen"));
            var screens = output.Split("Screen texts:");
            Assert.Contains(Slot + "/Name: Wall hammer", screens[^2]);
            Assert.Contains("Board/Dungeon/Hand/Cards/DungeonSpellCard(Clone)/Name: Wall hammer", screens[^1]);
            Assert.DoesNotContain("Firebolt", screens[^1]);
        }

        [Fact]
        public void TheHeroChosenOnTheHubBuildsTheRunsPlayerWithItsStatsDeckAndTraits()
        {
            using var player = new Player();
            var output = Open(player, null, "click Canvas/MainMenu/Hub/Hero/Next", "click Canvas/MainMenu/Hub/Crypt/New/Explore",
                "wait 1", "screen");

            var screen = Run.LastScreen(output);
            Assert.Contains("Board/Dungeon/Hand/Cards/CombatSpellCard(Clone)/Name: Staff swipe", screen);
            // Early riser: at least 2 action points at the start, and 1 more (the Adventurer starts at 0/1).
            Assert.Contains("Board/Dungeon/HUD/ActionPoints/Value: 1/2", screen);
            using var snapshot = Run.Snapshot(player, "crypt");
            var hero = snapshot.RootElement.GetProperty("Player");
            Assert.Equal(3, hero.GetProperty("HeroId").GetInt32()); // DRUID
            Assert.Equal(4, hero.GetProperty("CardHandSize").GetInt32());
            Assert.Contains(hero.GetProperty("Stats").EnumerateArray(), s => s.GetProperty("Id").GetInt32() == 0 && s.GetProperty("BaseValue").GetInt32() == 8); // HP
            Assert.Equal(new[] { 1012 }, snapshot.RootElement.GetProperty("Decks").GetProperty("PlayerDeckSource").EnumerateArray().Select(c => c.GetInt32()));
        }

        [Fact]
        public void ADeckLeftShortIsCompletedAtTheRunsStart()
        {
            using var player = new Player();
            var output = Open(player, null, "click Canvas/MainMenu/Tabs/Heroes", "wait 0.5", DeckTab, $"rightclick {Slot}/Click", "wait 0.2",
                "screen", "click Canvas/MainMenu/Tabs/Dungeons", "click Canvas/MainMenu/Hub/Crypt/New/Explore", "wait 1", "screen");

            var screens = output.Split("Screen texts:");
            Assert.Matches(@"Deck/Count: <color=#\w+>0</color>/1", screens[^2]); // short: the count in the warning colour, over the minimum
            Assert.Contains(DeckPage + "Deck/Slots/Complete/Label: Complete the deck", screens[^2]);
            Assert.Contains("PLAYER_DECK_SANITIZER : deck 'ADVENTURER_default' brought back within the rules (0 -> 1 cards).", output);
            Assert.Contains("Board/Dungeon/Hand/Cards/CombatSpellCard(Clone)/Name: Firebolt", screens[^1]);
            Assert.Equal(new[] { 1006 }, Deck(player, "ADVENTURER_default"));
        }

        [Fact]
        public void ADeckWithACardNoLongerOwnedIsSanitizedWhenTheHeroIsShown()
        {
            using var player = new Player();
            // Lightning (1004) in the deck, but not among the cards the campaign owns.
            var decks = "\"PlayerDecks\": [{\"Name\": \"ADVENTURER_default\", \"HeroId\": 1, \"CardIdSet\": [1004, 1008]}]";
            var output = Open(player, decks, "click Canvas/MainMenu/Tabs/Heroes", "wait 0.5", DeckTab, "screen");

            var screen = Run.LastScreen(output);
            Assert.Contains("PLAYER_DECK_SANITIZER : deck 'ADVENTURER_default' brought back within the rules (2 -> 1 cards).", output);
            Assert.Contains(Slot + "/Name: Wall hammer", screen);
            Assert.DoesNotContain("Lightning", screen);
            Assert.Equal(new[] { 1008 }, Deck(player, "ADVENTURER_default"));
        }

        // A campaign migrated from an old save (with these fields), telemetry declined, the campaign continued.
        static string Open(Player player, string fields, params string[] lines)
        {
            Directory.CreateDirectory(player.DataPath);
            File.WriteAllText(Path.Combine(player.DataPath, "accountData.json"),
                "{\"VersionMajor\": 1" + (fields == null ? "" : ", " + fields) + "}");
            return player.Play(Continue(lines));
        }

        static string[] Continue(params string[] lines) => new[] { "wait 3", "click Canvas/TelemetryConsentDialog/Decline" }.Concat(Player.Welcome)
            .Concat(new[] { "click Canvas/RootMenu/Entries/Buttons/Continue", "wait 1" }).Concat(lines).ToArray();

        // The cards of a saved deck.
        static int[] Deck(Player player, string name)
        {
            var file = Directory.GetFiles(Path.Combine(player.DataPath, "campaigns"), "accountData.json", SearchOption.AllDirectories);
            using var account = JsonDocument.Parse(File.ReadAllText(Assert.Single(file)));
            return account.RootElement.GetProperty("PlayerDecks").EnumerateArray().Single(d => d.GetProperty("Name").GetString() == name)
                .GetProperty("CardIdSet").EnumerateArray().Select(c => c.GetInt32()).ToArray();
        }
    }
}
