using System.Linq;
using Xunit;

namespace Tests
{
    // The interface around the menus and the run: the tooltips on the hub, the fade and background of the campaign's
    // opening, the Heroes tab's paged card roster and the run HUD's counters. Each is read from the screens the game prints.
    public class InterfaceTests
    {
        const string Hub = "Canvas/MainMenu/Hub/";
        const string Tooltip = "Canvas/Tooltips/GenericTooltip/";
        const string Roster = "Canvas/MainMenu/Heroes/Hero/Deck/Roster/";
        const string Hud = "Board/Dungeon/HUD/";
        // The goblin in the hall of a corridor laid at (1, 1) and turned once.
        const string Goblin = "Board/Dungeon/Table/Tiles/Corridor(Clone)/Hall/Spawner/EncounterCombat(Clone)";

        [Fact]
        public void PointingAtAHubEntryShowsItsTooltipAfterTheDelayAndPointingAwayHidesIt()
        {
            using var player = new Player();
            var screens = Run.Screens(Run.OpenHub("Decline", player, Run.Account, "wait 1",
                "point " + Hub + "Crypt/New/Explore", "wait 1", "screen",
                "point " + Hub + "Abyss/New/Explore", "wait 0.3", "screen", "wait 0.5", "screen",
                "point " + Hub + "GuildInfo", "wait 1", "screen"));

            Assert.Contains(Tooltip + "Name: The Crypt", screens[0]);
            Assert.Contains(Tooltip + "Text: Reach the vault", screens[0]);
            // Another entry's tooltip waits for the hover delay; the one left behind is gone at once.
            Assert.DoesNotContain(Tooltip, screens[1]);
            Assert.Contains(Tooltip + "Name: The Abyss", screens[2]);
            Assert.Contains(Tooltip + "Text: Fill the first row", screens[2]);
            Assert.DoesNotContain(Tooltip, screens[3]);
        }

        [Fact]
        public void PointingAtAnEncounterOnTheBoardShowsItsTooltipUntilThePointerLeaves()
        {
            using var player = new Player();
            var screens = Run.Screens(Run.Start(player, "Crypt", Run.PlayCorridor(turns: 1).Concat(new[]
            {
                "point " + Goblin, "wait 1", "screen",
                "point Board/Dungeon/Table/InteractionGrid/Cell(Clone)[7]", "wait 1", "screen",
            }).ToArray()));

            // The name is coloured by the entity's quality.
            Assert.Contains("Canvas/Tooltips/EntityTooltip/Name: <color=#FFFFFFFF>Goblin</color>", screens[0]);
            Assert.Contains("Canvas/Tooltips/EntityTooltip/Text: A sneaky goblin guarding its corner.", screens[0]);
            Assert.DoesNotContain("Canvas/Tooltips/EntityTooltip", screens[1]);
        }

        [Fact]
        public void OpeningAndLeavingTheCampaignFadeTheScreenAndTheHubShowsTheHerosBackgroundUntilLeft()
        {
            using var player = new Player();
            var screens = Run.Screens(Run.OpenHub("Decline", player, Run.Account, "wait 0.1", "screen", "wait 1", "screen",
                "click " + Hub + "Hero/Next", "wait 1", "screen", "click " + Hub + "LeaveCampaign", "wait 0.1", "screen", "wait 1", "screen"));

            Assert.Contains("ScreenFade covers the screen", screens[0]);
            Assert.DoesNotContain(Hub, screens[0]);
            Assert.DoesNotContain("ScreenFade", screens[1]);
            Assert.Contains(Hub + "Hero/Name: Adventurer", screens[1]);
            Assert.Contains("Canvas/Background/ImageB: AdventurerAvatar (alpha 0.30)", screens[1]);
            // The Druid's placeholder picture.
            Assert.Contains("Canvas/Background/ImageA: DruidAvatar (alpha 0.30)", screens[2]);
            // Leaving switches the menus once the fade covers the screen, and the root menu stands on black.
            Assert.Contains("ScreenFade covers the screen", screens[3]);
            Assert.Contains(Hub + "LeaveCampaign", screens[3]);
            Assert.DoesNotContain("ScreenFade", screens[4]);
            Assert.DoesNotContain(Hub, screens[4]);
            Assert.DoesNotContain("Avatar", screens[4]);
            Assert.Contains("Canvas/RootMenu/Entries/Buttons/Continue/Label: Continue", screens[4]);
        }

        // Lightning, a fourth card of the hero's (and the costliest), is unlocked on this account, so the roster of three cards a
        // page has two.
        [Fact]
        public void TheHerosRosterPagesItsCardsAndStopsAtTheLastPage()
        {
            using var player = new Player();
            var screens = Run.Screens(Run.OpenHub("Decline", player, Run.Account.Replace("}", ", \"UnlockedCardIds\": [1004]}"), "wait 1",
                "click Canvas/MainMenu/Tabs/Heroes", "wait 0.5", "click Canvas/MainMenu/Heroes/Hero/Tabs/Deck", "screen", "click " + Roster + "Pagination/Next", "screen",
                "click " + Roster + "Pagination/Next", "screen", "click " + Roster + "Pagination/Previous", "screen"));

            Assert.Contains(Roster + "Pagination/Page: Page 1/2", screens[0]);
            Assert.Contains(Roster + "Cards/CardUI(Clone)/Name: Early strike", screens[0]);
            Assert.Contains(Roster + "Cards/CardUI(Clone)[3]/Name: Wall hammer", screens[0]);
            Assert.DoesNotContain(screens[0].Split('\n'), l => l.Contains(Roster + "Cards/") && l.Contains("Lightning"));
            Assert.DoesNotContain("Pagination/Previous\n", screens[0].Substring(screens[0].IndexOf("Buttons:")).Replace("\r", ""));
            Assert.Contains(Roster + "Pagination/Page: Page 2/2", screens[1]);
            Assert.Contains(Roster + "Cards/CardUI(Clone)/Name: Lightning", screens[1]);
            Assert.DoesNotContain(Roster + "Cards/CardUI(Clone)[2]", screens[1]);
            // Next on the last page is greyed, and a click on it leaves the page as it is.
            Assert.DoesNotContain("Pagination/Next\n", screens[1].Substring(screens[1].IndexOf("Buttons:")).Replace("\r", ""));
            Assert.Contains(Roster + "Cards/CardUI(Clone)/Name: Lightning", screens[2]);
            Assert.Contains(Roster + "Pagination/Page: Page 2/2", screens[2]);
            Assert.Contains(Roster + "Pagination/Page: Page 1/2", screens[3]);
            Assert.Contains(Roster + "Cards/CardUI(Clone)/Name: Early strike", screens[3]);
        }

        [Fact]
        public void TheRunHudShowsTheTurnAndPhaseChangingAndTheExperienceAndGold()
        {
            using var player = new Player();
            var screens = Run.Screens(Run.Start(player, "Crypt", new[] { "screen" }.Concat(Run.PlayCorridor(turns: 1)).Concat(new[]
            {
                "screen", "point " + Goblin, "press", "release", "wait 0.5", "screen",
            }).ToArray()));

            Assert.Contains("Canvas/InGameMenu/Run/Turn/Value: 1", screens[0]);
            Assert.Contains(Hud + "Phase/Value: Draw a tile", screens[0]);
            Assert.Contains(Hud + "Experience/Value: (0/100)", screens[0]);
            Assert.Contains(Hud + "Gold/Value: 0", screens[0]);
            // The tile's placement counts as the system's, so the card turn stays shown through it.
            Assert.Contains("Canvas/InGameMenu/Run/Turn/Value: 2", screens[1]);
            Assert.Contains(Hud + "Phase/Value: Draw a tile", screens[1]);
            // A click on the goblin the corridor's hall holds starts a combat.
            Assert.Contains(Hud + "Phase/Value: Combat", screens[2]);
            Assert.Contains(Hud + "Experience/Value: (20/100)", screens[2]);
        }

        // The tiles explored up to the Crypt's vault gain a level, and the first floor cleared leads to the second, the last.
        [Fact]
        public void ReachingTheCryptsLastFloorAnnouncesItAndTheLevelGainedForAWhile()
        {
            using var player = new Player();
            var clear = Run.PlayCorridor(0).Length + 4;
            var screens = Run.Screens(Run.Start(player, "Crypt", RunEndTests.ToTheVault.SkipLast(clear).Append("screen")
                .Concat(RunEndTests.ToTheVault.TakeLast(clear)).Concat(new[] { "screen", "wait 3", "screen" }).ToArray()));

            Assert.Contains(Hud + "Announcements/Announcement(Clone)/Text: Level 2 reached", screens[^3]);
            Assert.Contains(Hud + "Announcements/Announcement(Clone)/Text: The last floor", screens[^2]);
            Assert.DoesNotContain(Hud + "Announcements/", screens[^1]);
        }
    }
}
