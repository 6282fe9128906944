using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace Tests
{
    // A run, from the hub of a campaign the program opens at its start: the Crypt, a 5 x 5 board whose start tile
    // stands at (1, 0) with its entrance open to the north, and whose dungeon deck deals corridor cards. A corridor's
    // hall opens north and east, an alcove hangs on the hall, and a cell behind a wall opens west; turned a quarter once,
    // the hall opens east and south. The run is read from what the game shows and from the run snapshot it saves at each turn and on quit.
    public class RunTests
    {
        [Fact]
        public void StartingARunBuildsThePlayerDecksAndBoardAndBeginsTheFirstTurn()
        {
            using var player = new Player();
            var output = Run.Start(player, "Crypt", "screen");

            var screen = Run.LastScreen(output);
            Assert.Contains("Board/Dungeon/Hand/Cards/CombatSpellCard(Clone)/Name: Firebolt", screen);
            Assert.Contains("Board/Dungeon/DungeonDeck/Cards/DungeonTileCard(Clone)/Name: Corridor", screen);
            Assert.Contains("Board/Dungeon/HUD/ActionPoints/Value: 0/1", screen);
            Assert.Contains("Canvas/InGameMenu/Run/DungeonLevel/Value: 1", screen);
            Assert.DoesNotContain("Canvas/MainMenu", screen);
            Assert.Contains("DungeonBoardController : Found 1 starting rooms in the dungeon", output);

            using var snapshot = Run.Snapshot(player, "crypt");
            var root = snapshot.RootElement;
            Assert.Equal(1, root.GetProperty("Player").GetProperty("HeroId").GetInt32()); // ADVENTURER
            Assert.Equal(new[] { 1006 }, root.GetProperty("Decks").GetProperty("PlayerDeckSource").EnumerateArray().Select(c => c.GetInt32())); // FIREBOLT
            Assert.Equal("corridor_card", root.GetProperty("Decks").GetProperty("FlippedDungeonCardKey").GetString());
            Assert.Equal(9, root.GetProperty("Decks").GetProperty("DungeonDeckKeys").GetArrayLength());
            Assert.Equal(new[] { false, false, false }, root.GetProperty("Objectives").EnumerateArray().Select(o => o.GetProperty("Achieved").GetBoolean()));
            Assert.Equal(2, root.GetProperty("Context").GetProperty("GamePhase").GetInt32()); // DUNGEON_CARD_TURN
            Assert.Equal(new[] { "crypt_start 1,0", "goal 3,3" }, Run.Tiles(root));
        }

        [Fact]
        public void PlayingATileCardPlacesItTurnedAndExploresWhatItJoins()
        {
            using var player = new Player();
            var output = Run.Start(player, "Crypt", Run.PlayCorridor(turns: 1).Concat(new[] { "screen" }).ToArray());

            Assert.Contains("PLACEMENT CONTROLLER : New position (1, 1, N) first time True", output);
            // The placing tile's highlight finds its effect object (the tile itself).
            Assert.DoesNotContain("effect object is null", output);
            Assert.Contains("[GameMetricsCollector] Turn 1 started. Explored tiles : 1/1", output);
            using var snapshot = Run.Snapshot(player, "crypt");
            var root = snapshot.RootElement;
            var corridor = Run.Tile(root, "corridor");
            Assert.Equal(1, corridor.GetProperty("Rotation").GetInt32()); // E: one quarter turn
            Assert.True(corridor.GetProperty("Explored").GetBoolean());
            Assert.Equal(1, root.GetProperty("Context").GetProperty("GameTurnNumber").GetInt32());
            Assert.Equal(8, root.GetProperty("Decks").GetProperty("DungeonDeckKeys").GetArrayLength());
            Assert.Contains("Board/Dungeon/DungeonDeck/Cards/DungeonTileCard(Clone)/Name: Corridor", Run.LastScreen(output));
        }

        [Fact]
        public void ATileCardDroppedOnAnotherCellIsPlacedThere()
        {
            using var player = new Player();
            var output = Run.Start(player, "Crypt", Run.PlayCorridor(turns: 0, cell: "Cell(Clone)[7]"));

            Assert.Contains("PLACEMENT CONTROLLER : New position (3, 1, N) first time True", output);
            using var snapshot = Run.Snapshot(player, "crypt");
            Assert.Contains("corridor 3,1", Run.Tiles(snapshot.RootElement));
        }

        [Fact]
        public void SavingAndExitingFromTheInGameMenuReturnsToTheHubWithTheRunToContinue()
        {
            using var player = new Player();
            var output = Run.Start(player, "Crypt", "click Canvas/InGameMenu/Run/Pause", "wait 0.5",
                "click Canvas/InGameMenu/Pause/SaveAndExit", "wait 1", "screen");

            var screen = Run.LastScreen(output);
            Assert.Contains("Canvas/MainMenu/Hub/Crypt/Saved/Continue/Label: Continue", screen);
            Assert.DoesNotContain("Board/Dungeon", screen);
            Assert.DoesNotContain("Canvas/InGameMenu", screen);
            using var snapshot = Run.Snapshot(player, "crypt");
            Assert.True(snapshot.RootElement.GetProperty("Context").GetProperty("ResumeMidTurn").GetBoolean());
        }
    }

    // Starting a run from the program's start: a campaign migrated from an old save, telemetry declined, the campaign
    // continued, and the dungeon's Explore on the hub.
    static class Run
    {
        public const string Account = "{\"VersionMajor\": 1, \"GuildLevel\": 2, \"Xp\": 30}";

        public static string Start(Player player, string dungeon, params string[] lines) => StartAnswering("Decline", player, dungeon, lines);

        // The same, with the telemetry consent answered so (Agree or Decline).
        public static string StartAnswering(string consent, Player player, string dungeon, params string[] lines) =>
            OpenHub(consent, player, Account, new[] { "wait 1", $"click Canvas/MainMenu/Hub/{dungeon}/New/Explore", "wait 1" }.Concat(lines).ToArray());

        // The campaign migrated from that old account file, continued from the start with the consent answered so: the
        // lines follow the click on Continue, whose fade opens the hub.
        public static string OpenHub(string consent, Player player, string account, params string[] lines)
        {
            Directory.CreateDirectory(player.DataPath);
            File.WriteAllText(Path.Combine(player.DataPath, "accountData.json"), account);
            return player.Play(new[] { "wait 3", "click Canvas/TelemetryConsentDialog/" + consent }.Concat(Player.Welcome)
                .Concat(new[] { "click Canvas/RootMenu/Entries/Buttons/Continue" }).Concat(lines).ToArray());
        }

        // Drags the dealt corridor card onto a cell of the board (the first, (1, 1), by default), taps the placed tile the given
        // number of times to turn it, and confirms the placement.
        public static string[] PlayCorridor(int turns, string cell = "Cell(Clone)") => new[]
        {
            "point Board/Dungeon/DungeonDeck/Cards/DungeonTileCard(Clone)", "press",
            "point Board/Dungeon/Table/InteractionGrid/" + cell, "release", "wait 0.5",
        }.Concat(Enumerable.Repeat(new[] { "press", "release" }, turns).SelectMany(l => l))
            .Concat(new[] { "wait 0.5", "key Enter", "wait 1" }).ToArray();

        // Drags a hand card ("CombatSpellCard(Clone)[2]") onto a target, and clicks an object of the board.
        public static string[] Drag(string card, string target) => new[] { "point " + Key(card), "press", "point " + target, "release", "wait 1" };

        public static string[] Click(string path) => new[] { "point " + path, "press", "release", "wait 1" };

        // What a pointer meets of a hand card ("CombatSpellCard(Clone)[2]"): the hand's hover key that stands in for it.
        public static string Key(string card) => "Board/Dungeon/Hand/Cards/HandHoverKeys/HandHoverKey (" +
            (card.Contains(")[") ? card.Insert(card.IndexOf(")[") + 1, ")") : card + ")");

        public static string LastScreen(string output) => output.Substring(output.LastIndexOf("Screen texts:"));

        // Each screen the game printed, in order.
        public static string[] Screens(string output) => output.Split("Screen texts:").Skip(1).ToArray();

        public static JsonDocument Snapshot(Player player, string tag)
        {
            var file = Directory.GetFiles(Path.Combine(player.DataPath, "campaigns"), $"runSnapshot_{tag}_*.json", SearchOption.AllDirectories);
            return JsonDocument.Parse(File.ReadAllText(Assert.Single(file)));
        }

        // The board's tiles as "key x,y", column by column.
        public static string[] Tiles(JsonElement root) => root.GetProperty("Board").GetProperty("Tiles").EnumerateArray()
            .Select(t => $"{t.GetProperty("PrefabKey").GetString()} {t.GetProperty("X").GetInt32()},{t.GetProperty("Y").GetInt32()}").ToArray();

        // The first tile of that key, column by column.
        public static JsonElement Tile(JsonElement root, string key) =>
            root.GetProperty("Board").GetProperty("Tiles").EnumerateArray().First(t => t.GetProperty("PrefabKey").GetString() == key);
    }
}
