using System.Linq;
using Xunit;
using static Tests.Run;

namespace Tests
{
    // The spell cards of the spells and buffs no card carried before, each played from the hand in a Crypt run (see
    // CardPlayTests for dragging a card, BuffBehaviourTests for the buffs). The hero's saved deck holds the cards, two at
    // most; a debug build's AddActionPoints gives a point where the turn has none.
    public class SpellCardTests
    {
        const string Hand = "Board/Dungeon/Hand/Cards/";
        const string Corridor = "Board/Dungeon/Table/Tiles/Corridor(Clone)/";
        const string Goblin = Corridor + "Hall/Spawner/EncounterCombat(Clone)";
        const string Points = "Board/Dungeon/HUD/ActionPoints/Value: ";
        const string PlayArea = "Board/Dungeon/PlayArea";
        const string Cell = "Board/Dungeon/Table/InteractionGrid/Cell(Clone)";
        static readonly string[] Engage = { "click Board/Dungeon/HUD/CombatPanel/Buttons/Engage", "wait 1" };
        static readonly string[] Retreat = { "click Board/Dungeon/HUD/CombatPanel/Buttons/Retreat", "wait 1" };
        static readonly string[] AddPoint = { "click Canvas/DebugOverlay/AddActionPoints" };
        static readonly string[] Screen = { "screen" };

        static string[] Entangle => Drag("DungeonSpellCard(Clone)", "Board/Dungeon/Table/InteractionGrid/Cell(Clone)").Concat(Click(Goblin)).ToArray();

        // A Crypt run from a campaign whose hero (1 the Adventurer, 3 the Druid, chosen on the hub) has researched the cards
        // and holds them alone in the deck.
        static string Start(Player player, int hero, string cards, params string[][] steps) => Run.OpenHub("Decline", player, Run.Account.TrimEnd('}')
            + $", \"UnlockedCardIds\": [{cards}], \"PlayerDecks\": [{{\"Name\": \"{(hero == 3 ? "DRUID" : "ADVENTURER")}_default\", \"HeroId\": {hero}, \"CardIdSet\": [{cards}]}}]}}",
            new[] { "wait 1" }.Concat(hero == 3 ? new[] { "click Canvas/MainMenu/Hub/Hero/Next" } : new string[0])
                .Concat(new[] { "click Canvas/MainMenu/Hub/Crypt/New/Explore", "wait 1" }).Concat(steps.SelectMany(s => s)).ToArray());

        static int Count(string screen, string text) => screen.Split('\n').Count(l => l.Contains(text));

        // Shadow radiance (cost 1) with no creature in reach is refused and stays in the hand, its damage reading 0; once the
        // corridor brings the goblin within reach it reads 1 (1 a creature) and takes it off the goblin.
        [Fact]
        public void ShadowRadianceHitsEachCreatureInReachAndIsRefusedWithNone()
        {
            using var player = new Player();
            player.Settings["UNITY_DEBUG_BUILD"] = "1";
            var output = Start(player, 1, "1020", AddPoint, Screen, Drag("PlayerSpellCard(Clone)", PlayArea), Screen,
                Run.PlayCorridor(turns: 1), Screen, Drag("PlayerSpellCard(Clone)", PlayArea), Screen);

            var screens = Run.Screens(output);
            Assert.Contains(Hand + "PlayerSpellCard(Clone)/Description: Deal 0 magic damage to each creature within reach: 1 for each of them.", screens[0]);
            Assert.Contains("DamageNumber(Clone)/Text: Not on this target", screens[1]);
            Assert.Equal(Count(screens[0], "/Name: Shadow radiance"), Count(screens[1], "/Name: Shadow radiance"));
            Assert.Contains(Points + "1/1", screens[1]);
            Assert.Contains(Hand + "PlayerSpellCard(Clone)/Description: Deal 1 magic damage to each creature within reach: 1 for each of them.", screens[2]);
            Assert.Contains("InflictsDamage to Goblin(Clone) (GameEntities.GameEntityCreature) for 1 Dmg. Hp left 2", output);
            Assert.Contains(Points + "0/1", screens[3]);
        }

        // Sealed pact (cost 1) on the entangled goblin: its 2 soul damage, then Entangle's 1 more, and the goblin falls (its
        // buffs cleared under Entangle's own blow). Spirits flow (cost 0)
        // after Mirror affliction spent the turn's point on the engaged goblin: the point back, the Mirror bubble gone.
        [Fact]
        public void SealedPactHurtsAndSpiritsFlowGainsAPointForEachAfflictedCreatureLiftingItsAfflictions()
        {
            using var pact = new Player();
            var output = Start(pact, 1, "1013, 1018", Run.PlayCorridor(turns: 1), Entangle, Screen, Drag("PlayerSpellCard(Clone)", PlayArea), Screen);
            var screens = Run.Screens(output);
            Assert.Contains(Goblin + "/BuffBubbleBar/BuffBubble (Entangle(Clone))", screens[0]);
            Assert.Contains("InflictsDamage to Goblin(Clone) (GameEntities.GameEntityCreature) for 2 Dmg. Hp left 1", output);
            Assert.Contains("DamageNumber(Clone)/Text: Defeated!", screens[1]);
            Assert.DoesNotContain("BuffBubble (Entangle(Clone))", screens[1]);
            Assert.DoesNotContain("Exception", output);
            Assert.Contains(Points + "0/1", screens[1]);

            using var flow = new Player();
            output = Start(flow, 1, "1005, 1024", Run.PlayCorridor(turns: 1), Click(Goblin), Drag("CombatSpellCard(Clone)", PlayArea), Retreat, Screen,
                Drag("PlayerSpellCard(Clone)", PlayArea), Screen);
            screens = Run.Screens(output);
            Assert.Contains(Goblin + "/BuffBubbleBar/BuffBubble (MirrorAffliction(Clone))", screens[0]);
            Assert.Contains(Points + "0/1", screens[0]);
            Assert.DoesNotContain("BuffBubble (MirrorAffliction(Clone))", screens[1]);
            Assert.Contains(Points + "1/1", screens[1]);
        }

        // Life drain (cost 1; 2 damage, 2 HP healed, 1 point at full HP) after Shadow slash left the goblin 1 HP and the turn
        // 1 of its 2 points: the goblin falls, and the hero at full HP gets the point back that the card then costs.
        [Fact]
        public void LifeDrainGivesAPointToAHeroAtFullHp()
        {
            using var player = new Player();
            player.Settings["UNITY_DEBUG_BUILD"] = "1";
            var output = Start(player, 1, "1000, 1021", Run.PlayCorridor(turns: 1), AddPoint, Click(Goblin), Screen,
                Drag("CombatSpellCard(Clone)", PlayArea), Drag("CombatSpellCard(Clone)", PlayArea), Screen);

            var screens = Run.Screens(output);
            Assert.Contains(Hand + "CombatSpellCard(Clone)/Name: Shadow slash", screens[0]);
            Assert.Contains(Hand + "CombatSpellCard(Clone)[2]/Description: Deal 2 magic damage and heal 2 HP; gain 1 action point if your HP was full.", screens[0]);
            Assert.Contains("InflictsDamage to Goblin(Clone) (GameEntities.GameEntityCreature) for 1 Dmg. Hp left 0", output);
            Assert.Contains("DamageNumber(Clone)/Text: Defeated!", screens[1]);
            Assert.Contains("Board/Dungeon/HUD/Hp/Value: 10/10", screens[1]);
            Assert.Contains(Points + "1/2", screens[1]);
        }

        // Last word (cost 0) beside Lightning (cost 2): Lightning leaves the hand and the goblin takes its 2 and 1 more, and
        // falls; the other Last word stays.
        [Fact]
        public void LastWordDiscardsTheCostliestOtherCardAndDealsItsCostAndOneMore()
        {
            using var player = new Player();
            var output = Start(player, 1, "1019, 1004", Run.PlayCorridor(turns: 1), Click(Goblin), Screen, Drag("CombatSpellCard(Clone)[2]", PlayArea), Screen);

            var screens = Run.Screens(output);
            Assert.Contains(Hand + "CombatSpellCard(Clone)/Name: Lightning", screens[0]);
            Assert.Contains(Hand + "CombatSpellCard(Clone)[2]/Name: Last word", screens[0]);
            Assert.Contains("InflictsDamage to Goblin(Clone) (GameEntities.GameEntityCreature) for 3 Dmg. Hp left 0", output);
            Assert.DoesNotContain("/Name: Lightning", screens[1]);
            Assert.Equal(1, Count(screens[1], "/Name: Last word"));
            Assert.Contains(Points + "1/1", screens[1]);
        }

        // Blood pact (cost 0, sacrifice) on the cell's guard, the hero at 8 HP after the cell's spikes (the cell wall knocked down
        // with Wall hammer): 7 HP spent, 7 damage (its 3 HP taken), and the guard falls. At 1 HP the other Blood pact is refused
        // on the hall's goblin and stays.
        [Fact]
        public void BloodPactSpendsAllHpButOneAndIsRefusedAtOne()
        {
            using var player = new Player();
            var output = Start(player, 1, "1022, 1008", Run.PlayCorridor(turns: 1), Drag("DungeonSpellCard(Clone)", Cell), Click(Corridor + "CellWall"),
                Click(Corridor + "Cell/Guard/EncounterGuard(Clone)"),
                Screen, Drag("CombatSpellCard(Clone)", PlayArea), Screen, Click(Goblin), Drag("CombatSpellCard(Clone)", PlayArea), Screen);

            var screens = Run.Screens(output);
            Assert.Contains(Hand + "CombatSpellCard(Clone)/Description: <b><smallcaps><font=\"CardDescriptionTags\">Sacrifice</font></smallcaps></b>: "
                + "Spend all your HP but 1 and deal 1 soul damage for each HP spent, plus 0.", screens[0]);
            Assert.Contains("Board/Dungeon/HUD/Hp/Value: 8/10", screens[0]);
            Assert.Contains("InflictsDamage to Player (Player.PlayerInstance) for 7 Dmg. Hp left 1", output);
            Assert.Contains("Board/Dungeon/HUD/Hp/Value: 1/10", screens[1]);
            Assert.Contains("DamageNumber(Clone)/Text: Defeated!", screens[1]);
            Assert.Contains("DamageNumber(Clone)/Text: Not on this target", screens[2]);
            Assert.Equal(Count(screens[1], "/Name: Blood pact"), Count(screens[2], "/Name: Blood pact"));
            Assert.Contains("Board/Dungeon/HUD/CombatPanel/Info/Stats/Hp/Value: 3", screens[2]);
        }

        // Fear (cost 1, two turns) on the engaged goblin: the fight is over and exploration goes on, the goblin frightened
        // under its bubble, whose tooltip says so.
        [Fact]
        public void AFrightenedCreatureNoLongerBlocksTheWay()
        {
            using var player = new Player();
            var output = Start(player, 1, "1002", Run.PlayCorridor(turns: 1), Click(Goblin), Drag("CombatSpellCard(Clone)", PlayArea),
                new[] { "point " + Goblin + "/BuffBubbleBar/BuffBubble (Fear(Clone))", "wait 1", "screen" });

            var screen = Run.LastScreen(output);
            Assert.Contains("Game phase changed from COMBAT_TURN to DUNGEON_CARD_TURN", output);
            Assert.Contains("DungeonBoardController : Starting Exploration", output);
            Assert.DoesNotContain("Board/Dungeon/HUD/CombatPanel", screen);
            Assert.Contains("Canvas/Tooltips/EntityTooltip/Text: Frightened: does not block the way. /  / 1 turn left", screen);
            Assert.Contains(Points + "0/1", screen);
        }

        // Fear upgraded on the library's Upgrade tab (30 gold, the witch's quest done) weakens the frightened goblin's
        // counter-attack by 1, as its bubble's tooltip says: engaged again, the goblin's 3 HP strike back for 2.
        [Fact]
        public void AnUpgradedFearWeakensTheFrightenedCreaturesCounterAttack()
        {
            using var player = new Player();
            var output = Run.OpenHub("Decline", player, Run.Account.TrimEnd('}') + ", \"Properties\": [{\"Key\": \"quest_completed_quest_crypt_delve\", \"Value\": 1}], "
                + "\"Inventories\": [{\"Key\": \"GuildVault\", \"Slots\": [{\"SlotIndex\": 0, \"ItemId\": 1100, \"Quantity\": 30}]}], \"UnlockedCardIds\": [1002], "
                + "\"PlayerDecks\": [{\"Name\": \"ADVENTURER_default\", \"HeroId\": 1, \"CardIdSet\": [1002]}]}",
                new[] { "wait 1", "click Canvas/MainMenu/Tabs/Library", "wait 0.5", "click Canvas/MainMenu/Library/Tabs/Upgrade", "wait 0.5",
                    "click Canvas/MainMenu/Library/Upgrade/Detail/NextLevel/Upgrade", "wait 0.5", "click Canvas/MainMenu/Tabs/Dungeons",
                    "click Canvas/MainMenu/Hub/Crypt/New/Explore", "wait 1" }.Concat(Run.PlayCorridor(turns: 1)).Concat(Click(Goblin))
                    .Concat(Drag("CombatSpellCard(Clone)", PlayArea)).Concat(new[] { "point " + Goblin + "/BuffBubbleBar/BuffBubble (Fear(Clone))", "wait 1", "screen" })
                    .Concat(Click(Goblin)).Concat(Screen).Concat(Engage).Concat(Screen).ToArray());

            var screens = Run.Screens(output);
            Assert.Contains(Hand + "CombatSpellCard(Clone)/UpgradeMark: II", screens[0]);
            Assert.Contains("Canvas/Tooltips/EntityTooltip/Text: Frightened: does not block the way. / Its counter-attack is weakened. /  / 1 turn left", screens[0]);
            Assert.Contains("Board/Dungeon/HUD/CombatPanel/Info/Stats/Hp/Value: 3", screens[1]);
            Assert.Contains("counter-attacks Player (Player.PlayerInstance) for potential 2 damage", output);
            Assert.Contains("Board/Dungeon/HUD/Hp/Value: 8/10", screens[2]);
        }

        // The Druid's combo cards on the engaged goblin, his turn's 2 points: Staff swipe (cost 1) takes 2 and makes the next
        // combo card cost 0; Staff combo then deals 1 for each of the fight's two combo cards (the goblin's last HP), at no
        // cost, and draws a combo card.
        [Fact]
        public void ComboCardsCountTheFightsComboCardsCostLessAfterStaffSwipeAndDrawAnother()
        {
            using var player = new Player();
            var output = Start(player, 3, "1012, 1015", Run.PlayCorridor(turns: 1), Click(Goblin), Screen, Drag("CombatSpellCard(Clone)[2]", PlayArea), Screen,
                Drag("CombatSpellCard(Clone)", PlayArea), Screen);

            var screens = Run.Screens(output);
            Assert.Contains(Hand + "CombatSpellCard(Clone)[2]/Name: Staff swipe", screens[0]);
            Assert.Contains(Hand + "CombatSpellCard(Clone)/Cost/Value: 1", screens[0]);
            Assert.Contains(Hand + "CombatSpellCard(Clone)/Name: Staff combo", screens[1]);
            Assert.Contains(Hand + "CombatSpellCard(Clone)/Description: <b><smallcaps><font=\"CardDescriptionTags\">Combo</font></smallcaps></b>: "
                + "Deal 1 melee damage for each combo card played in this fight, this one too; draw a combo card.", screens[1]);
            Assert.Contains(Hand + "CombatSpellCard(Clone)/Cost/Value: 0", screens[1]);
            Assert.Contains(Points + "1/2", screens[1]);
            Assert.Contains("CombatSpellDrawCard : Casting spell to draw card with tag COMBO", output);
            Assert.Contains("DamageNumber(Clone)/Text: Defeated!", screens[2]);
            Assert.Contains(Points + "1/2", screens[2]);
            Assert.Equal(2, Count(screens[2], "/Cost/Value: 1"));
        }

        // The Druid's Bamboo snack (cost 0) before the first tile: a point gained and shown. Minor healing potion (cost 1) after
        // the goblin's blow: 1 HP back at once, and its widget beside the poison's; then at the start of the next two turns
        // (the tiles laid), and no more in the third.
        [Fact]
        public void BambooSnackGainsAPointAndAHealingPotionHealsUnderItsBuff()
        {
            using var player = new Player();
            var output = Start(player, 3, "1010, 1011", Screen, Drag("PlayerSpellCard(Clone)", PlayArea), Screen, Run.PlayCorridor(turns: 1), Click(Goblin),
                Engage, Screen, Drag("PlayerSpellCard(Clone)", PlayArea), Screen, Run.PlayCorridor(0, "Cell(Clone)[7]"), Run.PlayCorridor(0, "Cell(Clone)[8]"),
                Run.PlayCorridor(0, "Cell(Clone)[2]"), Screen);

            var screens = Run.Screens(output);
            Assert.Contains(Hand + "PlayerSpellCard(Clone)/Name: Bamboo snack", screens[0]);
            Assert.Contains(Points + "1/2", screens[0]);
            Assert.Contains(Points + "2/2", screens[1]);
            Assert.Contains("DamageNumber(Clone)/Text: +1 Action points", screens[1]);
            Assert.Contains("Board/Dungeon/HUD/Hp/Value: 6/8", screens[2]);
            Assert.Contains(Hand + "PlayerSpellCard(Clone)/Description: For 3 turns, this one included, heal 1 HP each turn.", screens[2]);
            Assert.Contains("Board/Dungeon/HUD/Hp/Value: 7/8", screens[3]);
            Assert.Contains("Board/Dungeon/HUD/Buffs/Area/BuffWidget(Clone)[2]/Illustration: HealingOverTime", screens[3]);
            Assert.Contains(Points + "1/2", screens[3]);
            Assert.Equal(3, output.Split("HealingLogic : Healed Player for 1 HP").Length - 1);
            Assert.Contains("Canvas/InGameMenu/Run/Turn/Value: 5", screens[4]);
        }

        // The Druid's Clingy vines (cost 1) on the engaged goblin: it poisons only a creature already entangled, so the first
        // one entangles it alone (and the fight is over, as it no longer blocks the way); the second, once the goblin is
        // engaged again, poisons it too.
        [Fact]
        public void ClingyVinesPoisonsOnlyAnEntangledCreature()
        {
            using var player = new Player();
            var output = Start(player, 3, "1026", Run.PlayCorridor(turns: 1), Click(Goblin), Drag("CombatSpellCard(Clone)", PlayArea), Screen,
                Click(Goblin), Drag("CombatSpellCard(Clone)", PlayArea), Screen);

            var screens = Run.Screens(output);
            Assert.Contains(Goblin + "/BuffBubbleBar/BuffBubble (Entangle(Clone))", screens[0]);
            Assert.DoesNotContain("BuffBubble (Poison(Clone))", screens[0]);
            Assert.Contains(Points + "1/2", screens[0]);
            Assert.Contains(Goblin + "/BuffBubbleBar/BuffBubble (Poison(Clone))", screens[1]);
            Assert.Contains(Points + "0/2", screens[1]);
        }

        // Soul tap (cost 0) marks the creature it hits (a charge buff: charged as a fight ends, then 3 damage): the hall's goblin
        // tapped to 1 HP and left, its bubble counting the 1 fight it waits for; the cell's guard (its wall knocked down with Wall
        // hammer) then tapped, and slain by a Shadow slash the debug tools deal with a point, which ends a fight, and the mark
        // takes the goblin's last HP.
        [Fact]
        public void SoulTapsMarkFellsTheCreatureOnceAnotherFightEnds()
        {
            using var player = new Player();
            player.Settings["UNITY_DEBUG_BUILD"] = "1";
            var output = Start(player, 1, "1003, 1008", Run.PlayCorridor(turns: 1), Click(Goblin), Drag("CombatSpellCard(Clone)", PlayArea), Retreat, Screen,
                Drag("DungeonSpellCard(Clone)", Cell), Click(Corridor + "CellWall"), Click(Corridor + "Cell/Guard/EncounterGuard(Clone)"), Drag("CombatSpellCard(Clone)", PlayArea),
                new[] { "click Canvas/DebugOverlay/DrawCard/SHADOW_SLASH" }, AddPoint, Drag("CombatSpellCard(Clone)", PlayArea), Screen);

            var screens = Run.Screens(output);
            Assert.Contains(Goblin + "/BuffBubbleBar/BuffBubble (DeathMark(Clone))/Counter: 1", screens[0]);
            Assert.Contains(Goblin + "/Goblin", screens[0]);
            Assert.Equal(2, output.Split("InflictsDamage to Goblin(Clone) (GameEntities.GameEntityCreature) for 1 Dmg. Hp left 0").Length - 1);
            Assert.Equal(2, Count(screens[1], "DamageNumber(Clone)/Text: Defeated!"));
            Assert.DoesNotContain("BuffBubble (DeathMark(Clone))", screens[1]);
            Assert.DoesNotContain("Exception", output);
        }
    }
}
