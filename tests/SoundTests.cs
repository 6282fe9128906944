/*
 * Drives a Player through scripted steps and cuts each "screen" dump from the output down to its
 * audio listing, so each assertion sees only what plays and through which mixer group. The first
 * test checks the run's music and cues, then the menu music once the run is saved and left. The
 * second checks the root menu's music and that two hovers in the same step list one cue. The third
 * seeds saved volumes before play and checks the levels they give.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    // What is heard, as the screen lists it: the music of the menus and of a run, and the cues of the board and the
    // buttons, each through its group of the settings' mixer.
    public class SoundTests
    {
        /// <summary>
        /// Keeps each dump from its first "Audio:" on; a dump without it makes IndexOf return -1,
        /// and Substring throws.
        /// </summary>
        static string Audio(string screen) => screen.Substring(screen.IndexOf("Audio:"));

        [Fact]
        public void TheMenusPlayTheMenuTrackARunItsOwnAndTheBoardAndButtonsTheirCues()
        {
            using var player = new Player();
            // Four screen steps give screens 0 to 3: the run's start, hovering Pause, the
            // corridor's steps but its last, and the menu after save and exit.
            var output = TutorialTests.NewCampaignRun(player, new[] { "screen", "point Canvas/InGameMenu/Run/Pause", "screen" }
                .Concat(Run.PlayCorridor(turns: 0).SkipLast(1)).Concat(new[] { "screen", "wait 1", "click Canvas/InGameMenu/Run/Pause", "wait 0.5",
                    "click Canvas/InGameMenu/Pause/SaveAndExit", "wait 2", "screen" }).ToArray());
            var screens = Run.Screens(output).Select(Audio).ToArray();

            Assert.Contains("MusicPlayer: RunTheme (Music", screens[0]);
            Assert.Matches(@"SoundPlayer: Hint(Chime|Bell) \(Ui", screens[0]);
            Assert.DoesNotContain("MenuTheme", screens[0]);
            Assert.Contains("SoundPlayer: ButtonOver (Ui", screens[1]);
            Assert.Contains("SoundPlayer: TilePlaced (Tile, volume 1.00)", screens[2]);
            Assert.Contains("MusicPlayer: MenuTheme (Music, volume 0.35)", screens[3]);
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
            // The two hovers with no wait between them list ButtonOver once.
            Assert.Single(screens[1].Split('\n'), l => l.Contains("SoundPlayer: ButtonOver (Ui"));
            // After the 0.1 s wait, the third hover's cue lists beside the first, giving two
            // lines.
            Assert.Equal(2, screens[2].Split('\n').Count(l => l.Contains("SoundPlayer: ButtonOver (Ui")));
        }

        // The saved volumes set the mixer: music at 50 % under master at 60 % is heard at 0.30, and the master's slider
        // moved down to 50 % lowers it and the buttons' cues at once.
        [Fact]
        public void TheVolumeSettingsSetTheLevelsHeardThroughTheMixer()
        {
            using var player = new Player();
            // The directory must exist before WriteAllText, and the file before Play, so the
            // settings are read at start.
            Directory.CreateDirectory(player.DataPath);
            File.WriteAllText(Path.Combine(player.DataPath, "deviceSettings.json"),
                "{\"Entries\": [{\"Key\": \"audio.music\", \"Value\": \"0.5\"}, {\"Key\": \"audio.master\", \"Value\": \"0.6\"}]}");
            const string Page = "Canvas/RootMenu/Settings/";
            var screens = Run.Screens(player.Play(new[] { "wait 3" }.Concat(Player.Welcome).Concat(new[] { "screen",
                "click Canvas/RootMenu/Entries/Buttons/Settings", "click " + Page + "Tabs/Audio", "click " + Page + "Audio/audio.master/Slider",
                "key LeftArrow", "screen" }).ToArray())).Select(Audio).ToArray();

            // Music 0.5 times master 0.6 gives 0.30.
            Assert.Contains("MusicPlayer: MenuTheme (Music, volume 0.30)", screens[0]);
            // One LeftArrow takes master from 0.6 to 0.5, so music reads 0.5 × 0.5 = 0.25 and the
            // click cue reads 0.50.
            Assert.Contains("MusicPlayer: MenuTheme (Music, volume 0.25)", screens[1]);
            Assert.Contains("SoundPlayer: ButtonClick (Ui, volume 0.50)", screens[1]);
        }
    }
}
