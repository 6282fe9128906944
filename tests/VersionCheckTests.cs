/*
 * Each test writes the running version, the published version and link, and optionally the debug
 * flag into the player's settings, then plays a fixed startup script followed by its own steps and
 * checks the captured text output. The cases are a newer version with a download, equal versions,
 * an unreachable server, a release build, a published value that is not a version, and a link that
 * is not a web address.
 */
using System.Linq;
using Xunit;

namespace Tests
{
    // The version check from the program's start, against the local version server the program starts with the
    // latest version and the download link given. The update dialog waits until the telemetry question is answered.
    public class VersionCheckTests
    {
        const string Dialog = "Canvas/UpdateAvailableDialog/";
        const string Link = "https://downloads.example.test/game";

        static string Play(Player player, string running, string latest, string link, bool debugBuild, params string[] lines)
        {
            // The settings must be in place before player.Play runs, because the version check
            // happens during the startup steps.
            player.Settings["PROGRAM_VERSION"] = running;
            player.Settings["PROGRAM_LATEST_VERSION"] = latest;
            player.Settings["PROGRAM_LATEST_LINK"] = link;
            // When debugBuild is false the debug key is not written at all, which is how the
            // release-build case is produced.
            if (debugBuild)
            {
                player.Settings["UNITY_DEBUG_BUILD"] = "1";
            }
            // The start script ends with a screen dump, so the output always holds the screen as
            // it stood after the welcome steps, before the test's own lines.
            var start = new[] { "wait 3", "click Canvas/TelemetryConsentDialog/Decline" }.Concat(Player.Welcome).Concat(new[] { "wait 0.5", "screen" });
            return player.Play(start.Concat(lines).ToArray());
        }

        [Fact]
        public void NewerVersionShowsTheDialogAndDownloadOpensTheLink()
        {
            using var player = new Player();
            // 1.0.10 is newer than 1.0.9 group by group, though not as text.
            var output = Play(player, "1.0.9", "1.0.10", Link, true, "click " + Dialog + "Download", "screen");

            Assert.Contains("VERSION CHECK : update found (running 1.0.9, published 1.0.10)", output);
            Assert.Contains(Dialog + "LatestVersion: Latest version: 1.0.10", output);
            Assert.Contains(Dialog + "CurrentVersion: Your version: 1.0.9", output);
            // The trailing newline makes the match exact, so a longer address that starts with the
            // link would not count.
            var opened = output.IndexOf("Application.OpenURL: " + Link + "\n");
            Assert.True(opened > 0, output);
            // Only the text after the OpenURL line is searched, so the dialog must have closed
            // once Download was clicked.
            Assert.DoesNotContain(Dialog, output.Substring(opened));
        }

        [Fact]
        public void SameVersionShowsNothingAndFetchesNoLink()
        {
            using var player = new Player();
            // 1.0 and 1.0.0 are one version: a group one lacks reads zero.
            var output = Play(player, "1.0.0", "1.0", Link, true, "wait 0.5", "screen");

            Assert.Contains("VERSION CHECK : up to date (running 1.0.0, published 1.0)", output);
            // When the versions match, the link file is never requested.
            Assert.DoesNotContain("GET /latest.link", output);
            Assert.DoesNotContain(Dialog, output);
        }

        [Fact]
        public void ServerDownIsLoggedAndTheRootMenuGoesOn()
        {
            using var player = new Player();
            player.Settings["PROGRAM_VERSION_PORT"] = "47898"; // the server elsewhere: nothing on the config's port
            var output = Play(player, "1.0.0", "1.2.0", Link, true);

            // The expected address keeps the config's port, not the one set above, because only
            // the server moved.
            Assert.Contains("VERSION CHECK : could not retrieve http://127.0.0.1:47817/latest.ver (ConnectionError", output);
            // The root menu is still drawn after the failed check.
            Assert.Contains("Canvas/RootMenu/Entries/Buttons/NewCampaign/Label: New campaign", output);
            Assert.DoesNotContain(Dialog, output);
        }

        [Fact]
        public void ReleaseBuildRefusesHttpAndFetchesNothing()
        {
            using var player = new Player();
            var output = Play(player, "1.0.0", "1.2.0", Link, false);

            // In a release build neither a server request nor any version-check line appears.
            Assert.DoesNotContain("Version server: GET", output);
            Assert.DoesNotContain("VERSION CHECK", output);
            Assert.DoesNotContain(Dialog, output);
        }

        [Fact]
        public void VersionFileWithoutAVersionShowsNothing()
        {
            using var player = new Player();
            // A suffix such as "-beta" makes the published value count as no version at all.
            var output = Play(player, "1.0.0", "1.2.0-beta", Link, true);

            Assert.Contains("VERSION CHECK : the version file does not hold a version - nothing to compare", output);
            Assert.DoesNotContain(Dialog, output);
        }

        [Fact]
        public void LinkThatIsNoWebAddressOpensTheDialogWithoutDownloadAndLaterClosesIt()
        {
            using var player = new Player();
            var output = Play(player, "1.0.0", "1.2.0", "file:///tmp/game.zip", true, "click " + Dialog + "Later", "screen");

            Assert.Contains("VERSION CHECK : the link file does not hold a web address - the alert is shown without a link", output);
            Assert.Contains(Dialog + "LatestVersion: Latest version: 1.2.0", output);
            Assert.DoesNotContain(Dialog + "Download", output);
            Assert.DoesNotContain("Application.OpenURL", output);
            // The last screen dump is the one taken after Later was clicked, and the dialog must
            // be absent from it.
            var later = output.LastIndexOf("Screen texts:");
            Assert.DoesNotContain(Dialog, output.Substring(later));
        }
    }
}
