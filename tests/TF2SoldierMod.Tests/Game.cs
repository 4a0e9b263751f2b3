/*
 * Shared base for the test classes: the static constructor loads the plugin assembly into Host
 * once per process, and each test instance clears the Host world before it runs, so tests share
 * loaded content but no bodies. Helpers spawn bodies, drive their buttons and aim, step time, and
 * read most results back as text from EventLog lines. Tests run one at a time, since the Host
 * world and the config entries are static and shared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using RoR2;
using StandIn;
using TF2SoldierMod;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TF2SoldierMod.Tests
{
    /// <summary>
    /// The plugin loaded once through the stand-in host, as BepInEx and the game load it; each test starts
    /// from an empty world and plays through bodies, input and time.
    /// </summary>
    public abstract class Game
    {
        /// <summary>
        /// The process id keeps two test runs at the same time from writing into the same folder.
        /// </summary>
        protected static readonly string workingFolder = Path.Combine(Path.GetTempPath(), "tf2soldiermod-tests-" + Environment.ProcessId);
        /// <summary>
        /// Counts every Enemy and Ally spawn of one test, so names run enemy1, ally2, enemy3 in
        /// spawn order; tests that look for "enemy1" in the log rely on that enemy being spawned
        /// first.
        /// </summary>
        private int spawned;

        static Game() => Host.Load(typeof(TF2SoldierPlugin).Assembly, workingFolder);

        protected Game() => Host.Clear();

        protected static string ConfigFile => Path.Combine(workingFolder, "BepInEx", "config", "com.Rentavo.TF2SoldierMod.cfg");

        protected static SurvivorDef Survivor => SurvivorCatalog.allSurvivorDefs.Single();

        /// <summary>
        /// Each index picks the variant of that slot's skill family, 0 being the first; height sets
        /// the spawn y, which tests use to start a fall.
        /// </summary>
        protected static CharacterBody Soldier(int primary = 0, int secondary = 0, int utility = 0, int special = 0, int skin = 0, float height = 0f) =>
            Host.SpawnSurvivor(Survivor, new[] { primary, secondary, utility, special }, skin, new Vector3(0f, height, 0f));

        protected CharacterBody Enemy(float x, float y, float z, float health = 0f) => Host.SpawnBody(TeamIndex.Monster, new Vector3(x, y, z), "enemy" + ++spawned, health);

        protected CharacterBody Ally(float x, float y, float z) => Host.SpawnBody(TeamIndex.Player, new Vector3(x, y, z), "ally" + ++spawned);

        protected static void Wait(float seconds) => Host.Step(seconds);

        protected static void Aim(CharacterBody body, float x, float y, float z) => body.inputBank.aimDirection = new Vector3(x, y, z).normalized;

        /// <summary>Holds a key for the given time, then lets it go.</summary>
        protected static void Press(CharacterBody body, string key, float seconds = 0.1f)
        {
            Key(body, key) = true;
            Wait(seconds);
            Key(body, key) = false;
        }

        /// <summary>
        /// Returns a reference into Host's button storage, so assigning true holds the button down
        /// until it is set back to false.
        /// </summary>
        protected static ref bool Key(CharacterBody body, string key) => ref Host.Button(body, key);

        protected static BuffIndex BuffIndexOf(string name) => BuffCatalog.FindBuffIndex(name);

        protected static int Buff(CharacterBody body, string name) => body.GetBuffCount(BuffIndexOf(name));

        /// <summary>The amounts a body took, in order, from the event lines.</summary>
        protected static List<float> Damage(CharacterBody victim) =>
            EventLog.lines.Select(l => Regex.Match(l, $@"\] {victim.name} took ([0-9.]+)")).Where(m => m.Success)
                .Select(m => float.Parse(m.Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture)).ToList();

        /// <summary>
        /// Matches lines like "] sound NAME on", so each play counts once, whatever body it was on.
        /// </summary>
        protected static int Played(string sound) => EventLog.lines.Count(l => l.Contains($"] sound {sound} on"));

        protected static bool Logged(string text) => EventLog.lines.Any(l => l.Contains(text));

        /// <summary>
        /// Index 0 to 3 maps to primary, secondary, utility and special, the same order as
        /// Soldier's arguments.
        /// </summary>
        protected static GenericSkill Slot(CharacterBody body, int index) =>
            new[] { body.skillLocator.primary, body.skillLocator.secondary, body.skillLocator.utility, body.skillLocator.special }[index];

        protected static bool Shown(CharacterBody body, string child) =>
            body.modelLocator.modelTransform.GetComponent<ChildLocator>().FindChild(child).gameObject.activeSelf;

        /// <summary>
        /// Drops the vertical part, so a velocity of (3, -20, 7) gives about 7.62.
        /// </summary>
        protected static float Horizontal(Vector3 velocity) => new Vector3(velocity.x, 0f, velocity.z).magnitude;
    }
}
