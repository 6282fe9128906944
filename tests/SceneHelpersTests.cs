/*
 * Drives the game with scripted pointer, key and wait lines, then splits the printed output with
 * Run.Screens so that each "screen" line's dump can be read by its index. Each test starts from a
 * fresh Player and opens either a run (Run.Start) or the hub (Run.OpenHub). The assertions check
 * element paths under the board and canvas, built from the constants below, and log lines that the
 * game writes as it runs.
 */
using System.Linq;
using Xunit;

namespace Tests
{
    // The scene's helper components and debug tools, read from the screens and the log: the debug overlay and raycast
    // debugger of a debug build, the pause page's hold on the board, the tooltips of a tile card's encounter icons, the settings page's way out of an open
    // campaign and the credits' links.
    public class SceneHelpersTests
    {
        /// <summary>
        /// Path prefix of the dealt tile card's illustration, where its encounter icons sit. A test
        /// appends an icon's clone name to it.
        /// </summary>
        const string Icons = "Board/Dungeon/DungeonDeck/Cards/DungeonTileCard(Clone)/Illustration/";
        /// <summary>
        /// Every line the encounter tooltip prints starts with this prefix, so its absence shows
        /// that the tooltip is hidden.
        /// </summary>
        const string Tooltip = "Canvas/Tooltips/EncounterTooltip/";
        /// <summary>
        /// The encounter spawned in the hall of the corridor that Run.PlayCorridor places. It
        /// exists only after that placement is confirmed.
        /// </summary>
        const string Goblin = "Board/Dungeon/Table/Tiles/Corridor(Clone)/Hall/Spawner/EncounterCombat(Clone)";

        // The overlay's lines take the labels in the order the game first reports them.
        [Fact]
        public void ADebugBuildShowsTheGamesStateWhileAGameRunsAndLogsWhatLiesUnderThePointer()
        {
            using var player = new Player();
            // This flag turns on the overlay and the pointer log that this test reads. The other
            // tests leave it unset and expect no overlay.
            player.Settings["UNITY_DEBUG_BUILD"] = "1";
            // Screens by index: 0 on the hub, 1 once Explore starts the run, 2 after the overlay's
            // button, 3 after leaving from the pause page. The key press while pointing at Explore
            // comes before the pointer log asserted below.
            var output = Run.OpenHub("Decline", player, Run.Account, "wait 1", "screen", "point Canvas/MainMenu/Hub/Crypt/New/Explore", "key Space",
                "click Canvas/MainMenu/Hub/Crypt/New/Explore", "wait 1", "screen", "click Canvas/DebugOverlay/AddActionPoints", "screen",
                "click Canvas/InGameMenu/Run/Pause", "wait 0.5", "click Canvas/InGameMenu/Pause/Leave", "wait 1", "screen");
            var screens = Run.Screens(output);

            // No run is open on the hub, so the overlay stays hidden even in a debug build.
            Assert.DoesNotContain("DebugOverlay", screens[0]);
            // The pointer log is not part of any screen, so the whole output is searched.
            Assert.Contains("[0] Explore | depth: 5", output);
            Assert.Contains("Canvas/DebugOverlay/Line", screens[1]);
            Assert.Contains(": GamePhase: DUNGEON_CARD_TURN", screens[1]);
            Assert.Contains(": GameState: DungeonCardTurn", screens[1]);
            Assert.Contains("Board/Dungeon/HUD/ActionPoints/Value: 0/1", screens[1]);
            // The debug tools' button adds an action point.
            Assert.Contains("Board/Dungeon/HUD/ActionPoints/Value: 1/1", screens[2]);
            // Leave closes the run, so the overlay is gone again.
            Assert.DoesNotContain("DebugOverlay", screens[3]);
        }

        [Fact]
        public void PointingAtATileCardsEncounterIconsShowsEachEncountersTooltip()
        {
            using var player = new Player();
            // Three screens: pointing at the creature icon, then at the encounter icon, then at a
            // board cell off the card.
            var screens = Run.Screens(Run.Start(player, "Crypt", "point " + Icons + "CreatureIcon(Clone)", "wait 1", "screen",
                "point " + Icons + "EncounterIcon(Clone)", "wait 1", "screen", "point Board/Dungeon/Table/InteractionGrid/Cell(Clone)", "wait 1", "screen"));

            Assert.Contains(Tooltip + "Name: Goblin", screens[0]);
            Assert.Contains(Tooltip + "Text: A sneaky goblin guarding its corner.", screens[0]);
            Assert.Contains(Tooltip + "Name: Chest", screens[1]);
            // Moving off the icons hides the tooltip, so none of its lines remain.
            Assert.DoesNotContain(Tooltip, screens[2]);
            // No overlay outside a debug build.
            Assert.DoesNotContain("DebugOverlay", screens[0]);
        }

        [Fact]
        public void WhileTheRunIsPausedTheBoardTakesNoClickAndShowsNoTooltip()
        {
            using var player = new Player();
            // The corridor is turned once and confirmed first so that the goblin exists. Only then
            // is the pause page opened, before the goblin is hovered and clicked.
            var screens = Run.Screens(Run.Start(player, "Crypt", Run.PlayCorridor(turns: 1).Concat(new[]
            {
                "click Canvas/InGameMenu/Run/Pause", "wait 0.5", "point " + Goblin, "wait 1", "press", "release", "wait 0.5", "screen",
                "click Canvas/InGameMenu/Pause/Back", "wait 0.5", "point " + Goblin, "wait 1", "screen",
            }).ToArray()));

            // While the run is paused, hovering and pressing the goblin show no tooltip. The phase
            // stays on drawing a tile, so the click did not advance the turn.
            Assert.DoesNotContain("EntityTooltip", screens[0]);
            Assert.Contains("Board/Dungeon/HUD/Phase/Value: Draw a tile", screens[0]);
            // After Back closes the pause page, hovering the same object shows its tooltip, so the
            // pause is what held it back.
            Assert.Contains("Canvas/Tooltips/EntityTooltip/Text: A sneaky goblin guarding its corner.", screens[1]);
        }

        [Fact]
        public void TheSettingsPageOffersToLeaveOnlyAnOpenCampaignAndTheCreditsOpenTheirLinks()
        {
            using var player = new Player();
            var output = Run.OpenHub("Decline", player, Run.Account, "wait 1", "click Canvas/MainMenu/Hub/Settings", "wait 0.5", "screen",
                "click Canvas/MainMenu/Settings/Navigation/LeaveCampaign", "wait 1", "click Canvas/RootMenu/Entries/Buttons/Settings", "wait 0.5", "screen",
                "click Canvas/RootMenu/Settings/Navigation/Credits", "wait 0.5", "click Canvas/RootMenu/Settings/Credits/Facebook");
            var screens = Run.Screens(output);

            Assert.Contains("Canvas/MainMenu/Settings/Navigation/LeaveCampaign/Label: Leave the campaign", screens[0]);
            Assert.Contains("Canvas/RootMenu/Settings/Navigation/Back", screens[1]);
            // With no campaign open, the root menu's settings page has no leave row.
            Assert.DoesNotContain("LeaveCampaign", screens[1]);
            // Links go through Application.OpenURL, which is logged, so the test reads the logged
            // call.
            Assert.Contains("Application.OpenURL: https://facebook.com/", output);
        }
    }
}
