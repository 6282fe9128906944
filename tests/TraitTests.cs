using System.Linq;
using Xunit;

namespace Tests
{
    // The heroes' traits in a run (see RunTests for the Crypt and its corridor): the Adventurer's Scout gains 1 more action
    // point from two tiles or more explored at once; the Druid's Bark skin takes 1 off each blow (down to 1) and his Herb
    // seller gives him 5 gold at each level's start.
    public class TraitTests
    {
        [Fact]
        public void TheDruidsTraitsShowOnHisDetailsAndLightenTheGoblinsBlowAndFillHisPurse()
        {
            using var player = new Player();
            var screens = Run.Screens(Run.OpenHub("Decline", player, Run.Account, new[]
            {
                "wait 1", "click Canvas/MainMenu/Hub/Hero/Next", "click Canvas/MainMenu/Tabs/Heroes", "wait 0.5", "screen",
                "click Canvas/MainMenu/Tabs/Dungeons", "click Canvas/MainMenu/Hub/Crypt/New/Explore", "wait 1", "screen",
            }.Concat(Run.PlayCorridor(turns: 1)).Concat(new[]
            {
                "point Board/Dungeon/Table/Tiles/Corridor(Clone)/Hall/Spawner/EncounterCombat(Clone)", "press", "release", "wait 0.5",
                "click Board/Dungeon/HUD/CombatPanel/Buttons/Engage", "wait 0.5", "screen",
            }).ToArray()));

            const string Traits = "Canvas/MainMenu/Heroes/Hero/Details/Traits/";
            Assert.Contains(Traits + "TraitWidget(Clone)[2]/Name: Bark skin", screens[0]);
            Assert.Contains(Traits + "TraitWidget(Clone)[3]/Description: Starts each level with 5 more gold.", screens[0]);
            Assert.Contains("Board/Dungeon/HUD/Gold/Value: 5", screens[1]);
            // The goblin strikes back for its 3 HP, 1 lighter.
            Assert.Contains("Board/Dungeon/HUD/Hp/DamageNumber(Clone)/Text: -2 HP", screens[2]);
            Assert.Contains("Board/Dungeon/HUD/Hp/Value: 6/8", screens[2]);
        }

        [Fact]
        public void TheAdventurersScoutGainsOneMoreActionPointFromTwoTilesExploredAtOnce()
        {
            using var player = new Player();
            // A corridor at (2, 1) turned twice opens its hall west, onto nothing explored; one at (1, 1) turned once joins it
            // to the entrance, and both are explored at once.
            var output = Run.Start(player, "Crypt", Run.PlayCorridor(2, "Cell(Clone)[4]").Concat(Run.PlayCorridor(1))
                .Select(l => l == "wait 1" ? "wait 0.3" : l).Concat(new[] { "screen" }).ToArray());

            Assert.Contains("[GameMetricsCollector] Turn 2 started. Explored tiles : 2/2", output);
            Assert.Contains("ActionPointNumber(Clone)/Text: +2 AP", Run.LastScreen(output));
        }
    }
}
