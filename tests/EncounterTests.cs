using System.Linq;
using Xunit;

namespace Tests
{
    // The encounters a run meets on the board (see RunTests for the Crypt and the corridor). Each corridor's hall holds a
    // goblin (3 HP, no armour), its alcove a chest of two red crystals, and its cell spikes of level 2 behind a door on
    // the cell's west side; the player starts with 10 HP and no weapons. An encounter is clicked on the board by pointing
    // at it, pressing and releasing.
    public class EncounterTests
    {
        const string Tiles = "Board/Dungeon/Table/Tiles/";
        const string PlacedHall = Tiles + "Corridor(Clone)/Hall/Spawner/";
        const string PlacedAlcove = Tiles + "Corridor(Clone)/Alcove/Spawner/";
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
            Assert.Contains("Board/Dungeon/HUD/Hp/Value: 8/10", Run.LastScreen(output));
            Assert.Contains("ENCOUNTER CONTROLLER : Terminate - disable encounter EncounterDoor(Clone)", output);
        }
    }
}
