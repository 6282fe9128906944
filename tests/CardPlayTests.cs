using System.Linq;
using Xunit;
using static Tests.Run;

namespace Tests
{
    // The hand's spell cards in a run (see RunTests for the Crypt and the corridor, EncounterTests for its goblin, chest, door
    // and spikes). The hero's saved deck holds one card, so the hand deals only that card. A card is dragged from the hand
    // by pointing at it, pressing, pointing where it goes and releasing: a combat or player spell onto the play area over
    // the table, a dungeon spell onto a cell of the board. The first corridor turned a quarter gives the turn 1 action point.
    public class CardPlayTests
    {
        const string Hand = "Board/Dungeon/Hand/Cards/";
        const string Corridor = "Board/Dungeon/Table/Tiles/Corridor(Clone)/";
        const string Goblin = Corridor + "Hall/Spawner/EncounterCombat(Clone)";
        const string Points = "Board/Dungeon/HUD/ActionPoints/Value: ";
        static readonly string[] SaveAndExit = { "click Canvas/InGameMenu/Run/Pause", "wait 0.5", "click Canvas/InGameMenu/Pause/SaveAndExit", "wait 1" };

        static string Play(Player player, int card, params string[][] steps) =>
            Start(player, card, Run.PlayCorridor(turns: 1).Concat(steps.SelectMany(s => s)).ToArray());

        // A Crypt run from a campaign whose hero has researched that card and holds it alone in the deck.
        internal static string Start(Player player, int card, string[] lines) => Run.OpenHub("Decline", player,
            Run.Account.TrimEnd('}') + $", \"UnlockedCardIds\": [{card}], \"PlayerDecks\": [{{\"Name\": \"ADVENTURER_default\", \"HeroId\": 1, \"CardIdSet\": [{card}]}}]}}",
            new[] { "wait 1", "click Canvas/MainMenu/Hub/Crypt/New/Explore", "wait 1" }.Concat(lines).ToArray());

        static int Count(string screen, string text) => screen.Split('\n').Count(l => l.Contains(text));

        [Fact]
        public void ACombatSpellTakesItsDamageOffTheEngagedCreatureAndACardShortOfPointsGoesBackToTheHand()
        {
            using var player = new Player();
            var output = Play(player, 1021, Click(Goblin), Drag("CombatSpellCard(Clone)", "Board/Dungeon/PlayArea"), new[] { "screen" },
                Drag("CombatSpellCard(Clone)", "Board/Dungeon/PlayArea"), new[] { "screen" });

            var first = Run.LastScreen(output.Substring(0, output.LastIndexOf("Screen texts:")));
            var second = Run.LastScreen(output);
            // Shadow slash (cost 1) deals its 2 magic damage to the goblin's 3 HP, with the turn's only point.
            Assert.Contains(Hand + "CombatSpellCard(Clone)/Description: Deal 2 magic damage.", first);
            Assert.Contains("Board/Dungeon/HUD/CombatPanel/Info/Stats/Hp/Value: 1", first);
            Assert.Contains(Points + "0/1", first);
            // The next one is refused for want of a point, says so, and stays in the hand; the goblin keeps its HP.
            Assert.Contains("DamageNumber(Clone)/Text: Not enough action points", second);
            Assert.Equal(Count(first, "/Name: Shadow slash"), Count(second, "/Name: Shadow slash"));
            Assert.Contains("Board/Dungeon/HUD/CombatPanel/Info/Stats/Hp/Value: 1", second);
            Assert.Single(output.Split('\n'), l => l.StartsWith("CombatSpellCard played"));
        }

        [Fact]
        public void ADungeonDamageSpellHitsEveryEncounterOfTheTile()
        {
            using var player = new Player();
            var output = Play(player, 1017, Drag("DungeonSpellCard(Clone)", "Board/Dungeon/Table/InteractionGrid/Cell(Clone)"), new[] { "screen" });

            // Death promise's 3 magic damage goes to each of the corridor's encounters (its goblin, chest, spikes...); the goblin falls.
            Assert.Matches(@"DungeonSpellDamage.Cast: Inflicting 3 MAGIC damage to all encounters on tile \(1, 1, E\) Count: [3-9]", output);
            var screen = Run.LastScreen(output);
            Assert.DoesNotContain(Goblin + "/Goblin", screen);
            Assert.Contains(Points + "0/1", screen);
        }

        // The deaths Death promise causes come one after another (ChainDeathSequencer): the hall's goblin at once, the spikes
        // and the cell's guard each half a second after the last.
        [Fact]
        public void ADungeonSpellsDeathsComeOneAfterAnother()
        {
            using var player = new Player();
            var output = Play(player, 1017, new[] { "point " + Run.Key("DungeonSpellCard(Clone)"), "press", "point Board/Dungeon/Table/InteractionGrid/Cell(Clone)",
                "release", "wait 0.7", "screen", "wait 1", "screen" });

            var screens = Run.Screens(output);
            const string Guard = "Board/Dungeon/Table/Tiles/Corridor(Clone)/Cell/Guard/EncounterGuard(Clone)/Goblin";
            Assert.DoesNotContain(Goblin + "/Goblin", screens[^2]);
            Assert.Contains(Guard, screens[^2]);
            Assert.DoesNotContain(Guard, screens[^1]);
            var deaths = output.Split("Screen texts:").Select(s => s.Split("entityId=CREATURE_MONSTER_GOBLIN_1").Length - 1).ToArray();
            Assert.Equal(new[] { 1, 1 }, deaths[^3..^1]);
        }

        [Fact]
        public void ADungeonSpellOnACellWithoutATileIsRefused()
        {
            using var player = new Player();
            var output = Play(player, 1017, new[] { "screen" }, Drag("DungeonSpellCard(Clone)", "Board/Dungeon/Table/InteractionGrid/Cell(Clone)[2]"), new[] { "screen" });

            var screen = Run.LastScreen(output);
            Assert.Contains("DamageNumber(Clone)/Text: No tile here", screen);
            Assert.Equal(Count(Run.LastScreen(output.Substring(0, output.LastIndexOf("Screen texts:"))), "/Name: Death promise"), Count(screen, "/Name: Death promise"));
            Assert.Contains(Points + "1/1", screen);
        }

        // The cell's explored once its wall is down or its door open: its spikes spring, and its goblin guard blocks exploration.
        // While the hammer chooses, the walls it can knock down are highlighted; the blocking guard's body is filled.
        [Fact]
        public void AWallHammerKnocksDownTheWallToTheCellWhichIsExploredAndItsTrapSprings()
        {
            using var player = new Player();
            var output = Play(player, 1008, Drag("DungeonSpellCard(Clone)", "Board/Dungeon/Table/InteractionGrid/Cell(Clone)"), new[] { "screen" },
                Click(Corridor + "CellWall"), new[] { "screen", "point " + Corridor + "CellWall" });

            var choosing = Run.LastScreen(output.Substring(0, output.LastIndexOf("Screen texts:")));
            Assert.Contains("Board/Dungeon/HUD/TileInteractionPanel/Text: Choose the target", choosing);
            Assert.Contains(Corridor + "CellWall/Render: layers 65", choosing);
            var screen = Run.LastScreen(output);
            Assert.Contains(Corridor + "Cell/Guard/EncounterGuard(Clone)/Goblin(Clone)/GoblinModel(Clone)/Body: layers 17", screen);
            Assert.DoesNotContain("No visual controller found", output);
            Assert.DoesNotContain("TileInteractionPanel", screen);
            Assert.Contains(Points + "0/1", screen);
            Assert.Contains("Board/Dungeon/HUD/Hp/Value: 8/10", screen);
            Assert.Contains("GAME MANAGER : Exploration blocked by encounter", output);
            Assert.Contains("No active object at " + Corridor + "CellWall", output);
            Assert.DoesNotContain("Error", output);
        }

        [Fact]
        public void AJammedTrapDoesNotSpringWhenItsRoomIsExplored()
        {
            using var player = new Player();
            // Turned three quarters, the corridor's cell opens through its door onto the entrance (see EncounterTests). The jam
            // sets one marker a turn left around the trap.
            const string Markers = Corridor + "Cell/Spawner/JamMarkers(Clone)/Markers/Marker(Clone)";
            var output = Start(player, 1029, Run.PlayCorridor(turns: 3)
                .Concat(Drag("DungeonSpellCard(Clone)", "Board/Dungeon/Table/InteractionGrid/Cell(Clone)"))
                .Concat(Click(Corridor + "Cell/Spawner/EncounterTrap(Clone)")).Concat(new[] { "inspect " + Markers + "[3]", "inspect " + Markers + "[4]" })
                .Concat(Click(Corridor + "EncounterDoor(Clone)")).Concat(new[] { "screen" }).ToArray());

            Assert.Contains("BuffGlobalManager : Registering Jam(Clone)", output);
            Assert.Contains(Markers + "[3]: position -0.43 0.00 -0.25", output);
            Assert.Contains("No active object at " + Markers + "[4]", output);
            Assert.Contains("GAME MANAGER : Exploration blocked by encounter", output);
            Assert.Contains("Board/Dungeon/HUD/Hp/Value: 10/10", Run.LastScreen(output));
        }

        [Fact]
        public void ABuffSpellPutsItsBuffOnTheClickedCreature()
        {
            using var player = new Player();
            Play(player, 1013, Drag("DungeonSpellCard(Clone)", "Board/Dungeon/Table/InteractionGrid/Cell(Clone)"), Click(Goblin), SaveAndExit);

            using var snapshot = Run.Snapshot(player, "crypt");
            var goblin = Assert.Single(Run.Tile(snapshot.RootElement, "corridor").GetProperty("Rooms")[0].GetProperty("Encounters").EnumerateArray());
            var buff = Assert.Single(goblin.GetProperty("Buffs").EnumerateArray());
            Assert.Equal("entangle", buff.GetProperty("BuffPrefabKey").GetString());
            Assert.Equal(2, buff.GetProperty("Duration").GetInt32());
        }

        [Fact]
        public void ASummonedDoorShutsTheOpenSideItIsPutOn()
        {
            using var player = new Player();
            // The hall's north side, open onto the empty cell east of the turned corridor.
            Play(player, 1007, Drag("DungeonSpellCard(Clone)", "Board/Dungeon/Table/InteractionGrid/Cell(Clone)"),
                Click(Corridor + "HallNorthSide"), SaveAndExit);

            using var snapshot = Run.Snapshot(player, "crypt");
            var corridor = Run.Tile(snapshot.RootElement, "corridor");
            Assert.Equal(4, corridor.GetProperty("Rooms")[0].GetProperty("ClosedConnections").GetInt32()); // E1
            Assert.Equal(4, corridor.GetProperty("DoorClosedConnections").GetInt32() & 4);
        }

        // Touchy cactus, planted on the start room's spot, grows a stage each turn and at each turn's start stings the
        // creatures a tile's step away (the corridor hall's goblin, not its cell's guard behind the wall); its tooltip tells the turns left.
        [Fact]
        public void APlantedSproutGrowsEachTurnAndStingsTheCreaturesNearby()
        {
            using var player = new Player();
            const string Spot = "Board/Dungeon/Table/Tiles/StartTile(Clone)/Entrance/SproutSpot/";
            var hover = new[] { "point " + Spot + "EncounterSprout(Clone)", "wait 1", "screen" };
            var output = Play(player, 1032, Drag("DungeonSpellCard(Clone)", "Board/Dungeon/Table/InteractionGrid/Cell(Clone)"),
                Click(Spot + "Selector"), hover, Run.PlayCorridor(0, "Cell(Clone)[7]"), Run.PlayCorridor(0, "Cell(Clone)[8]"), hover, SaveAndExit);

            const string Tooltip = "Canvas/Tooltips/EntityTooltip/";
            var planted = Run.LastScreen(output.Substring(0, output.LastIndexOf("Screen texts:")));
            Assert.Contains(Tooltip + "Name: <color=#FFFFFFFF>Touchy cactus</color>", planted);
            Assert.Contains("Withers in 3 turns / Stings the creatures nearby for 1", planted);
            Assert.Contains(Points + "0/1", planted);
            Assert.Contains(Tooltip + "Text: A sprout whose thorns sting the creatures nearby. / Withers next turn", Run.LastScreen(output));
            Assert.DoesNotContain("Error", output); // the game fills the texts' placeholders itself: no smart formatting
            Assert.Equal(new[] { "Hp left 2", "Hp left 1" }, output.Split('\n').Where(l => l.StartsWith("InflictsDamage to Goblin"))
                .Select(l => l.Substring(l.IndexOf("Hp left")).Trim()));

            using var snapshot = Run.Snapshot(player, "crypt");
            var sprout = Assert.Single(Run.Tile(snapshot.RootElement, "crypt_start").GetProperty("Rooms")[0].GetProperty("Encounters").EnumerateArray());
            Assert.Equal("touchy_cactus", sprout.GetProperty("EntityKey").GetString());
            Assert.Equal(1, sprout.GetProperty("SproutPlantedTurn").GetInt32());
            var rooms = Run.Tile(snapshot.RootElement, "corridor").GetProperty("Rooms");
            Assert.Equal(1, rooms[0].GetProperty("Encounters")[0].GetProperty("HpCurrent").GetInt32());
            Assert.Equal(3, rooms[2].GetProperty("Encounters")[1].GetProperty("HpCurrent").GetInt32());
        }

        // Wayfarer's berry takes the empty niche of a corridor laid apart, not yet explored; it grows a stage a turn and, when
        // a corridor joins that corridor's hall to the first, heals the hero (hurt by the first hall's goblin) for its stage less one.
        [Fact]
        public void AWayfarersBerryGrowsInAnUnexploredRoomAndHealsTheHeroWhenTheRoomIsExplored()
        {
            using var player = new Player();
            const string Spot = "Board/Dungeon/Table/Tiles/Corridor(Clone)[2]/Niche/SproutSpot/";
            var hover = new[] { "point " + Spot + "EncounterSprout(Clone)", "wait 1", "screen" };
            var output = Play(player, 1031, Click(Goblin), new[] { "click Board/Dungeon/HUD/CombatPanel/Buttons/Engage", "wait 1" },
                Run.PlayCorridor(1, "Cell(Clone)[5]"), Drag("DungeonSpellCard(Clone)", "Board/Dungeon/Table/InteractionGrid/Cell(Clone)[5]"),
                Click(Spot + "Selector"), hover, Run.PlayCorridor(0, "Cell(Clone)[7]"), Run.PlayCorridor(0, "Cell(Clone)[8]"), hover,
                Run.PlayCorridor(3, "Cell(Clone)[4]"), new[] { "screen" });

            var screens = Run.Screens(output);
            const string Tooltip = "Canvas/Tooltips/EntityTooltip/Text: A sprout whose berries heal. / ";
            Assert.Contains(Tooltip + "Stage 0/4 / No berries yet", screens[0]);
            Assert.Contains(Tooltip + "Stage 2/4 / Heals 1 HP", screens[1]);
            Assert.Contains("HealingLogic : Healed Player for 1 HP (from 6 to 7)", output);
            Assert.Contains("DamageNumber(Clone)/Text: +1 HP", screens[2]);
            Assert.Contains("Board/Dungeon/HUD/Hp/Value: 7/10", screens[2]);
        }

        // By the first corridor every room is explored (the entrance, the hall, its alcove and niche) or taken (the cell's
        // spikes and guard): the berry is refused and keeps its point.
        [Fact]
        public void AWayfarersBerryIsRefusedWhereEachRoomIsExploredOrTaken()
        {
            using var player = new Player();
            var output = Play(player, 1031, Drag("DungeonSpellCard(Clone)", "Board/Dungeon/Table/InteractionGrid/Cell(Clone)"), new[] { "screen" });

            var screen = Run.LastScreen(output);
            Assert.Contains("DamageNumber(Clone)/Text: Not on this target", screen);
            Assert.Contains(Points + "1/1", screen);
            Assert.DoesNotContain("TileInteractionPanel", screen);
        }

        // A press on the play area pans the board while the button is held; a card dropped within the moment after the pan is
        // refused (silently, by no rule of the table), and the same drop a second later plays it.
        [Fact]
        public void ACardDroppedRightAfterTheBoardIsPannedIsRefused()
        {
            using var player = new Player();
            var meditation = Drag("PlayerSpellCard(Clone)", "Board/Dungeon/PlayArea");
            var output = Start(player, 1030, new[] { "point Board/Dungeon/PlayArea", "press", "point Board/Dungeon/Table/InteractionGrid/Cell(Clone)[7]", "wait 0.1", "release" }
                .Concat(meditation.Take(4)).Concat(new[] { "wait 1", "screen" }).Concat(meditation).Concat(new[] { "screen" }).ToArray());

            Assert.Contains("Reasons flags     : [RECENT_BOARD_DRAG]", output);
            Assert.Contains("Canvas/InGameMenu/Run/Turn/Value: 1", Run.LastScreen(output.Substring(0, output.LastIndexOf("Screen texts:"))));
            Assert.Single(output.Split('\n'), l => l.StartsWith("PlayerSpellCard played"));
            Assert.Contains("Canvas/InGameMenu/Run/Turn/Value: 2", Run.LastScreen(output));
        }

        // A campaign at guild level 2, with 60 experience to spend, studies Minor healing on the library's Arcane shelf (the
        // second page's first card), puts it into the hero's deck beside Firebolt (the roster's fourth card) and, once the
        // corridor's goblin has struck, plays it in a run: 2 HP back, and shown.
        [Fact]
        public void ACardStudiedInTheLibraryGoesIntoTheDeckAndIsPlayedInARun()
        {
            using var player = new Player();
            const string Hero = "Canvas/MainMenu/Heroes/Hero/", Shelf = "Canvas/MainMenu/Library/Research/Shelf/Targeted/";
            var output = Run.OpenHub("Decline", player, "{\"VersionMajor\": 1, \"GuildLevel\": 2, \"Xp\": 30, \"SpendableXp\": 60, \"SpendableXpSeeded\": true}",
                new[] { "wait 1", "click Canvas/MainMenu/Tabs/Library", "wait 0.5", "click Canvas/MainMenu/Library/Research/Shelves/Slots/LibraryShelfSlot(Clone)[2]",
                    "click " + Shelf + "Pagination/Next", "click " + Shelf + "Cards/LibraryCardSlot(Clone)/Study",
                    "click Canvas/MainMenu/Library/Research/Study/Study", "click Canvas/ConfirmationDialog/Panel/Confirm", "wait 0.5", "click Canvas/MainMenu/Tabs/Heroes", "wait 0.5",
                    "click " + Hero + "Tabs/Deck", "click " + Hero + "Deck/Roster/Pagination/Next", "click " + Hero + "Deck/Roster/Cards/CardUI(Clone)/Click", "wait 0.2",
                    "click " + Hero + "Deck/Deck/Confirm", "click Canvas/MainMenu/Tabs/Dungeons", "click Canvas/MainMenu/Hub/Crypt/New/Explore", "wait 1" }
                    .Concat(Run.PlayCorridor(turns: 1)).Concat(Click(Goblin)).Concat(new[] { "click Board/Dungeon/HUD/CombatPanel/Buttons/Engage", "wait 1", "screen" })
                    .Concat(Drag("PlayerSpellCard(Clone)", "Board/Dungeon/PlayArea")).Concat(new[] { "screen" }).ToArray());

            Assert.Contains("CARD_LIBRARY : TARGETED research of shelf SHELF_1 for ADVENTURER obtained MINOR_HEALING", output);
            Assert.Contains("Board/Dungeon/HUD/Hp/Value: 7/10", Run.LastScreen(output.Substring(0, output.LastIndexOf("Screen texts:"))));
            Assert.Contains("PlayerSpellCard played", output);
            Assert.Contains("Board/Dungeon/HUD/Hp/Value: 9/10", Run.LastScreen(output));
            Assert.Contains("DamageNumber(Clone)/Text: +2 HP", Run.LastScreen(output));
        }

        [Fact]
        public void APlayerSpellSkipsTheTurnAndTheNextTurnStarts()
        {
            using var player = new Player();
            var output = Start(player, 1030, new[] { "screen" }
                .Concat(Drag("PlayerSpellCard(Clone)", "Board/Dungeon/PlayArea")).Concat(new[] { "screen" }).ToArray());

            Assert.Contains("Canvas/InGameMenu/Run/Turn/Value: 1", Run.LastScreen(output.Substring(0, output.LastIndexOf("Screen texts:"))));
            var screen = Run.LastScreen(output);
            // Meditation (cost 0) gives its action point and the turn goes by without a tile laid.
            Assert.Contains("Canvas/InGameMenu/Run/Turn/Value: 2", screen);
            Assert.Contains(Points + "1/1", screen);
            Assert.Contains("PlayerSpellCard played", output);
            Assert.Contains("Board/Dungeon/DungeonDeck/Cards/DungeonTileCard(Clone)/Name: Corridor", screen);
        }
    }
}
