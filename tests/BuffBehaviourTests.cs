using System.Linq;
using Xunit;
using static Tests.Run;

namespace Tests
{
    // The buffs' behaviours in a run, each reached by a card of the hero's saved deck (see CardPlayTests for dragging a card
    // and BuffTests for the goblin's poison and the HUD's buff panel).
    public class BuffBehaviourTests
    {
        const string Hand = "Board/Dungeon/Hand/Cards/";
        const string Corridor = "Board/Dungeon/Table/Tiles/Corridor(Clone)/";
        const string Goblin = Corridor + "Hall/Spawner/EncounterCombat(Clone)";
        const string Widget = "Board/Dungeon/HUD/Buffs/Area/BuffWidget(Clone)";
        const string Tooltip = "Canvas/Tooltips/GenericTooltip/";

        // A Crypt run from a campaign whose hero (1 the Adventurer, 3 the Druid, chosen on the hub) has researched the cards
        // and holds them alone in the deck.
        static string Start(Player player, int hero, string cards, params string[][] steps) => Run.OpenHub("Decline", player, Run.Account.TrimEnd('}')
            + $", \"UnlockedCardIds\": [{cards}], \"PlayerDecks\": [{{\"Name\": \"{(hero == 3 ? "DRUID" : "ADVENTURER")}_default\", \"HeroId\": {hero}, \"CardIdSet\": [{cards}]}}]}}",
            new[] { "wait 1" }.Concat(hero == 3 ? new[] { "click Canvas/MainMenu/Hub/Hero/Next" } : new string[0])
                .Concat(new[] { "click Canvas/MainMenu/Hub/Crypt/New/Explore", "wait 1" }).Concat(steps.SelectMany(s => s)).ToArray());


        // The Druid's Nature shield (cost 1, three turns) shields him until the goblin's blow of 3, which it halves to 1.
        [Fact]
        public void NatureShieldHalvesTheNextBlowAndIsGoneAfterIt()
        {
            using var player = new Player();
            var output = Start(player, 3, "1016", Drag("PlayerSpellCard(Clone)", "Board/Dungeon/PlayArea"),
                new[] { "point " + Widget, "wait 1", "screen" }, Run.PlayCorridor(turns: 1), Click(Goblin),
                new[] { "click Board/Dungeon/HUD/CombatPanel/Buttons/Engage", "wait 0.3", "screen", "wait 1", "screen" });

            var screens = Run.Screens(output);
            Assert.Contains(Tooltip + "Name: Nature shield", screens[0]);
            Assert.Contains(Tooltip + "Text: Halves the next blow taken. /  / 3 turns left", screens[0]);
            // The blow of 3 comes down to 1 (the goblin's poison beside it); the shield shows what it took and is gone a moment later.
            Assert.Contains("Board/Dungeon/HUD/Hp/Value: 7/8", screens[1]);
            Assert.Contains("BuffWidgetController: Emitting message: [2]", output);
            Assert.Contains(Widget + "/Illustration: NatureShield", screens[1]);
            Assert.DoesNotContain("NatureShield", screens[2]);
            Assert.Contains(Widget + "/Illustration: Poison", screens[2]);
        }
    
        // Entangle (see CardPlayTests) on the hall's goblin: the goblin no longer blocks the way, so exploration goes on and the
        // turn ends; its bubble over the goblin counts the turn left; Shadow slash's 2 then takes 1 more, and the goblin falls.
        [Fact]
        public void AnEntangledCreatureLetsExplorationGoOnShowsItsBubbleAndTakesOneMoreFromTheFirstBlow()
        {
            using var player = new Player();
            var output = Start(player, 1, "1013, 1021", Run.PlayCorridor(turns: 1),
                Drag("DungeonSpellCard(Clone)", "Board/Dungeon/Table/InteractionGrid/Cell(Clone)"), Click(Goblin), new[] { "screen" },
                Click(Goblin), Drag("CombatSpellCard(Clone)", "Board/Dungeon/PlayArea"), new[] { "screen" });

            var screens = Run.Screens(output);
            Assert.Contains("Canvas/InGameMenu/Run/Turn/Value: 3", screens[0]); // the corridor laid on the turn before
            Assert.Contains(Goblin + "/BuffBubbleBar/BuffBubble (Entangle(Clone))/Counter: 1", screens[0]);
            Assert.Contains("InflictsDamage to Goblin(Clone) (GameEntities.GameEntityCreature) for 1 Dmg. Hp left 0", output);
            Assert.Contains("DamageNumber(Clone)/Text: Defeated!", screens[1]);
            Assert.DoesNotContain(Goblin + "/Goblin", screens[1]);
        }

        // Mirror affliction (cost 1, two turns) on the engaged goblin: the goblin's counter-attack of 3 on the player comes back
        // on the goblin, which falls.
        [Fact]
        public void AMirroredCreatureTakesTheBlowItDealsThePlayer()
        {
            using var player = new Player();
            var output = Start(player, 1, "1005", Run.PlayCorridor(turns: 1), Click(Goblin), Drag("CombatSpellCard(Clone)", "Board/Dungeon/PlayArea"),
                new[] { "screen", "click Board/Dungeon/HUD/CombatPanel/Buttons/Engage", "wait 1", "screen" });

            var screens = Run.Screens(output);
            Assert.Contains(Goblin + "/BuffBubbleBar/BuffBubble (MirrorAffliction(Clone))/Counter: 2", screens[0]);
            Assert.Contains("Board/Dungeon/HUD/Hp/Value: 7/10", screens[1]);
            Assert.Contains("COMBAT LOGIC : Goblin(Clone) (GameEntities.GameEntityCreature) has been defeated after counter-attack!", output);
        }
    
        // The Druid's Wild form (cost 1, three turns): his strike on engaging, none without it, takes 1 off the goblin, whose
        // blow then weighs its 2 HP left, 1 lighter for his Bark skin (see TraitTests).
        [Fact]
        public void WildFormMakesThePlayersCombatStrikeOneHarder()
        {
            using var player = new Player();
            var output = Start(player, 3, "1014", Drag("PlayerSpellCard(Clone)", "Board/Dungeon/PlayArea"), Run.PlayCorridor(turns: 1), Click(Goblin),
                new[] { "click Board/Dungeon/HUD/CombatPanel/Buttons/Engage", "wait 1", "screen" });

            Assert.Contains("InflictsDamage to Goblin(Clone) (GameEntities.GameEntityCreature) for 1 Dmg. Hp left 2", output);
            Assert.Contains("Board/Dungeon/HUD/Hp/Value: 7/8", Run.LastScreen(output));
            Assert.Contains(Widget + "/Illustration: WildForm", Run.LastScreen(output));
        }
    }
}
