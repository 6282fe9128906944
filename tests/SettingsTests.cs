/*
 * Plays from the program's start to a settings page, then checks what the screens show and what
 * the game writes to deviceSettings.json and profile.json in the player's data folder. Seed writes
 * both files before play so a test starts from known values, and Stored reads one key back
 * afterwards. Device settings sit under Entries and profile settings under Settings, each as
 * Key/Value string pairs. A second Play on the same player reads the files the first one wrote,
 * which is how keeping a setting across a restart is checked.
 */
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    // The settings page as the player reaches it from the root menu and from the hub: its rows changed and kept
    // across a restart, the language re-translating the screen, Restore defaults, the Video tab's Apply and display
    // question, the page's extras, and the root menu's Credits, links and Exit.
    public class SettingsTests
    {
        const string Entries = "Canvas/RootMenu/Entries/Buttons/";
        /// <summary>
        /// The root menu's settings page. The hub's copy of the page lives under
        /// Canvas/MainMenu/Settings/ instead.
        /// </summary>
        const string Page = "Canvas/RootMenu/Settings/";

        // Opens the settings page from the root menu; the tab group settles on its first tab a moment after.
        static readonly string[] OpenSettings = new[] { "wait 3" }.Concat(Player.Welcome).Concat(new[] { "click " + Entries + "Settings", "wait 0.2" }).ToArray();

        /// <summary>
        /// Puts a test's own lines after opening the page, so each such test starts on the page's
        /// first tab.
        /// </summary>
        static string[] Lines(params string[] more) => OpenSettings.Concat(more).ToArray();

        /// <summary>
        /// Reads a data file whole. File.ReadAllText throws if the game never wrote the file.
        /// </summary>
        static string Data(Player player, string file) => File.ReadAllText(Path.Combine(player.DataPath, file));

        // The stored value of a setting, in deviceSettings.json or in the profile's Settings.
        static string Stored(Player player, string file, string key)
        {
            using var document = JsonDocument.Parse(Data(player, file));
            // profile.json keeps its pairs under Settings, and any other file keeps them under
            // Entries.
            var list = document.RootElement.GetProperty(file == "profile.json" ? "Settings" : "Entries");
            // Values come back as their stored text, such as "0.25". SingleOrDefault gives null
            // for a key that was never stored, which the Video test relies on, and throws if a key
            // appears twice.
            return list.EnumerateArray().Where(e => e.GetProperty("Key").GetString() == key).Select(e => e.GetProperty("Value").GetString()).SingleOrDefault();
        }

        static void Seed(Player player, string music, string language)
        {
            // The folder is created here because the game has not yet run to make it.
            Directory.CreateDirectory(player.DataPath);
            // The music value is spliced in as raw text, so a test can seed a value that the
            // setting rejects.
            File.WriteAllText(Path.Combine(player.DataPath, "deviceSettings.json"), "{\"Entries\": [{\"Key\": \"audio.music\", \"Value\": \"" + music + "\"}]}");
            // Besides the language, the profile seeds a wall bar grid of 2 and marks the tutorials
            // as done and skipped. This gives Restore defaults and Reset tutorials something to
            // change.
            File.WriteAllText(Path.Combine(player.DataPath, "profile.json"),
                "{\"VersionMajor\": 1, \"Settings\": [{\"Key\": \"game.language\", \"Value\": \"" + language + "\"}, {\"Key\": \"game.wall_bar_grid\", \"Value\": \"2\"}], \"CompletedTutorialStepIds\": [\"intro\"], \"SkipAllTutorials\": true}");
        }

        [Fact]
        public void AVolumeAndTheLanguageChangedAreShownReTranslateTheMenuAndAreKeptAfterARestart()
        {
            using var player = new Player();
            // Next on the language row switches to Italian, and the wait lets it take effect. One
            // LeftArrow on the focused music slider takes the 35% default down to 25%.
            var output = player.Play(Lines("click " + Page + "Game/game.language/Next", "wait 1.2", "click " + Page + "Tabs/Audio",
                "click " + Page + "Audio/audio.music/Slider", "key LeftArrow", "screen", "click " + Page + "Navigation/Back", "screen"));

            Assert.Contains(Page + "Audio/audio.music/Label: Volume musica", output);
            Assert.Contains(Page + "Audio/audio.music/Value: 25%", output);
            // The first screen is the settings page, which hides the root menu's buttons.
            Assert.DoesNotContain(Entries, Run.Screens(output)[0]);
            var menu = Run.LastScreen(output);
            Assert.Contains(Entries + "NewCampaign/Label: Nuova campagna", menu);
            Assert.Contains(Entries + "Settings/Label: Impostazioni", menu);
            Assert.Contains(Entries + "Exit/Label: Esci", menu);
            // Volume is stored as a fraction: 25% becomes "0.25".
            Assert.Equal("0.25", Stored(player, "deviceSettings.json", "audio.music"));
            Assert.Equal("it", Stored(player, "profile.json", "game.language"));

            // A second Play with the same player acts as a restart that reads the stored files
            // back.
            var again = player.Play("wait 3", "screen", "click " + Entries + "Settings", "wait 0.2", "screen", "click " + Page + "Tabs/Audio", "screen");
            Assert.Contains(Entries + "NewCampaign/Label: Nuova campagna", again);
            Assert.Contains(Page + "Game/game.language/Value: Italiano", again);
            Assert.Contains(Page + "Audio/audio.music/Value: 25%", again);
        }

        [Fact]
        public void RestoreDefaultsPutsTheTabsDefaultsBack()
        {
            using var player = new Player();
            // Music at 0.6 and Italian are both away from their defaults.
            Seed(player, "0.6", "it");
            // Restore defaults is clicked on the Audio tab and then on the Game tab before Audio
            // is shown again.
            var output = player.Play(Lines("click " + Page + "Tabs/Audio", "screen", "click " + Page + "Audio/RestoreDefaults",
                "click " + Page + "Tabs/Game", "click " + Page + "Game/RestoreDefaults", "wait 0.1", "click " + Page + "Tabs/Audio", "screen"));

            // 60% is the seeded 0.6 before the reset. After it, the label is English again because
            // the Game tab's reset brought back en.
            Assert.Contains(Page + "Audio/audio.music/Value: 60%", output);
            var screen = Run.LastScreen(output);
            Assert.Contains(Page + "Audio/audio.music/Value: 35%", screen);
            Assert.Contains(Page + "Audio/audio.music/Label: Music volume", screen);
            Assert.Equal("0.35", Stored(player, "deviceSettings.json", "audio.music"));
            // audio.master was never seeded yet is stored afterwards, so the reset also writes
            // defaults for rows the file did not hold.
            Assert.Equal("1", Stored(player, "deviceSettings.json", "audio.master"));
            Assert.Equal("en", Stored(player, "profile.json", "game.language"));
            // The seeded grid value of 2 returns to 1.
            Assert.Equal("1", Stored(player, "profile.json", "game.wall_bar_grid"));
            Assert.DoesNotContain("Exception", output);
        }

        // The Video tab holds its changes until Apply; a display change then asks, and is reverted unless kept.
        [Fact]
        public void VideoChangesWaitForApplyAndADisplayChangeIsRevertedUnlessKept()
        {
            using var player = new Player();
            // Next on ui_scale shows 110% but waits for Apply. Next on window_mode followed by
            // Apply raises the keep-or-revert dialog, which Cancel answers.
            var output = player.Play(Lines("click " + Page + "Tabs/Video", "click " + Page + "Video/video.ui_scale/Next", "wait 1.2", "screen",
                "click " + Page + "Video/Apply", "click " + Page + "Video/video.window_mode/Next", "wait 1.2", "click " + Page + "Video/Apply",
                "wait 1", "screen", "click Canvas/ConfirmationDialog/Panel/Cancel", "screen"));

            var screens = Run.Screens(output);
            Assert.Contains(Page + "Video/video.ui_scale/Value: 110%", screens[0]);
            // The two leading spaces and the newline match the Apply button's own line and not its
            // children. The button is listed while a change is pending and gone after the revert.
            Assert.Contains("  " + Page + "Video/Apply\n", screens[0]);
            Assert.Contains(Page + "Video/video.window_mode/Value: Windowed", screens[1]);
            Assert.Contains("Canvas/ConfirmationDialog/Panel/Text: Keep this display setting?", screens[1]);
            // The countdown may already have ticked once during the wait, so 8 or 9 seconds both
            // pass.
            Assert.Matches(@"Countdown: Reverting in [89] s", screens[1]);
            Assert.Contains(Page + "Video/video.window_mode/Value: Borderless", screens[2]);
            Assert.DoesNotContain("  " + Page + "Video/Apply\n", screens[2]);
            Assert.Equal("1.1", Stored(player, "deviceSettings.json", "video.ui_scale"));
            // The cancelled window mode is never stored, so Stored gives null, while the applied
            // scale stays at "1.1".
            Assert.Null(Stored(player, "deviceSettings.json", "video.window_mode"));
        }

        // A language no install ships, and a stored value a setting does not accept: both fall back, with a warning.
        [Fact]
        public void AnUnshippedLanguageAndAnUnacceptedValueFallBack()
        {
            using var player = new Player();
            // "fr" is a language the install lacks and "loud" is no volume, so each one triggers a
            // fallback.
            Seed(player, "loud", "fr");
            var output = player.Play(Lines("click " + Page + "Tabs/Audio", "screen"));

            Assert.Contains("SETTINGS : The account's language 'fr' is not shipped - keeping the one in use.", output);
            Assert.Contains("SETTINGS : Stored value 'loud' for 'audio.music' is not accepted - using the default.", output);
            // After the fallbacks, English stays in use and the music shows its 35% default.
            Assert.Contains(Page + "Audio/audio.music/Label: Music volume", output);
            Assert.Contains(Page + "Audio/audio.music/Value: 35%", output);
        }

        // From a campaign's hub: the same page (its own tab group beside the root menu's), its version label, its FAQ
        // link, and Reset tutorials once confirmed.
        [Fact]
        public void TheHubOpensTheSettingsPageWithItsVersionLinksAndTutorialReset()
        {
            using var player = new Player();
            Seed(player, "0.35", "en");
            // The Account tab's version label reads this setting.
            player.Settings["PROGRAM_VERSION"] = "2.3.4";
            const string Hub = "Canvas/MainMenu/Settings/";
            // The root menu's settings page is opened and closed once before a new campaign is
            // confirmed, so both tab groups have been set up by the time the hub's page opens.
            var output = player.Play(new[] { "wait 3", "click Canvas/TelemetryConsentDialog/Decline" }.Concat(Player.Welcome).Concat(new[]
            {
                "click " + Entries + "Settings", "click " + Page + "Navigation/Back",
                "click " + Entries + "NewCampaign", "click Canvas/ConfirmationDialog/Panel/Confirm", "wait 2", "click Canvas/MainMenu/Hub/Settings",
                "wait 0.2", "click " + Hub + "Game/ResetTutorials", "screen", "click Canvas/ConfirmationDialog/Panel/Confirm",
                "click " + Hub + "Tabs/Account", "screen", "click " + Hub + "Account/Faq", "click " + Hub + "Account/BugReport",
            }).ToArray());

            Assert.Contains("Canvas/ConfirmationDialog/Panel/Text: Show every tutorial again?", output);
            // The hub's tab group is separate from the root menu's, so opening it second logs no
            // default-tab clash.
            Assert.DoesNotContain("already has 'Game' as default tab", output);
            Assert.Contains(Hub + "Account/Version/Text: 2.3.4", output);
            Assert.Contains("Application.OpenURL: https://help.example/faq", output);
            Assert.Contains("Application.OpenURL: https://help.example/bug-report", output);
            using var profile = JsonDocument.Parse(Data(player, "profile.json"));
            // Confirming Reset tutorials clears both the skip flag and the completed steps that
            // Seed wrote.
            Assert.False(profile.RootElement.GetProperty("SkipAllTutorials").GetBoolean());
            Assert.Empty(profile.RootElement.GetProperty("CompletedTutorialStepIds").EnumerateArray());
        }

        [Fact]
        public void CreditsOpenFromTheRootMenuAndTheSettingsPageAndBackReturns()
        {
            using var player = new Player();
            // Screens: the credits inside the settings page, then the root menu's own credits
            // page, then the root menu after Back. The two link clicks come last.
            var screens = Run.Screens(player.Play(Lines("click " + Page + "Navigation/Credits", "screen", "click " + Page + "Credits/Back",
                "click " + Page + "Navigation/Back", "click " + Entries + "Credits", "screen", "click Canvas/RootMenu/Credits/Back", "screen",
                "click " + Entries + "Discord", "click " + Entries + "GuildRoll")));

            Assert.Contains(Page + "Credits/Text: Made by the Program team. Thank you for playing!", screens[0]);
            Assert.Contains(Page + "Title: Settings", screens[0]);
            Assert.Contains("Canvas/RootMenu/Credits/Title: Credits", screens[1]);
            // The root menu's credits page replaces its buttons.
            Assert.DoesNotContain(Entries, screens[1]);
            Assert.Contains(Entries + "Credits/Label: Credits", screens[2]);
            Assert.DoesNotContain("Canvas/RootMenu/Credits/", screens[2]);
            Assert.DoesNotContain(Page, screens[2]);
            // The link clicks come after the last screen line, so their logged calls fall inside
            // the last split screen.
            Assert.Contains("Application.OpenURL: https://discord.example/guild", screens[2]);
            Assert.Contains("Application.OpenURL: https://guildroll.example/", screens[2]);
        }

        [Fact]
        public void ExitAsksAndEndsTheProgramOnceConfirmed()
        {
            using var player = new Player();
            // Exit is asked twice. Cancel keeps the program running, and Confirm ends it before
            // the final screen line.
            var output = player.Play(new[] { "wait 3" }.Concat(Player.Welcome).Concat(new[] { "click " + Entries + "Exit", "screen",
                "click Canvas/ConfirmationDialog/Panel/Cancel", "click " + Entries + "Exit", "click Canvas/ConfirmationDialog/Panel/Confirm", "screen" }).ToArray());

            Assert.Contains("Canvas/ConfirmationDialog/Panel/Text: Quit the game?", output);
            Assert.Contains("Canvas/ConfirmationDialog/Panel/Confirm/Label: Quit", output);
            // A single dump in the output shows the program ended before the second screen line
            // ran.
            Assert.Single(Regex.Matches(output, "Screen texts:"));
        }
    }
}
