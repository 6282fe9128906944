/*
 * Starts the program on its opening scene, dumps a screen every tenth of a second for 2.5 seconds,
 * and checks that the splash's percentage rises to 100 before the dungeon scene loads.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    public class OpeningTests
    {
        [Fact]
        public void SplashFillsToHundredPercentThenLoadsTheDungeonScene()
        {
            using var player = new Player();
            var input = Enumerable.Repeat(new[] { "wait 0.1", "screen" }, 25).SelectMany(l => l).ToArray();
            var output = player.Play(input);

            var shown = Regex.Matches(output, @"OpeningCanvas/Percent: (\d+)%").Select(m => int.Parse(m.Groups[1].Value)).ToList();
            Assert.NotEmpty(shown);
            // Sorting must leave the list as it is: the percentage never drops between screens,
            // though a value may repeat.
            Assert.Equal(shown.OrderBy(p => p), shown);
            Assert.Equal(100, shown.Last());
            Assert.DoesNotContain("localization initialization failed", output);
            var loaded = output.IndexOf("Scene 'DungeonScene' loaded.");
            Assert.True(loaded > output.LastIndexOf("OpeningCanvas/Percent: 100%"), output);
        }
    }
}
