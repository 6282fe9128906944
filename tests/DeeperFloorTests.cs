using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    // The Crypt's second floor (see RunEndTests for the way to the vault): its corridors roll other encounters than the
    // first's, a stone golem (6 HP, 2 armour, Retaliate: it strikes back 1 harder) in the hall, a strongbox in the alcove
    // (two of its three treasures, gems, tome pages and gold, then 2 red crystals while fewer than three came) and an iron
    // door, which takes an iron key to open, on the cell; nor has it the first's cobwebs or grid wall, and its vault lies
    // at (3, 1) rather than (3, 3). The Iron passe-partout carried in the mission backpack gives three keys.
    public class DeeperFloorTests
    {
        const string Corridor = "Board/Dungeon/Table/Tiles/Corridor(Clone)/";

        // To the second floor (with a screen once the first corridor is laid), where a corridor at (1, 1) turned thrice has
        // its iron door on the south side, onto the entrance; a click on that door.
        static readonly string[] ToTheIronDoor = RunEndTests.ToTheVault.Take(10).Append("screen").Concat(RunEndTests.ToTheVault.Skip(10))
            .Concat(Run.PlayCorridor(turns: 3))
            .Concat(new[] { "screen", "point " + Corridor + "EncounterDoor(Clone)", "press", "release", "wait 0.5", "screen" }).ToArray();

        [Fact]
        public void TheSecondFloorsIronDoorIsRefusedWithoutAKey()
        {
            using var player = new Player();
            var screens = Run.Screens(Run.Start(player, "Crypt", ToTheIronDoor));

            Assert.Contains("Canvas/InGameMenu/Run/DungeonLevel/Value: 2/2", screens[^2]);
            Assert.Contains("DamageNumber(Clone)/Text: Iron keys needed: 1", screens[^1]);
        }

        // The hall and alcove of a second-floor corridor turned once, which the entrance reaches.
        [Fact]
        public void TheSecondFloorsStrongboxGivesTwoTreasuresAndCrystalsAndItsGolemRetaliates()
        {
            using var player = new Player();
            var output = Run.Start(player, "Crypt", RunEndTests.ToTheVault.Concat(Run.PlayCorridor(turns: 1)).Concat(new[]
            {
                "screen", "point " + Corridor + "Alcove/Spawner/EncounterPickable(Clone)", "press", "release", "wait 0.5", "screen", "wait 0.5",
                "point " + Corridor + "Hall/Spawner/EncounterCombat(Clone)", "press", "release", "wait 0.5", "screen",
                "click Board/Dungeon/HUD/CombatPanel/Buttons/Engage", "wait 0.5", "screen",
            }).ToArray());
            var screens = Run.Screens(output);

            Assert.Contains(Corridor + "Hall/Spawner/EncounterCombat(Clone)/Golem(Clone)/GolemModel(Clone)/Label: Enemy 6", screens[^4]);
            var treasures = new[] { "+1 Gems", "+2 Tome pages", "+10 Gold" };
            Assert.Equal(2, treasures.Count(t => screens[^3].Contains("DamageNumber(Clone)/Text: " + t)));
            Assert.Contains("DamageNumber(Clone)/Text: +2 Red crystals", screens[^3]);
            Assert.Contains("Board/Dungeon/HUD/CombatPanel/Info/Traits/TraitLine(Clone)/Description: It strikes back 1 harder.", screens[^2]);
            // The golem strikes back for its 6 HP and 1 more, and names its trait.
            Assert.Contains("DamageNumber(Clone)/Text: Retaliate", screens[^1]);
            Assert.Contains("Board/Dungeon/HUD/Hp/Value: 3/10", screens[^1]);
            // The second strike goes through its armour too, so the golem falls.
            Assert.Contains("InflictsDamage to Golem(Clone) (GameEntities.GameEntityCreature) for 8 Dmg. Hp left 0", output);
        }

        // The two vaults of the board's "vault" group, one allowed on each floor (GroupPresence).
        [Fact]
        public void TheSecondFloorsVaultLiesElsewhere()
        {
            using var player = new Player();
            const string Inspect = "inspect Board/Dungeon/Table/Tiles/Goal(Clone)";
            var output = Run.Start(player, "Crypt", RunEndTests.ToTheVault.Prepend(Inspect).Append(Inspect).ToArray());

            var vaults = Regex.Matches(output, @"Goal\(Clone\): position (\S+ \S+ \S+),").Select(m => m.Groups[1].Value);
            Assert.Equal(new[] { "25.00 0.00 25.00", "25.00 0.00 5.00" }, vaults);
        }

        [Fact]
        public void AnIronKeyFromThePassePartoutOpensTheIronDoor()
        {
            using var player = new Player();
            var output = Run.OpenHub("Decline", player, Run.Account.TrimEnd('}')
                + ", \"Inventories\": [{\"Key\": \"GuildVault\", \"Slots\": [{\"SlotIndex\": 0, \"ItemId\": 3001, \"Quantity\": 1}]}]}",
                new[] { "wait 1", "click Canvas/MainMenu/Tabs/Vault", "wait 0.5", "rightclick Canvas/MainMenu/Vault/Vault/Slots/InventorySlot(Clone)",
                    "click Canvas/MainMenu/Tabs/Dungeons", "click Canvas/MainMenu/Hub/Crypt/New/Explore", "wait 1" }.Concat(ToTheIronDoor).ToArray());

            var screens = Run.Screens(output);
            // The first floor's halls have cobwebs and its grid a wall, which the second floor's lack (ChancePresence, Chance).
            Assert.Contains(Corridor + "Hall/Cobwebs: layers 2", screens[0]);
            Assert.DoesNotContain("Cobwebs", screens[^1]);
            using var snapshot = Run.Snapshot(player, "crypt");
            Assert.Equal(0, snapshot.RootElement.GetProperty("Board").GetProperty("GridWalls").GetArrayLength());
            const string Keys = "Board/Dungeon/HUD/Backpack/Slots/InventorySlot(Clone)/Quantity: ";
            Assert.Contains(Keys + "3", screens[^2]);
            Assert.Contains("GAME EVENT MANAGER : Spawned Game Event 'OpenDoor'", output);
            Assert.Contains(Keys + "2", screens[^1]);
        }
    }
}
