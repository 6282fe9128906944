using System.Linq;
using Xunit;

namespace Tests
{
    // The encounters a run meets on the board (see RunTests for the Crypt and the corridor). Each corridor's hall holds a
    // goblin (3 HP, no armour), its alcove a chest of two red crystals, and its cell spikes of level 2 and a goblin guard
    // behind a door on the cell's west side; a goblin leaves a loot bag when it falls. The player starts with 10 HP and no
    // weapons. An encounter is clicked on the board by pointing
    // at it, pressing and releasing.
    public class EncounterTests
    {
        const string Tiles = "Board/Dungeon/Table/Tiles/";
        const string PlacedHall = Tiles + "Corridor(Clone)/Hall/Spawner/";
        const string PlacedAlcove = Tiles + "Corridor(Clone)/Alcove/Spawner/";
        const string PlacedCell = Tiles + "Corridor(Clone)/Cell/";
        static readonly string[] SaveAndExit = { "click Canvas/InGameMenu/Run/Pause", "wait 0.5", "click Canvas/InGameMenu/Pause/SaveAndExit", "wait 1" };

        static string[] Click(string path) => new[] { "point " + path, "press", "release", "wait 0.5" };

        [Fact]
        public void TheBoardsTilesSpawnTheirEncountersAndTheDealtCardShowsThem()
        {
            using var player = new Player();
            var screen = Run.LastScreen(Run.Start(player, "Crypt", "screen"));

            // The vault's random spawner elects the goblin or, failing its roll, the golem (6 HP) as its guard.
            Assert.Matches(@"Tiles/Goal\(Clone\)/Vault/Guard/EncounterCombat\(Clone\)/"
                + @"(Goblin\(Clone\)/GoblinModel\(Clone\)/Label: Enemy 3|Golem\(Clone\)/GolemModel\(Clone\)/Label: Enemy 6)", screen);
            Assert.Contains("Board/Dungeon/DungeonDeck/Cards/DungeonTileCard(Clone)/Illustration/CreatureIcon(Clone)/Label: 3", screen);
        }

        [Fact]
        public void AnEncounterInARoomNotYetExploredRefusesTheClick()
        {
            using var player = new Player();
            var screen = Run.LastScreen(Run.Start(player, "Crypt",
                Run.Click(Tiles + "Goal(Clone)/Vault/Guard/EncounterCombat(Clone)").Concat(new[] { "screen" }).ToArray()));

            // The pointer meets the vault's guard, whose tooltip shows, but no combat opens before the vault is reached.
            Assert.Matches(@"Canvas/Tooltips/EntityTooltip/Name: .*(Goblin|Stone golem)", screen);
            Assert.DoesNotContain("Board/Dungeon/HUD/CombatPanel", screen);
        }

        [Fact]
        public void EngagingACreatureTradesBlowsAndTakesItOffTheBoard()
        {
            using var player = new Player();
            var output = Run.Start(player, "Crypt", Run.PlayCorridor(turns: 1)
                .Concat(Click(PlacedHall + "EncounterCombat(Clone)")).Concat(new[] { "screen" })
                .Concat(new[] { "click Board/Dungeon/HUD/CombatPanel/Buttons/Engage", "wait 1", "screen" }).ToArray());

            var panel = Run.LastScreen(output.Substring(0, output.LastIndexOf("Screen texts:")));
            Assert.Contains(PlacedHall + "EncounterCombat(Clone)/Goblin(Clone)/GoblinModel(Clone)/Label: Enemy 3", panel);
            Assert.Contains("Board/Dungeon/HUD/CombatPanel/Info/Name/Text: Goblin", panel);
            Assert.Contains("Board/Dungeon/HUD/CombatPanel/Info/Stats/Hp/Value: 3", panel);
            // The player strikes with no weapons for 0, the goblin strikes back for its 3 HP left, and the player ends it.
            var after = Run.LastScreen(output);
            Assert.Contains("Board/Dungeon/HUD/Hp/Value: 7/10", after);
            Assert.Contains("Board/Dungeon/HUD/Hp/DamageNumber(Clone)/Text: -3", after);
            Assert.Contains("DamageNumber(Clone)/Text: Defeated!", after);
            Assert.DoesNotContain(PlacedHall + "EncounterCombat(Clone)/Goblin", after);
            Assert.DoesNotContain("Board/Dungeon/HUD/CombatPanel", after);
            Assert.Contains("COMBAT LOGIC : Goblin(Clone) (GameEntities.GameEntityCreature) has been defeated after counter-attack!", output);
        }
    
        [Fact]
        public void PickingAChestPutsItsLootInTheRunBackpack()
        {
            using var player = new Player();
            var output = Run.Start(player, "Crypt", Run.PlayCorridor(turns: 1)
                .Concat(Click(PlacedAlcove + "EncounterPickable(Clone)")).Concat(new[] { "screen" }).Concat(SaveAndExit).ToArray());

            Assert.DoesNotContain(PlacedAlcove + "EncounterPickable(Clone)", Run.LastScreen(output));
            using var snapshot = Run.Snapshot(player, "crypt");
            var slot = Assert.Single(snapshot.RootElement.GetProperty("Player").GetProperty("Inventory").EnumerateArray());
            Assert.Equal(2000, slot.GetProperty("ItemId").GetInt32()); // ITEM_RED_CRYSTALS
            Assert.Equal(2, slot.GetProperty("Quantity").GetInt32());
        }

        [Fact]
        public void OpeningADoorLetsExplorationOnIntoARoomWhoseTrapSpringsOnThePlayer()
        {
            using var player = new Player();
            // Turned three quarters, the corridor's cell opens south onto the entrance, through the door on that side.
            var door = Tiles + "Corridor(Clone)/EncounterDoor(Clone)";
            var output = Run.Start(player, "Crypt", Run.PlayCorridor(turns: 3).Concat(new[] { "screen" })
                .Concat(Click(door)).Concat(new[] { "screen" }).ToArray());

            Assert.Contains("Board/Dungeon/HUD/Hp/Value: 10/10", Run.LastScreen(output.Substring(0, output.LastIndexOf("Screen texts:"))));
            var after = Run.LastScreen(output);
            Assert.Contains("Board/Dungeon/HUD/Hp/Value: 8/10", after);
            Assert.Contains("Board/Dungeon/HUD/Hp/DamageNumber(Clone)/Text: -2", after);
            // The door swings open and the spikes spring, each as its game event; the sprung trap ends as an encounter.
            Assert.Contains("GAME EVENT MANAGER : Spawned Game Event 'OpenDoor'", output);
            Assert.Contains("GAME EVENT MANAGER : Spawned Game Event 'Sprung'", output);
            Assert.Contains("GameMetrics.AddInteraction: entityId=TRAP_SMALL_SPIKES", output);
        }

        [Fact]
        public void ADoorOpeningOntoNothingIsRefusedAndStaysShut()
        {
            using var player = new Player();
            // Turned once, the corridor's cell has its door on the north side, where no tile lies.
            var door = Tiles + "Corridor(Clone)/EncounterDoor(Clone)";
            var output = Run.Start(player, "Crypt", Run.PlayCorridor(turns: 1).Concat(Click(door)).Concat(new[] { "screen" }).ToArray());

            Assert.Contains("DamageNumber(Clone)/Text: Nothing to open onto", Run.LastScreen(output));
            Assert.Contains("GAME EVENT MANAGER : Spawned Game Event 'Shake'", output);
            Assert.DoesNotContain("Spawned Game Event 'OpenDoor'", output);
            Assert.DoesNotContain("entityId=DOOR_ONE_TILE", output);
        }

        [Fact]
        public void AGuardBehindTheCellWallBlocksExplorationUntilItFallsAndLeavesALootBag()
        {
            using var player = new Player();
            // Wall hammer (1008) knocks down the cell wall of the corridor turned once: the cell joins the hall, its spikes spring.
            var output = CardPlayTests.Start(player, 1008, Run.PlayCorridor(turns: 1)
                .Concat(Run.Drag("DungeonSpellCard(Clone)", "Board/Dungeon/Table/InteractionGrid/Cell(Clone)")).Concat(Click(Tiles + "Corridor(Clone)/CellWall"))
                .Concat(new[] { "wait 1" }).Concat(Click(PlacedAlcove + "EncounterPickable(Clone)")).Concat(new[] { "screen" })
                .Concat(Click(PlacedCell + "Guard/EncounterGuard(Clone)"))
                .Concat(new[] { "click Board/Dungeon/HUD/CombatPanel/Buttons/Engage", "wait 1", "screen" })
                .Concat(Click(PlacedCell + "Guard/EncounterPickable(Clone)")).Concat(SaveAndExit).ToArray());

            // While the cell's goblin blocks the way, the chest refuses the click and the blocker is pointed out.
            Assert.Contains("GAME MANAGER : Exploration blocked by encounter", output);
            var blocked = Run.LastScreen(output.Substring(0, output.LastIndexOf("Screen texts:")));
            Assert.Contains("DamageNumber(Clone)/Text: Deal with what blocks the way first", blocked);
            Assert.Contains(PlacedCell + "Guard/EncounterGuard(Clone)/Goblin(Clone)/GoblinModel(Clone)/Label: Enemy 3", blocked);
            Assert.DoesNotContain("Spawned Game Event 'OpenChest'", output);

            // Once it falls, exploration goes on into the next turn, whose start takes 1 HP for the poison of its blow (see
            // BuffTests), and the loot bag it leaves is picked up.
            var after = Run.LastScreen(output);
            Assert.Contains("Game phase changed from BLOCKED_EXPLORATION to SYSTEM", output);
            Assert.Contains("Board/Dungeon/HUD/Hp/Value: 4/10", after);
            Assert.DoesNotContain(PlacedCell + "Guard/EncounterGuard(Clone)/Goblin", after);
            using var snapshot = Run.Snapshot(player, "crypt");
            Assert.Equal(2, snapshot.RootElement.GetProperty("Context").GetProperty("GamePhase").GetInt32()); // DUNGEON_CARD_TURN
            var slot = Assert.Single(snapshot.RootElement.GetProperty("Player").GetProperty("Inventory").EnumerateArray());
            Assert.Contains(slot.GetProperty("ItemId").GetInt32(), new[] { 1100, 2000 }); // the bag's gold coins or red crystals
        }

        [Fact]
        public void AGameEventHoldsThePointerUntilItHasPlayed()
        {
            using var player = new Player();
            // The goblin is clicked while the chest opens, then again once it has.
            var output = Run.Start(player, "Crypt", Run.PlayCorridor(turns: 1).Concat(Click(PlacedAlcove + "EncounterPickable(Clone)"))
                .Concat(Click(PlacedHall + "EncounterCombat(Clone)")).Concat(new[] { "screen", "wait 1" })
                .Concat(Click(PlacedHall + "EncounterCombat(Clone)")).Concat(new[] { "screen" }).ToArray());

            Assert.Contains("GAME EVENT MANAGER : Spawned Game Event 'OpenChest'", output);
            var opening = Run.LastScreen(output.Substring(0, output.LastIndexOf("Screen texts:")));
            Assert.Contains("DamageNumber(Clone)/Text: +2 Red crystals", opening);
            Assert.DoesNotContain("Board/Dungeon/HUD/CombatPanel", opening);
            Assert.Contains("Board/Dungeon/HUD/CombatPanel/Info/Name/Text: Goblin", Run.LastScreen(output));
        }
    }
}
