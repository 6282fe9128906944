using System.Linq;
using System.Text.Json;
using Xunit;

namespace Tests
{
    // The encounter director's rules over the Crypt's corridors (see EncounterTests), each corridor's tile built as its card
    // is dealt: the first at the run's start, the next one each time a corridor is laid. A corridor's hall has an empty
    // corner beside its goblin, and its alcove a nook of red crystals beside its chest. The scene's rule makes a chest
    // rolled while another lies unopened on the board a loot bag; the Crypt's make red crystals rolled while the player
    // carries some gold coins, and put gold coins into a corner once two turns have gone by without any. Gold coins are
    // picked up as their room is explored (EncounterPropertyOverride).
    public class EncounterDirectorTests
    {
        // Three corridors laid towards the vault, with the given lines played once the first is laid.
        internal static string[] ThreeCorridors(params string[] afterFirst) => Run.PlayCorridor(1).Concat(afterFirst)
            .Concat(Run.PlayCorridor(3, "Cell(Clone)[4]")).Concat(Run.PlayCorridor(1, "Cell(Clone)[5]")).ToArray();

        // What a laid tile's spawners rolled, as "spawner entity amount".
        static string[] Encounters(JsonElement root, int x, int y) => root.GetProperty("Board").GetProperty("Tiles").EnumerateArray()
            .Single(t => t.GetProperty("X").GetInt32() == x && t.GetProperty("Y").GetInt32() == y)
            .GetProperty("Rooms").EnumerateArray().SelectMany(r => r.GetProperty("Encounters").EnumerateArray())
            .Select(e => $"{e.GetProperty("SpawnerPath").GetString()} {e.GetProperty("EntityKey").GetString()} {e.GetProperty("Amount").GetInt32()}").ToArray();

        [Fact]
        public void WithNothingPickedUpAChestLyingOnTheBoardTurnsTheNextIntoLootBagsAndTwoTurnsWithoutCoinsFillACorner()
        {
            using var player = new Player();
            // A stream where the director's 99 % rolls come out (seed 0's third misses since the corridors' cobwebs roll too).
            player.Settings["UNITY_STANDIN_SEED"] = "1";
            var output = Run.Start(player, "Crypt", ThreeCorridors().Append("screen").ToArray());

            using var snapshot = Run.Snapshot(player, "crypt");
            var root = snapshot.RootElement;
            Assert.Equal(new[] { "Hall/Spawner goblin 1", "Alcove/Spawner chest 1", "Alcove/Nook crystals 2", "Cell/Spawner spikes 1", "Cell/Guard goblin 1" },
                Encounters(root, 1, 1));
            Assert.Equal(new[] { "Hall/Spawner goblin 1", "Alcove/Spawner loot_bag 1", "Alcove/Nook crystals 2", "Cell/Spawner spikes 1", "Cell/Guard goblin 1" },
                Encounters(root, 2, 1));
            // The third was built on turn 2, with no coins since the run's start.
            Assert.Equal(new[] { "Hall/Spawner goblin 1", "Hall/Corner coins 5", "Alcove/Spawner loot_bag 1", "Alcove/Nook crystals 2", "Cell/Spawner spikes 1", "Cell/Guard goblin 1" },
                Encounters(root, 2, 2));
            Assert.Contains("Board/Dungeon/HUD/Gold/Value: 5", Run.LastScreen(output));
        }

        [Fact]
        public void AChestOpenedBeforeTheThirdIsDealtLeavesItsChestAndTheCarriedCrystalsComeAsCoinsThatKeepTheCornerEmpty()
        {
            using var player = new Player();
            Run.Start(player, "Crypt", ThreeCorridors("point Board/Dungeon/Table/Tiles/Corridor(Clone)/Alcove/Spawner/EncounterPickable(Clone)",
                "press", "release", "wait 1"));

            using var snapshot = Run.Snapshot(player, "crypt");
            Assert.Equal(new[] { "Hall/Spawner goblin 1", "Alcove/Spawner chest 1", "Alcove/Nook coins 5", "Cell/Spawner spikes 1", "Cell/Guard goblin 1" },
                Encounters(snapshot.RootElement, 2, 2));
        }
    }
}
