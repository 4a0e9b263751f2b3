/*
 * Checks the two shotgun secondaries after a short press: pellet count and damage, falloff with
 * distance, shell reload, and the Reserve Shooter's mini-crit and DeathMark on airborne targets.
 * Results come from damage lines, sounds and buffs. The last test checks that rockets can't fire
 * while a shotgun state runs, by reading the first rocket's fire time from the start of its log
 * line.
 */
using System.Globalization;
using System.Linq;
using RoR2;
using StandIn;
using Xunit;

namespace TF2SoldierMod.Tests
{
    public class ShotgunTests : Game
    {
        [Fact]
        public void Job7_ShotgunFiresNinePelletsOf7Point8_AndReloadsAShellEach0Point6s()
        {
            CharacterBody soldier = Soldier();
            CharacterBody target = Enemy(0f, 0f, 5f, 1000f);
            Press(soldier, "secondary", 0.2f);
            // Nine pellets of 7.8 (0.65 × 12) hit, and one shell of six is used.
            Assert.Equal(Enumerable.Repeat(7.8f, 9), Damage(target));
            Assert.Equal(5, soldier.skillLocator.secondary.stock);
            // One shell comes back within 1.1 s, with one cock sound.
            Wait(1.1f);
            Assert.Equal(6, soldier.skillLocator.secondary.stock);
            Assert.Equal(1, Played("ShotgunCockSound"));
        }

        [Fact]
        public void ShotgunPelletsLoseDamageWithDistance_ReserveShooterPelletsDoNot()
        {
            CharacterBody soldier = Soldier();
            CharacterBody far = Enemy(0f, 0f, 40f, 1000f);
            Press(soldier, "secondary", 0.2f);
            Assert.NotEmpty(Damage(far));
            // At a distance of 40, the shotgun's pellets fall to between 5 and 7.5.
            Assert.All(Damage(far), d => Assert.InRange(d, 5f, 7.5f));

            Host.Clear();
            soldier = Soldier(secondary: 1);
            far = Enemy(0f, 0f, 40f, 1000f);
            Press(soldier, "secondary", 0.2f);
            // The Reserve Shooter's 6, half the base damage, holds at 40.
            Assert.Equal(Enumerable.Repeat(6f, 9), Damage(far));
        }

        [Fact]
        public void Job8_ReserveShooterMiniCritsAndMarksAnAirborneEnemy_NotAGroundedOne()
        {
            CharacterBody soldier = Soldier(secondary: 1);
            CharacterBody airborne = Enemy(0f, 10f, 5f, 1000f);
            Aim(soldier, 0f, 9.66f, 5f);
            Press(soldier, "secondary", 0.2f);
            // Each pellet mini-crits, 6 × 1.5 = 9, with one sound per pellet, and the target gets
            // a DeathMark that ends within 5 s.
            Assert.Equal(Enumerable.Repeat(9f, 9), Damage(airborne));
            Assert.Equal(9, Played("MiniCritSound"));
            Assert.Equal(1, Buff(airborne, "DeathMark"));
            Wait(5f);
            Assert.Equal(0, Buff(airborne, "DeathMark"));

            Host.Clear();
            soldier = Soldier(secondary: 1);
            CharacterBody grounded = Enemy(0f, 0f, 5f, 1000f);
            Press(soldier, "secondary", 0.2f);
            // A grounded target takes a plain 6, with no sound and no mark.
            Assert.Equal(Enumerable.Repeat(6f, 9), Damage(grounded));
            Assert.Equal(0, Played("MiniCritSound"));
            Assert.Equal(0, Buff(grounded, "DeathMark"));
        }

        [Fact]
        public void DeathMarkIsNotRefreshedWhileItLasts()
        {
            CharacterBody soldier = Soldier(secondary: 1);
            CharacterBody airborne = Enemy(0f, 10f, 5f, 1000f);
            // A 1 s DeathMark is already on the target before the shot.
            airborne.AddTimedBuff(RoR2Content.Buffs.DeathMark, 1f);
            Aim(soldier, 0f, 9.66f, 5f);
            Press(soldier, "secondary", 0.2f);
            Assert.Equal(Enumerable.Repeat(9f, 9), Damage(airborne));
            // The mark ends 0.2 + 0.82 s after it was given, so the hits did not refresh it.
            Wait(0.82f);
            Assert.Equal(0, Buff(airborne, "DeathMark"));
        }

        [Fact]
        public void RocketsCannotFireWhileAShotgunStateRuns()
        {
            CharacterBody soldier = Soldier();
            Press(soldier, "secondary", 0.04f);
            Press(soldier, "primary", 1f);
            float firstRocket = EventLog.lines.Where(l => l.Contains("fired SoldierRocketProjectile")).Select(l => float.Parse(l.Substring(1, 6), CultureInfo.InvariantCulture)).First();
            // With primary held right after a short shotgun press, the first rocket fires only
            // after 0.6 s.
            Assert.True(firstRocket > 0.6f);
        }
    }
}
