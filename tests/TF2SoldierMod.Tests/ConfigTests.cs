/*
 * Checks the plugin's config: the defaults written at first start, and edited values taking
 * effect. Start runs example.dll as a separate dotnet process in a fresh temp folder holding only
 * the given config file. It feeds the commands on standard input and returns everything printed.
 * The range test edits the shared ConfigFile in place, reloads it, and restores it in a finally
 * block.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using TF2SoldierMod.Modules;
using Xunit;

namespace TF2SoldierMod.Tests
{
    public class ConfigTests : Game
    {
        /// <summary>Starts the example in a new working folder holding the given config file; returns what it printed.</summary>
        private static string Start(string config, string commands)
        {
            // A new GUID-named folder on each call keeps runs from sharing a config.
            string folder = Path.Combine(Path.GetTempPath(), "tf2soldiermod-start-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(folder, "BepInEx", "config"));
            File.WriteAllText(Path.Combine(folder, "BepInEx", "config", "com.Rentavo.TF2SoldierMod.cfg"), config);
            var start = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "example.dll")}\"")
            {
                WorkingDirectory = folder,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            using (Process example = Process.Start(start))
            {
                example.StandardInput.Write(commands);
                // Closing standard input ends the command stream, and reading all the output
                // before WaitForExit keeps the child from blocking on a full pipe.
                example.StandardInput.Close();
                string output = example.StandardOutput.ReadToEnd();
                example.WaitForExit();
                return output;
            }
        }

        [Fact]
        public void Job2_FirstStartWritesTheDefaults_AndEditedValuesTakeEffectAtTheNextStart()
        {
            string written = File.ReadAllText(ConfigFile);
            foreach (string entry in new[] { "[Hold to Auto Jump]", "Enabled = false", "[Air Strike Grace Period]", "Duration = 1", "[Mantreads]", "Stomp Radius = 4", "[SoldierTF2]", "Enabled = true" })
                Assert.Contains(entry, written);

            Assert.Contains("No survivor registered", Start("[SoldierTF2]\nEnabled = false\n", ""));

            string autoJump = Start("[Hold to Auto Jump]\nEnabled = true\n", "loadout 0 0 0 0\nhold jump\nwait 2.5\n");
            // With auto jump enabled, 2.5 seconds of holding jump is expected to print three
            // "Soldier jumped" lines.
            Assert.Equal(3, autoJump.Split('\n').Count(line => line.Contains("Soldier jumped")));
        }

        [Fact]
        public void AnEditedStompRadiusIsKeptWithinItsRange()
        {
            string original = File.ReadAllText(ConfigFile);
            try
            {
                File.WriteAllText(ConfigFile, original.Replace("Stomp Radius = 4", "Stomp Radius = 50").Replace("Duration = 1", "Duration = 0.5"));
                TF2SoldierPlugin.instance.Config.Reload();
                Config.ReadConfig();
                // 50 was written, but 30 is read back, the top of the radius range; the 0.5
                // duration is taken as written.
                Assert.Equal(30f, Config.MantreadsStompRadius);
                Assert.Equal(0.5f, Config.killGracePeriod.Value);
            }
            finally
            {
                // The original file is restored and reloaded so that the default radius of 4 is
                // back for the check below and for other tests.
                File.WriteAllText(ConfigFile, original);
                TF2SoldierPlugin.instance.Config.Reload();
                Config.ReadConfig();
            }
            Assert.Equal(4f, Config.MantreadsStompRadius);
        }
    }
}
