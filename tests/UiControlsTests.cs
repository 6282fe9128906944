using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace Tests
{
    // The menus' and the HUD's controls from the program's start: the root menu's version label and telemetry entry, the
    // debug overlay's drawn card and the discard zone beside the play area.
    public class UiControlsTests
    {
        const string Hand = "Board/Dungeon/Hand/Cards/";
        const string Points = "Board/Dungeon/HUD/ActionPoints/Value: ";

        static string[] Drag(string card, string target, params string[] held) =>
            new[] { "point " + Run.Key(card), "press", "point " + target, "wait 0.2" }.Concat(held).Concat(new[] { "release", "wait 0.3" }).ToArray();

        [Fact]
        public void TheRootMenuNamesTheVersionAndItsTelemetryEntryReopensTheConsentChoice()
        {
            using var player = new Player();
            player.Settings["PROGRAM_VERSION"] = "1.4.2";
            var screens = Run.Screens(player.Play(new[] { "wait 3", "click Canvas/TelemetryConsentDialog/Decline" }.Concat(Player.Welcome)
                .Concat(new[] { "screen", "click Canvas/RootMenu/Entries/Buttons/Telemetry/Entry", "screen", "click Canvas/TelemetryConsentDialog/Agree", "wait 1" }).ToArray()));

            Assert.Contains("Canvas/RootMenu/Entries/Buttons/Version/Text: Version 1.4.2", screens[0]);
            Assert.Contains("Canvas/RootMenu/Entries/Buttons/Telemetry/Entry/Label: Gameplay statistics", screens[0]);
            Assert.DoesNotContain("Canvas/TelemetryConsentDialog", screens[0]);
            // The question again, with the answer given at the start.
            Assert.Contains("Canvas/TelemetryConsentDialog/Status: Currently: not sending statistics", screens[1]);
            using var state = JsonDocument.Parse(File.ReadAllText(Path.Combine(player.DataPath, "telemetry", "state.json")));
            Assert.Equal(1, state.RootElement.GetProperty("Consent").GetInt32()); // Granted
        }

        // Debug build: two points added and Shadow slash drawn from the overlay; a Firebolt (cost 1) dropped on the discard zone
        // goes for its point, with its sound (the zone glows while it is held); a second discard in the turn is refused while
        // held (the zone's mark lights up) and the card goes back to the hand.
        [Fact]
        public void ADrawnCardJoinsTheHandAndTheDiscardZoneTakesOneCardATurnForItsPoints()
        {
            using var player = new Player();
            player.Settings["UNITY_DEBUG_BUILD"] = "1";
            var screens = Run.Screens(Run.Start(player, "Crypt", new[] { "click Canvas/DebugOverlay/AddActionPoints", "click Canvas/DebugOverlay/AddActionPoints",
                "click Canvas/DebugOverlay/DrawCard/SHADOW_SLASH", "wait 1", "screen" }
                .Concat(Drag("CombatSpellCard(Clone)[2]", "Board/Dungeon/HUD/Discard", "screen")).Concat(new[] { "screen" })
                .Concat(Drag("CombatSpellCard(Clone)", "Board/Dungeon/HUD/Discard", "screen")).Concat(new[] { "wait 1", "screen" }).ToArray()));

            Assert.Contains(Hand + "CombatSpellCard(Clone)[3]/Name: Shadow slash", screens[0]);
            Assert.Contains(Points + "2/2", screens[0]);
            Assert.Contains("Board/Dungeon/HUD/Discard/Glow: Glow (alpha 1.00)", screens[1]);
            Assert.DoesNotContain("Discard/Glow", screens[2]);
            Assert.Contains(Hand + "CombatSpellCard(Clone)[2]/Name: Shadow slash", screens[2]);
            Assert.DoesNotContain(Hand + "CombatSpellCard(Clone)[3]", screens[2]);
            Assert.Contains(Points + "1/2", screens[2]);
            Assert.Contains("SoundPlayer: CardDiscard (Tile, volume 1.00)", screens[2]);
            Assert.Contains("Board/Dungeon/HUD/Discard/Mark: layers 65", screens[3]);
            Assert.Contains(Hand + "CombatSpellCard(Clone)/Name: Firebolt", screens[4]);
            Assert.Contains(Hand + "CombatSpellCard(Clone)[2]/Name: Shadow slash", screens[4]);
            Assert.Contains(Points + "1/2", screens[4]);
            Assert.DoesNotContain("Discard/Mark", screens[4]);
        }

        // A first run: while the welcome step shows, the backpack does not slide out; once a tile is laid it does, which
        // starts the backpack's tutorial step, kept as done in profile.json once its Got it is clicked.
        [Fact]
        public void TheBackpackSlidesOutOnHoverOnceTheWelcomeStepLetsItAndItsTutorialStepFollows()
        {
            using var player = new Player();
            const string Backpack = "point Board/Dungeon/HUD/Backpack";
            var screens = Run.Screens(TutorialTests.NewCampaignRun(player, new[] { Backpack, "wait 0.5", "screen", "click Canvas/Tutorial/Welcome/Presentation/Ok", "wait 0.5" }
                .Concat(Run.PlayCorridor(turns: 0)).Concat(new[] { Backpack, "wait 0.5", "screen", "click Canvas/Tutorial/Backpack/Presentation/Ok", "wait 1", "screen" }).ToArray()));

            Assert.Contains("Canvas/Tutorial/Welcome/Presentation/Text", screens[0]);
            Assert.DoesNotContain("Board/Dungeon/HUD/Backpack: moved", screens[0]);
            Assert.Contains("Board/Dungeon/HUD/Backpack: moved 0 20", screens[1]);
            Assert.Contains("Canvas/Tutorial/Backpack/Presentation/Text: Your backpack carries", screens[1]);
            Assert.DoesNotContain("Canvas/Tutorial", screens[2]);
            Assert.DoesNotContain("Board/Dungeon/HUD/Backpack: moved", screens[2]);
            using var profile = JsonDocument.Parse(File.ReadAllText(Path.Combine(player.DataPath, "profile.json")));
            Assert.Equal(new[] { "welcome", "place_tile", "backpack" }, profile.RootElement.GetProperty("CompletedTutorialStepIds").EnumerateArray().Select(s => s.GetString()));
        }

        // A tile card is no spell: the discard zone sends it back to the deck. Dropped on the play area it goes to the free
        // cell under the drop, the board's middle (2, 2); the next one, that cell taken, to the nearest free one, (1, 2).
        [Fact]
        public void ATileCardDroppedOnThePlayAreaGoesToTheNearestFreeCell()
        {
            using var player = new Player();
            const string Deck = "Board/Dungeon/DungeonDeck/Cards/";
            static string[] Autoplace(string cell) => new[] { "point " + Deck + "DungeonTileCard(Clone)", "press", "point Board/Dungeon/PlayArea", "release", "wait 0.5",
                "point Board/Dungeon/Table/InteractionGrid/" + cell, "wait 0.5", "key Enter", "wait 1" };
            var output = Run.Start(player, "Crypt", new[] { "point " + Deck + "DungeonTileCard(Clone)", "press", "point Board/Dungeon/HUD/Discard", "wait 0.2", "screen",
                "release", "wait 1", "screen" }.Concat(Autoplace("Cell(Clone)[5]")).Concat(Autoplace("Cell(Clone)[2]")).ToArray());

            var screens = Run.Screens(output);
            Assert.Contains("Board/Dungeon/HUD/Discard/Mark: layers 65", screens[0]);
            Assert.Contains(Deck + "DungeonTileCard(Clone)/Name: Corridor", screens[1]);
            Assert.DoesNotContain("PLACEMENT CONTROLLER : New position (1, 1", output);
            using var snapshot = Run.Snapshot(player, "crypt");
            Assert.Equal(new[] { "crypt_start 1,0", "corridor 1,2", "corridor 2,2", "goal 3,3" }, Run.Tiles(snapshot.RootElement));
            Assert.Equal(2, snapshot.RootElement.GetProperty("Context").GetProperty("GameTurnNumber").GetInt32());
        }

        // The Crypt's grid wall and a corridor's cell wall carry bars in the settings' colours: gold, the first choice, at the
        // start; after the hub's settings chose blue for the grid and the third choice, which has no colour, for the tiles,
        // the run goes on with blue grid bars and the tiles' own colour.
        [Fact]
        public void TheWallBarsTakeTheColoursChosenInTheSettings()
        {
            using var player = new Player();
            const string Game = "click Canvas/MainMenu/Settings/Game/game.wall_bar_";
            var screens = Run.Screens(Run.Start(player, "Crypt", "screen", "click Canvas/InGameMenu/Run/Pause", "wait 0.5", "click Canvas/InGameMenu/Pause/SaveAndExit",
                "wait 1", "click Canvas/MainMenu/Hub/Settings", "wait 0.5", Game + "grid/Next", Game + "tile/Next", Game + "tile/Next", "screen",
                "click Canvas/MainMenu/Settings/Navigation/Back", "wait 0.5", "click Canvas/MainMenu/Hub/Crypt/Saved/Continue", "wait 1", "screen"));

            const string Grid = "Board/Dungeon/Table/InteractionGrid/GridWall(Clone)/Bar: layers 1, colour ";
            const string Tile = "Board/Dungeon/Table/Tiles/Corridor(Clone)/CellWall/Bar: layers 1, colour ";
            Assert.Contains(Grid + "0.80 0.60 0.20 1.00", screens[0]);
            Assert.Contains(Tile + "0.80 0.60 0.20 1.00", screens[0]);
            Assert.Contains("Canvas/MainMenu/Settings/Game/game.wall_bar_grid/Value: <color=#3366FF>Blue</color>", screens[1]);
            Assert.Contains("Canvas/MainMenu/Settings/Game/game.wall_bar_tile/Value: 3", screens[1]);
            Assert.Contains(Grid + "0.20 0.40 0.90 1.00", screens[2]);
            Assert.Contains(Tile + "0.40 0.30 0.20 1.00", screens[2]);
        }

        // A hand card pointed at is raised onto the raise line, facing the camera, with its keywords' tooltip; picked up and
        // dropped short of its action point, it is heard going and coming back to its own place in the hand.
        [Fact]
        public void AHoveredHandCardIsRaisedWithItsKeywordsAndAnAbortedDragReturnsItToItsPlace()
        {
            using var player = new Player();
            const string Card = "Board/Dungeon/Hand/Cards/PlayerSpellCard(Clone)";
            var Key = Run.Key("PlayerSpellCard(Clone)") + "/Display";
            var output = Run.OpenHub("Decline", player, Run.Account.TrimEnd('}') + ", \"UnlockedCardIds\": [1018], \"PlayerDecks\": [{\"Name\": \"ADVENTURER_default\", \"HeroId\": 1, \"CardIdSet\": [1018]}]}",
                "wait 1", "click Canvas/MainMenu/Hub/Crypt/New/Explore", "wait 1", "inspect " + Card, "inspect " + Key, "point " + Run.Key("PlayerSpellCard(Clone)"),
                "wait 1", "inspect " + Card, "inspect " + Key, "screen", "press", "wait 0.2", "point Board/Dungeon/PlayArea", "wait 0.2", "release", "wait 0.3",
                "screen", "wait 1", "inspect " + Card, "inspect " + Key);

            var places = output.Split('\n').Where(l => l.StartsWith(Card + ": position")).ToArray();
            Assert.Equal(3, places.Length);
            Assert.Contains("position -0.51 3.00 6.00, rotation 325.0 0.0 0.0", places[1]);
            Assert.Equal(places[0], places[2]);
            // The card's hover key, where the pointer meets it, reaches 8 further beyond the viewed card, and back.
            var keys = output.Split('\n').Where(l => l.StartsWith(Key + ": position")).ToArray();
            Assert.Equal(3, keys.Length);
            Assert.Contains("scale 1.00 1.00 1.00", keys[0]);
            Assert.Contains("scale 1.00 9.00 1.00", keys[1]);
            Assert.Equal(keys[0], keys[2]);
            var screens = Run.Screens(output);
            // Sealed pact is an Affliction card, and only that keyword is explained.
            Assert.Contains("Canvas/Tooltips/GenericTooltip/Name: Keywords", screens[0]);
            Assert.Contains("Canvas/Tooltips/GenericTooltip/Text: <b>Affliction</b>: Works on the afflictions put on creatures, and lifts them.", screens[0]);
            Assert.Contains("DamageNumber(Clone)/Text: Not enough action points", screens[1]);
            Assert.Contains("SoundPlayer: CardPickup (Tile, volume 1.00)", screens[1]);
            Assert.Contains("SoundPlayer: CardReturn (Tile, volume 1.00)", screens[1]);
        }
    }
}
