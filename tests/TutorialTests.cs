using System.IO;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace Tests
{
    // The tutorial of a first run: "welcome", ended by its Got it button, then "place_tile", which depends on it and ends
    // when a tile is laid; beside each, the common dialog's Skip and Skip all. What was seen is kept in profile.json.
    public class TutorialTests
    {
        const string Welcome = "Canvas/Tutorial/Welcome/Presentation/Text: Welcome, adventurer!";
        const string PlaceTile = "Canvas/Tutorial/PlaceTile/Presentation/Text: Drag the dungeon card";
        const string Dialog = "Canvas/TutorialDialog/";

        // A new campaign from the program's start, with a run of the Crypt started from its hub.
        public static string NewCampaignRun(Player player, params string[] lines) => player.Play(new[] { "wait 3", "click Canvas/TelemetryConsentDialog/Decline" }
            .Concat(Player.Welcome).Concat(new[]
            {
                "click Canvas/RootMenu/Entries/Buttons/NewCampaign", "click Canvas/ConfirmationDialog/Panel/Confirm", "wait 2",
                "click Canvas/MainMenu/Hub/Crypt/New/Explore", "wait 1",
            }).Concat(lines).ToArray());

        // Started again on the same data: the campaign continued, and its saved run of the Crypt.
        static string ContinueRun(Player player) => player.Play("wait 3", "click Canvas/RootMenu/Entries/Buttons/Continue", "wait 1",
            "click Canvas/MainMenu/Hub/Crypt/Saved/Continue", "wait 1", "screen");

        static JsonElement Profile(Player player) => JsonDocument.Parse(File.ReadAllText(Path.Combine(player.DataPath, "profile.json"))).RootElement;

        static string[] Completed(Player player) =>
            Profile(player).GetProperty("CompletedTutorialStepIds").EnumerateArray().Select(s => s.GetString()).ToArray();

        [Fact]
        public void AFirstRunShowsTheStepsInTurnAndANextStartShowsNone()
        {
            using var player = new Player();
            var output = NewCampaignRun(player, new[] { "screen", "click Canvas/Tutorial/Welcome/Presentation/Ok", "wait 0.3",
                "inspect Canvas/Tutorial/PlaceTile/Presentation", "wait 0.2", "screen" }.Concat(Run.PlayCorridor(turns: 0)).Append("screen").ToArray());
            var screens = Run.Screens(output);

            Assert.Contains(Welcome, screens[0]);
            Assert.Contains(Dialog + "SkipStep/Label: Skip", screens[0]);
            Assert.DoesNotContain(PlaceTile, screens[0]);
            Assert.DoesNotContain(Welcome, screens[1]);
            Assert.Contains(PlaceTile, screens[1]);
            // The step's presentation bumps as it shows.
            Assert.Matches(@"PlaceTile/Presentation: position 0\.00 0\.00 0\.00, rotation 0\.0 0\.0 0\.0, scale 1\.[1-2]", output);
            Assert.DoesNotContain("Canvas/Tutorial", screens[2]);
            Assert.DoesNotContain(Dialog, screens[2]);
            Assert.Equal(new[] { "welcome", "place_tile" }, Completed(player));

            var again = ContinueRun(player);
            Assert.Contains("Board/Dungeon/HUD", again);
            Assert.DoesNotContain("Canvas/Tutorial", Run.LastScreen(again));
        }

        [Fact]
        public void SkipAllEndsTheTutorialAndKeepsItOffOnTheNextStart()
        {
            using var player = new Player();
            // The pointer on the button's label counts as on the button; the hint hangs below it.
            var output = NewCampaignRun(player, "point " + Dialog + "SkipAll/Label", "screen", "inspect " + Dialog + "SkipAll/Hint",
                "click " + Dialog + "SkipAll", "wait 1", "screen");
            var screens = Run.Screens(output);

            Assert.Contains(Dialog + "SkipAll/Hint: No more tutorial steps", screens[0]);
            Assert.Contains(Dialog + "SkipAll/Hint: position 0.00 -70.00", output);
            Assert.DoesNotContain("Canvas/Tutorial", screens[1]);
            Assert.True(Profile(player).GetProperty("SkipAllTutorials").GetBoolean());
            // Only the step on screen is recorded; the next is held back by the skip, not by being done.
            Assert.Equal(new[] { "welcome" }, Completed(player));

            Assert.DoesNotContain("Canvas/Tutorial", Run.LastScreen(ContinueRun(player)));
        }

        [Fact]
        public void ASkippedStepCountsAsDoneForTheStepThatDependsOnIt()
        {
            using var player = new Player();
            var output = NewCampaignRun(player, "click " + Dialog + "SkipStep", "wait 0.5", "screen");

            Assert.DoesNotContain(Welcome, Run.LastScreen(output));
            Assert.Contains(PlaceTile, Run.LastScreen(output));
            Assert.Equal(new[] { "welcome" }, Completed(player));
            Assert.False(Profile(player).GetProperty("SkipAllTutorials").GetBoolean());
        }

        [Fact]
        public void AStepDoneUnderAnOlderProfileMarksTheStepsItDependsOnAndNoneShows()
        {
            using var player = new Player();
            Directory.CreateDirectory(player.DataPath);
            File.WriteAllText(Path.Combine(player.DataPath, "profile.json"),
                "{\"VersionMajor\": 1, \"CompletedTutorialStepIds\": [\"place_tile\", \"retired_step\"]}");
            var output = NewCampaignRun(player, "screen");

            Assert.Contains("TUTORIAL : Backfilled 1 step(s) as completed - welcome", output);
            Assert.DoesNotContain("Canvas/Tutorial", Run.LastScreen(output));
            Assert.Equal(new[] { "place_tile", "retired_step", "welcome" }, Completed(player).OrderBy(s => s));
        }
    }
}
