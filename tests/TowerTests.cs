/*
 * Runs the TowerSample scene and reads its labels from screen dumps. The tests check that each
 * side's bullet deals its damage, that a target at zero is tagged Dead, and what a bullet does
 * once its target is gone. The second test runs on a copy of the asset folder with the tower's hit
 * points lowered. It takes a dump after each short step.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    public class TowerTests
    {
        [Fact]
        public void BulletsDealEachSidesDamageAndTheEnemyAtZeroIsTaggedDead()
        {
            using var player = new Player { Scene = "TowerSample" };
            var output = player.Play("screen", "wait 1", "screen");
            // Halves splits the output at the last dump, so before holds the first screen and
            // after holds the one taken a second later.
            var (before, after) = Halves(output);

            Assert.Contains("Tower/Label: HP 20, Untagged", before);
            Assert.Contains("Enemy/Label: HP 30, Untagged", before);
            Assert.Contains("TowerBullet/Label: at", before);
            Assert.Contains("EnemyBullet/Label: at", before);
            Assert.Contains("Tower/Label: HP 12, Untagged", after); // the enemy's 8
            Assert.Contains("Enemy/Label: HP 0, Dead", after); // the tower's 30
            Assert.DoesNotContain("Bullet/Label", after);
            Assert.DoesNotContain("Exception", output);
        }

        // The enemy's bullet brings the tower to zero: the tower is removed at the end of that frame, and the bullet,
        // its target gone, flies on to the tower's last position and removes itself there, without spawning a second
        // impact effect (the first was the tower's child and went with it).
        [Fact]
        public void ABulletWhoseTargetIsDestroyedFliesToItsLastPositionAndRemovesItself()
        {
            using var player = new Player { Scene = "TowerSample" };
            var assets = Path.Combine(player.DataPath, "Assets");
            CopyFolder(FindAssets(), assets);
            var tower = Path.Combine(assets, "TowerSample", "Tower.json");
            // With 8 hit points the tower falls to one 8-damage enemy bullet, the amount that
            // takes it from 20 to 12 in the first test.
            File.WriteAllText(tower, File.ReadAllText(tower).Replace("\"CastleHp\": 20", "\"CastleHp\": 8"));
            player.Settings["PROGRAM_ASSETS"] = assets;
            var frames = Enumerable.Repeat(new[] { "wait 0.0167", "screen" }, 40).SelectMany(l => l);
            var output = player.Play(frames.ToArray());

            var screens = Run.Screens(output).ToList();
            // Gone is the first dump without a tower label. Requiring gone > 0 rules out -1, where
            // the tower never vanished, and 0, where it never showed.
            var gone = screens.FindIndex(s => !s.Contains("Tower/Label"));
            Assert.True(gone > 0, output);
            Assert.Contains("Tower/Label: HP 8, Untagged", screens[gone - 1]);
            // Reads the enemy bullet's x coordinate from each dump after the tower vanished and
            // stops at the first dump without the bullet. The invariant culture parses the decimal
            // point the same way on any machine.
            var positions = screens.Skip(gone).Select(s => Regex.Match(s, @"EnemyBullet/Label: at \(([^,]+),")).TakeWhile(m => m.Success)
                .Select(m => float.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture)).ToList();
            Assert.NotEmpty(positions);
            Assert.Equal(-5f, positions.Last());
            Assert.Contains(screens.Skip(gone + positions.Count), s => s.Contains("Enemy/Label: HP 0, Dead"));
            Assert.DoesNotContain("Exception", output);
        }

        static (string, string) Halves(string output)
        {
            // LastIndexOf gives -1 when the output holds no dump, and Substring then throws, so
            // the run must take at least one screen.
            var second = output.LastIndexOf("Screen texts:");
            return (output.Substring(0, second), output.Substring(second));
        }

        static string FindAssets()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            // Climbs from the test binary's folder to the first ancestor that holds Assets. If no
            // ancestor has one, dir becomes null at the root and the loop throws.
            while (!Directory.Exists(Path.Combine(dir.FullName, "Assets")))
            {
                dir = dir.Parent;
            }
            return Path.Combine(dir.FullName, "Assets");
        }

        static void CopyFolder(string from, string to)
        {
            foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
            {
                var target = Path.Combine(to, Path.GetRelativePath(from, file));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                // The relative layout is kept, and File.Copy does not overwrite, so the target
                // must not already hold these files.
                File.Copy(file, target);
            }
        }
    }
}
