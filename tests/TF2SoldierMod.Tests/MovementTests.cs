/*
 * Checks falls, the parachute and air control. Each test spawns the Soldier at a height or sets
 * input on his input bank, steps time, and reads velocities, buffs and log lines. LandingSpeed
 * takes the vertical speed from the last "landed at" line of a body and flips its sign, so a fall
 * gives a positive number.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using RoR2;
using StandIn;
using TF2SoldierMod.Modules;
using UnityEngine;
using Xunit;

namespace TF2SoldierMod.Tests
{
    public class MovementTests : Game
    {
        private static float LandingSpeed(CharacterBody body) =>
            -float.Parse(Regex.Match(EventLog.lines.Last(l => l.Contains($"{body.name} landed")), @"landed at (-?[0-9.]+)").Groups[1].Value, CultureInfo.InvariantCulture);

        [Fact]
        public void Job9_MantreadsStompEnemiesWithinFourOnAFastLandingAndTakeNoFallDamage_OtherSecondariesDoNot()
        {
            // Mantreads are secondary variant 2. near stands 3 away, inside the stomp radius of
            // four, and far stands 6 away.
            CharacterBody soldier = Soldier(secondary: 2, height: 55f);
            CharacterBody near = Enemy(3f, 0f, 0f, 2000f), far = Enemy(6f, 0f, 0f, 2000f);
            Press(soldier, "secondary");
            Wait(2f);
            float speed = LandingSpeed(soldier);
            Assert.InRange(speed, 57f, 58.5f);
            // Stomp damage maps a landing speed of 30 to 60 onto 15 to 40 times base damage, then
            // doubles it for the crit: at 57.6 the fraction is 0.92, giving 38, so 2 × 12 × 38 =
            // 912.
            Assert.Equal(2f * 12f * Mathf.Lerp(15f, 40f, (speed - 30f) / 30f), Damage(near).Single(), 1);
            Assert.True(Logged("enemy1 took") && Logged("crit"));
            Assert.Empty(Damage(far));
            Assert.Empty(Damage(soldier));
            Assert.Equal(new[] { 1, 1, 1 }, new[] { Played("MannTreadFallSound"), Played("MannTreadBoomSound"), Played("MannTreadSquishSound") });

            Host.Clear();
            // With the default shotgun, the same fall hurts him and no stomp happens.
            soldier = Soldier(height: 55f);
            near = Enemy(3f, 0f, 0f, 2000f);
            Wait(2.1f);
            Assert.NotEmpty(Damage(soldier));
            Assert.Empty(Damage(near));
            Assert.Equal(0, Played("MannTreadBoomSound"));
        }

        [Fact]
        public void TheStompNeedsThirtyMetresASecond_AndItsRadiusComesFromTheConfig()
        {
            // A fall from 14 lands below 30 per second, so no stomp sound plays.
            CharacterBody soldier = Soldier(secondary: 2, height: 14f);
            CharacterBody enemy = Enemy(6f, 0f, 0f, 2000f);
            Wait(1.5f);
            Assert.Equal(0, Played("MannTreadBoomSound"));

            // The config entry is static and shared with every later test, so the finally block
            // restores it even when an assertion fails.
            float radius = Config.mantreadsStompRadius.Value;
            try
            {
                Config.mantreadsStompRadius.Value = 10f;
                Host.Clear();
                Soldier(secondary: 2, height: 20f);
                enemy = Enemy(6f, 0f, 0f, 2000f);
                Wait(1.5f);
                // With the radius at 10, the enemy 6 away is stomped once.
                Assert.Single(Damage(enemy));
            }
            finally
            {
                Config.mantreadsStompRadius.Value = radius;
            }
        }

        [Fact]
        public void Job13_TheBaseJumperEasesTheFallAndRaisesDamageUntilClosedOrLanded()
        {
            CharacterBody soldier = Soldier(utility: 3, height: 30f);
            Wait(0.5f);
            Press(soldier, "utility");
            // Pressing utility mid-fall opens the chute: the buff is added, the chute child is
            // shown and the open sound plays.
            Assert.Equal(1, Buff(soldier, "ParachuteBuff"));
            Assert.True(Shown(soldier, "BaseJumperChute"));
            Assert.Equal(1, Played("ParachuteOpenSound"));
            Wait(1f);
            // Under the open chute the fall settles at 4 per second, and damage and attack speed
            // are scaled by 1.2 (12 × 1.2 = 14.4).
            Assert.Equal(-4f, soldier.characterMotor.velocity.y, 2);
            Assert.Equal(14.4f, soldier.damage, 3);
            Assert.Equal(1.2f, soldier.attackSpeed, 3);

            // A second press closes the chute and removes the buff, but the chute child stays
            // shown while its retract animation runs.
            Press(soldier, "utility");
            Assert.Equal(0, Buff(soldier, "ParachuteBuff"));
            Assert.True(Shown(soldier, "BaseJumperChute") && Logged("animation BaseJumperChute: Retract"));
            Assert.Equal(1, Played("ParachuteCloseSound"));

            Wait(0.2f);
            // Reopened and left until he lands, the chute is closed by the landing: the buff is
            // removed and the chute hidden.
            Press(soldier, "utility");
            Wait(6f);
            Assert.True(soldier.characterMotor.isGrounded);
            Assert.Equal(0, Buff(soldier, "ParachuteBuff"));
            Assert.False(Shown(soldier, "BaseJumperChute"));
        }

        [Fact]
        public void Job17_GroundMovementReachesWalkSpeed_AndStrafingInTheAirGainsSpeed()
        {
            CharacterBody soldier = Soldier();
            soldier.inputBank.moveVector = Vector3.forward;
            Wait(0.5f);
            // Half a second on the ground brings him to the walk speed of 7 along the input.
            Assert.Equal(new Vector3(0f, 0f, 7f), soldier.characterMotor.velocity);

            Press(soldier, "jump", 0.04f);
            // In the air, sideways input adds up to 3 along that input while the forward 7 is
            // kept, so horizontal speed becomes about 7.62.
            soldier.inputBank.moveVector = Vector3.right;
            Wait(0.3f);
            Assert.False(soldier.characterMotor.isGrounded);
            Assert.Equal((3f, 7f), (soldier.characterMotor.velocity.x, soldier.characterMotor.velocity.z));
            Assert.True(Horizontal(soldier.characterMotor.velocity) > 7.5f);

            // With no input in the air both parts of the velocity stay the same, so there is no
            // air friction.
            soldier.inputBank.moveVector = Vector3.zero;
            Wait(0.2f);
            Assert.Equal((3f, 7f), (soldier.characterMotor.velocity.x, soldier.characterMotor.velocity.z));
        }

        [Fact]
        public void AirAccelerationIsCappedAtThreeAlongTheInput()
        {
            CharacterBody soldier = Soldier(height: 30f);
            soldier.inputBank.moveVector = Vector3.right;
            Wait(0.5f);
            // Falling with sideways input, x settles at 3 even after half a second.
            Assert.Equal(3f, soldier.characterMotor.velocity.x, 3);
        }

        [Fact]
        public void TheLandingStepKeepsAirControl_AndAJumpKeepsTheLargerHorizontalSpeed()
        {
            CharacterBody soldier = Soldier(height: 0.5f);
            soldier.characterMotor.velocity = new Vector3(10f, 0f, 0f);
            while (!soldier.characterMotor.isGrounded) Wait(0.02f);
            // The first grounded step keeps the full 10, and the next applies ground friction and
            // leaves 8.4.
            Wait(0.02f);
            Assert.Equal(10f, Horizontal(soldier.characterMotor.velocity), 3);
            Wait(0.02f);
            Assert.Equal(8.4f, Horizontal(soldier.characterMotor.velocity), 3);

            // A jump right after gives upward speed above 10 and keeps more than 6.5 horizontally.
            Press(soldier, "jump", 0.02f);
            Assert.True(soldier.characterMotor.velocity.y > 10f);
            Assert.True(Horizontal(soldier.characterMotor.velocity) > 6.5f);
        }

        [Fact]
        public void WithAutoJumpOffAHeldJumpJumpsOnce()
        {
            CharacterBody soldier = Soldier();
            // Holding jump for 2.5 s logs only one jump.
            Press(soldier, "jump", 2.5f);
            Assert.Equal(1, EventLog.lines.Count(l => l.Contains("Soldier jumped")));
        }
    }
}
