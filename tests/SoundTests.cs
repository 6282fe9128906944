using System.Linq;
using Xunit;

namespace Tests
{
    // What is heard, as the screen lists it: the music of the menus and of a run, and the cues of the board and the
    // buttons, each through its group of the settings' mixer.
    public class SoundTests
    {
        static string Audio(string screen) => screen.Substring(screen.IndexOf("Audio:"));

        [Fact]
        public void TheMenusPlayTheMenuTrackARunItsOwnAndTheBoardAndButtonsTheirCues()
        {
            using var player = new Player();
            var output = TutorialTests.NewCampaignRun(player, new[] { "screen", "point Canvas/InGameMenu/Run/Pause", "screen" }
                .Concat(Run.PlayCorridor(turns: 0).SkipLast(1)).Concat(new[] { "screen", "wait 1", "click Canvas/InGameMenu/Run/Pause", "wait 0.5",
                    "click Canvas/InGameMenu/Pause/SaveAndExit", "wait 2", "screen" }).ToArray());
            var screens = Run.Screens(output).Select(Audio).ToArray();

            Assert.Contains("MusicPlayer: RunTheme (Music", screens[0]);
            Assert.Matches(@"SoundPlayer: Hint(Chime|Bell) \(Ui", screens[0]);
            Assert.DoesNotContain("MenuTheme", screens[0]);
            Assert.Contains("SoundPlayer: ButtonOver (Ui", screens[1]);
            Assert.Contains("SoundPlayer: TilePlaced (Tile, volume 1.00)", screens[2]);
            Assert.Contains("MusicPlayer: MenuTheme (Music, volume 1.00)", screens[3]);
            Assert.DoesNotContain("RunTheme", screens[3]);
        }

        [Fact]
        public void TheRootMenuPlaysTheMenuTrackAndOneClipStartedTwiceAtOnceIsHeardOnce()
        {
            using var player = new Player();
            Run.Start(player, "Crypt");
            var output = player.Play("wait 3", "screen", "click Canvas/TelemetryConsentDialog/Decline",
                "point Canvas/RootMenu/Entries/Buttons/Continue", "point Canvas/RootMenu/Entries/Buttons/NewCampaign", "screen",
                "wait 0.1", "point Canvas/RootMenu/Entries/Buttons/LoadCampaign", "screen");
            var screens = Run.Screens(output).Select(Audio).ToArray();

            Assert.Contains("MusicPlayer: MenuTheme (Music", screens[0]);
            Assert.Single(screens[1].Split('\n'), l => l.Contains("SoundPlayer: ButtonOver (Ui"));
            Assert.Equal(2, screens[2].Split('\n').Count(l => l.Contains("SoundPlayer: ButtonOver (Ui")));
        }
    }
}
