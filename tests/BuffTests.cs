using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    // Buffs and traits in a run (see EncounterTests for the corridor's goblin). The goblin is Venomous: its blow poisons
    // the player for two turns, and the poison takes 1 HP at each turn's start. The player's buffs show as widgets on the
    // HUD's buff panel; pointing at one shows its tooltip with the turns left.
    public class BuffTests
    {
        const string Widget = "Board/Dungeon/HUD/Buffs/Area/BuffWidget(Clone)";
        const string Tooltip = "Canvas/Tooltips/GenericTooltip/";
        const string Goblin = "Board/Dungeon/Table/Tiles/Corridor(Clone)/Hall/Spawner/EncounterCombat(Clone)";
        static readonly string[] SaveAndExit = { "click Canvas/InGameMenu/Run/Pause", "wait 0.5", "click Canvas/InGameMenu/Pause/SaveAndExit", "wait 1" };

        // The first corridor laid, its goblin clicked and engaged.
        static string[] Poisoned() => Run.PlayCorridor(turns: 1)
            .Concat(new[] { "point " + Goblin, "press", "release", "wait 0.5", "screen", "click Board/Dungeon/HUD/CombatPanel/Buttons/Engage", "wait 1" })
            .ToArray();

        static readonly string[] ShowBuff = { "point " + Widget, "wait 1", "screen" };

        [Fact]
        public void TheGoblinsVenomousBlowPoisonsThePlayerWhoLosesHealthEachTurnUntilItWearsOff()
        {
            using var player = new Player();
            var output = Run.Start(player, "Crypt", Poisoned().Concat(ShowBuff)
                .Concat(Run.PlayCorridor(3, "Cell(Clone)[4]")).Concat(ShowBuff)
                .Concat(Run.PlayCorridor(1, "Cell(Clone)[5]")).Concat(ShowBuff).ToArray());

            var screens = Run.Screens(output);
            // The combat panel shows the goblin's trait.
            Assert.Contains("Board/Dungeon/HUD/CombatPanel/Info/Traits/TraitLine(Clone)/Name: Venomous", screens[0]);
            Assert.Contains("Board/Dungeon/HUD/CombatPanel/Info/Traits/TraitLine(Clone)/Description: Its blows poison the hero.", screens[0]);
            // Struck for 3, the player is poisoned for two turns.
            Assert.Contains("Board/Dungeon/HUD/Hp/Value: 7/10", screens[1]);
            Assert.Contains(Tooltip + "Name: Poison", screens[1]);
            Assert.Contains(Tooltip + "Text: Loses health at the start of each turn. /  / 2 turns left", screens[1]);
            // The next turn's start takes 1 HP.
            Assert.Contains("Board/Dungeon/HUD/Hp/Value: 6/10", screens[2]);
            Assert.Contains(Tooltip + "Text: Loses health at the start of each turn. /  / 1 turn left", screens[2]);
            Assert.Contains("BuffWidgetController: Emitting message: -1", output);
            // The turn after, it has worn off: no widget, no more loss.
            Assert.Contains("No active object at " + Widget, output);
            Assert.Contains("Board/Dungeon/HUD/Hp/Value: 6/10", screens[3]);
            Assert.DoesNotContain(Tooltip, screens[3]);
        }

        [Fact]
        public void APoisonIsSavedWithTheRunAndComesBackWhenTheRunGoesOn()
        {
            using var player = new Player();
            Run.Start(player, "Crypt", Poisoned().Concat(SaveAndExit).ToArray());
            using (var snapshot = Run.Snapshot(player, "crypt"))
            {
                var buff = Assert.Single(snapshot.RootElement.GetProperty("Player").GetProperty("Buffs").EnumerateArray());
                Assert.Equal("poison", buff.GetProperty("BuffPrefabKey").GetString());
                Assert.Equal(2, buff.GetProperty("Duration").GetInt32());
                Assert.Equal(1, buff.GetProperty("PrimaryAmount").GetInt32());
            }

            var output = player.Play(new[] { "wait 3", "click Canvas/RootMenu/Entries/Buttons/Continue", "wait 1", "click Canvas/MainMenu/Hub/Crypt/Saved/Continue", "wait 1" }
                .Concat(ShowBuff).Concat(Run.PlayCorridor(3, "Cell(Clone)[4]")).Concat(new[] { "screen" }).ToArray());

            var screens = Run.Screens(output);
            Assert.Contains(Tooltip + "Text: Loses health at the start of each turn. /  / 2 turns left", screens[0]);
            Assert.Contains("Board/Dungeon/HUD/Hp/Value: 7/10", screens[0]);
            Assert.Contains("Board/Dungeon/HUD/Hp/Value: 6/10", screens[1]);
        }

        [Fact]
        public void ARunSavedWithABuffTheGameDoesNotKnowIsDiscardedAndTheDungeonStartsAfresh()
        {
            using var player = new Player();
            Run.Start(player, "Crypt", Poisoned().Concat(SaveAndExit).ToArray());
            var file = Directory.GetFiles(Path.Combine(player.DataPath, "campaigns"), "runSnapshot_crypt_*.json", SearchOption.AllDirectories).Single();
            File.WriteAllText(file, File.ReadAllText(file).Replace("\"poison\"", "\"rotten_luck\""));

            var output = player.Play("wait 3", "click Canvas/RootMenu/Entries/Buttons/Continue", "wait 1", "screen");

            Assert.Contains("RUN_SNAPSHOT : Discarding snapshot for crypt - buff prefab 'rotten_luck' does not resolve", output);
            Assert.Contains("Canvas/MainMenu/Hub/Crypt/New/Explore", Run.LastScreen(output));
            Assert.DoesNotContain("Canvas/MainMenu/Hub/Crypt/Saved/Continue", Run.LastScreen(output));
        }

        // The Lifestone (see GuildStoresTests), equipped from the vault, adds 5 to the hero's maximum HP: the HUD shows it, and the
        // goblin's blow leaves the player with more.
        [Fact]
        public void AStatModifierFromGearRaisesTheStatShownAndWhatIsLeftAfterCombat()
        {
            using var player = new Player();
            Directory.CreateDirectory(player.DataPath);
            File.WriteAllText(Path.Combine(player.DataPath, "accountData.json"), "{\"VersionMajor\": 1, \"GuildLevel\": 2, \"Xp\": 30, "
                + "\"Inventories\": [{\"Key\": \"GuildVault\", \"Slots\": [{\"SlotIndex\": 0, \"ItemId\": 5000, \"Quantity\": 1}]}]}");
            var output = player.Play(new[] { "wait 3", "click Canvas/TelemetryConsentDialog/Decline" }.Concat(Player.Welcome).Concat(new[]
            {
                "click Canvas/RootMenu/Entries/Buttons/Continue", "wait 1",
                "click Canvas/MainMenu/Tabs/Vault", "wait 0.5", "rightclick Canvas/MainMenu/Vault/Vault/Slots/InventorySlot(Clone)",
                "click Canvas/MainMenu/Tabs/Dungeons", "click Canvas/MainMenu/Hub/Crypt/New/Explore", "wait 1", "screen",
            }).Concat(Poisoned()).Concat(new[] { "screen" }).ToArray());

            var screens = Run.Screens(output);
            Assert.Contains("Board/Dungeon/HUD/MaxHp/Value: 15", screens[0]);
            Assert.Contains("Board/Dungeon/HUD/Hp/Value: 15/15", screens[0]);
            Assert.Contains("Board/Dungeon/HUD/Hp/Value: 12/15", screens[2]);
        }
    }
}
