/*
 * Covers the four primaries and how they work with items and buffs. Tests aim with Aim, hold
 * primary with Press or Key, and step time. They then read damage, fired projectiles, effects and
 * state names from EventLog lines, and stocks and buffs from the bodies. Two tests take fire times
 * from characters 1 to 6 of a log line, so they rely on each line beginning with a bracketed time.
 */
using System.Linq;
using RoR2;
using StandIn;
using Xunit;

namespace TF2SoldierMod.Tests
{
    public class RocketTests : Game
    {
        [Fact]
        public void Job3_ADirectHitDeals72AndAnEnemy3Point5FromTheBlastTakes0Point8OfItWithKnockback()
        {
            CharacterBody soldier = Soldier();
            CharacterBody direct = Enemy(0f, 0f, 10f, 1000f);
            CharacterBody near = Enemy(3.5f, 0f, 9.2f, 1000f);
            Press(soldier, "primary");
            Wait(0.3f);
            Assert.Equal(new[] { 72f }, Damage(direct));
            // 72 is 6 × 12. The splash on near is 0.8 of it, 57.6, and pushes near away and up.
            Assert.Equal(57.6f, Damage(near).Single(), 2);
            Assert.True(near.characterMotor.velocity.x > 0f && near.characterMotor.velocity.y > 0f);
        }

        [Fact]
        public void Job3_FourShotsEmptyTheLauncherAndRocketReloadGivesOneBackEvery0Point85s()
        {
            CharacterBody soldier = Soldier();
            // Holding for 2.2 s fires all four loaded rockets and leaves none.
            Press(soldier, "primary", 2.2f);
            Assert.Equal(4, EventLog.lines.Count(l => l.Contains("fired SoldierRocketProjectile")));
            Assert.Equal(0, soldier.skillLocator.primary.stock);
            // One second after the last shot one rocket is back, and another comes 0.85 s later.
            Wait(1f);
            Assert.Equal(1, soldier.skillLocator.primary.stock);
            Wait(0.85f);
            Assert.Equal(2, soldier.skillLocator.primary.stock);
        }

        [Fact]
        public void Job3_ARocketAtHisFeetLaunchesHimRocketJumpingWithNonLethalSelfDamageUntilHeLands()
        {
            CharacterBody soldier = Soldier();
            // Aimed straight down, the rocket bursts at his feet during the same press.
            Aim(soldier, 0f, -1f, 0f);
            Press(soldier, "primary");
            Assert.False(soldier.characterMotor.isGrounded);
            Assert.True(soldier.characterMotor.velocity.y > 20f);
            Assert.Equal(1, Buff(soldier, "RocketJumpingBuff"));
            // The self hit is 60 and tagged non-lethal, and a tenth of a second later he has 25
            // armor.
            Assert.Equal(60f, Damage(soldier).Single(), 2);
            Assert.True(Logged("Soldier took 60 [NonLethal"));
            Wait(0.1f);
            Assert.Equal(25f, soldier.armor);
            // Once he lands, the rocket jumping buff is removed.
            Wait(2.4f);
            Assert.True(soldier.characterMotor.isGrounded);
            Assert.Equal(0, Buff(soldier, "RocketJumpingBuff"));
        }

        [Fact]
        public void MoreMissileAddsTwoRocketsAt20Degrees_AndTwoStacksDeal1Point5x()
        {
            CharacterBody soldier = Soldier();
            CharacterBody target = Enemy(0f, 0f, 10f, 1000f);
            soldier.inventory.GiveItem(DLC1Content.Items.MoreMissile, 1);
            Press(soldier, "primary");
            Wait(0.3f);
            // One stack of the item adds two ICBM rockets turned 20° to each side: sin 20° ≈ 0.34
            // and cos 20° ≈ 0.94 on the flat forward aim.
            Assert.Equal(2, EventLog.lines.Count(l => l.Contains("fired SoldierICBMRocketProjectile") && (l.Contains("(0.34, 0, 0.94)") || l.Contains("(-0.34, 0, 0.94)"))));
            Assert.Equal(72f, Damage(target).First());

            Host.Clear();
            soldier = Soldier();
            target = Enemy(0f, 0f, 10f, 1000f);
            soldier.inventory.GiveItem(DLC1Content.Items.MoreMissile, 2);
            Press(soldier, "primary");
            Wait(0.3f);
            // Two stacks raise the hit by half: 72 × 1.5 = 108.
            Assert.Equal(108f, Damage(target).First());

            Host.Clear();
            soldier = Soldier(primary: 3);
            soldier.inventory.GiveItem(DLC1Content.Items.MoreMissile, 1);
            Aim(soldier, 0f, -0.2f, 1f);
            Press(soldier, "primary");
            Wait(1f);
            // With the item, one Air Strike shot logs three explosion effects.
            Assert.Equal(3, EventLog.lines.Count(l => l.Contains("effect AirStrikeExplosionEffect")));
        }

        [Fact]
        public void Job4_BeggarsBazookaLoadsThreeWhileHeldAndFiresThemApartOnRelease()
        {
            CharacterBody soldier = Soldier(primary: 1);
            CharacterBody target = Enemy(0f, 0f, 8f, 1000f);
            // Holding for 2.5 s loads three rockets, counted by the buff, and uses up all three
            // stock.
            Press(soldier, "primary", 2.5f);
            Assert.Equal(3, Buff(soldier, "BazookaRocketsLoadedBuff"));
            Assert.Equal(0, soldier.skillLocator.primary.stock);
            Wait(1f);
            // Fire times come from the bracketed time at the start of each fired line.
            float[] fired = EventLog.lines.Where(l => l.Contains("fired SoldierBazookaProjectile")).Select(l => float.Parse(l.Substring(1, 6).Trim(), System.Globalization.CultureInfo.InvariantCulture)).ToArray();
            Assert.Equal(3, fired.Length);
            // On release they fire one after another, 0.3 to 0.33 s apart.
            Assert.All(new[] { fired[1] - fired[0], fired[2] - fired[1] }, gap => Assert.InRange(gap, 0.3f, 0.33f));
            // 84 is 7 × 12. The stock refills to 3, and the target gets the burst debuff.
            Assert.Equal(84f, Damage(target).First());
            Assert.Equal(3, soldier.skillLocator.primary.stock);
            Assert.True(Logged("enemy1 buff BazookaBurstDebuff 0 -> 1"));

            Host.Clear();
            soldier = Soldier(primary: 1, utility: 3);
            Press(soldier, "utility");
            Wait(0.3f);
            Key(soldier, "primary") = true;
            Wait(0.25f);
            Assert.Equal(1, Buff(soldier, "BazookaRocketsLoadedBuff"));
            Key(soldier, "primary") = false;
            // Interrupting the "Slide" machine with Idle at stun priority before any rocket fires
            // drops the loaded rocket and returns the stock to 3.
            EntityStateMachine.FindByCustomName(soldier.gameObject, "Slide").SetInterruptState(new EntityStates.Idle(), EntityStates.InterruptPriority.Stun);
            Wait(0.1f);
            Assert.Equal(0, Buff(soldier, "BazookaRocketsLoadedBuff"));
            Assert.Equal(3, soldier.skillLocator.primary.stock);
        }

        [Fact]
        public void BazookaHitsOnABurstDebuffedTargetDeal1Point5xAndHalfMoreEachFurtherStack()
        {
            CharacterBody soldier = Soldier(primary: 1);
            CharacterBody target = Enemy(0f, 0f, 8f, 1000f);
            // Three hits are dealt by hand with the bazooka damage type, so no rocket is needed.
            for (int i = 0; i < 3; i++)
            {
                var hit = new DamageInfo { damage = 84f, attacker = soldier.gameObject };
                R2API.DamageAPI.AddModdedDamageType(hit, TF2SoldierPlugin.BazookaHit);
                target.healthComponent.TakeDamage(hit);
            }
            // Each hit counts the debuff stacks left by the earlier ones: 84, then 84 × 1.5 = 126,
            // then 84 × 2 = 168.
            Assert.Equal(new[] { 84f, 126f, 168f }, Damage(target));
            Assert.Equal(3, Buff(target, "BazookaBurstDebuff"));
            // The stacks are gone by 1.1 s.
            Wait(1.1f);
            Assert.Equal(0, Buff(target, "BazookaBurstDebuff"));
        }

        [Fact]
        public void HoldingTheBazookaPastThreeOverloads_DroppingOneHurtingAndPushingHim()
        {
            CharacterBody soldier = Soldier(primary: 1);
            Aim(soldier, 0f, -0.5f, 1f);
            Key(soldier, "primary") = true;
            // Holding for 3 s goes past the three-rocket load.
            Wait(3f);
            // Overloading drops one loaded rocket, leaving 2, and it bursts on him: 30 self
            // damage, not fatal, pushing him back along -z and giving the rocket jumping buff.
            Assert.Equal(2, Buff(soldier, "BazookaRocketsLoadedBuff"));
            Assert.Equal(30f, Damage(soldier).Single(), 2);
            Assert.True(soldier.healthComponent.alive);
            Assert.True(soldier.characterMotor.velocity.z < -10f);
            Assert.Equal(1, Buff(soldier, "RocketJumpingBuff"));
        }

        [Fact]
        public void Job5_RocketJumperLaunchesHimWithoutHurtingAnyone()
        {
            CharacterBody soldier = Soldier(primary: 2);
            CharacterBody near = Enemy(0f, 0f, 3f);
            Aim(soldier, 0f, -1f, 0f);
            Press(soldier, "primary");
            Wait(0.2f);
            // The blast hurts neither the enemy 3 away nor him, yet it lifts him and gives the
            // buff.
            Assert.Empty(Damage(near));
            Assert.Empty(Damage(soldier));
            Assert.True(soldier.characterMotor.velocity.y > 10f);
            Assert.Equal(1, Buff(soldier, "RocketJumpingBuff"));
        }

        [Fact]
        public void Job6_AirStrikeDeals48_AndSixKillsByItsRocketsAddAMaxStock()
        {
            CharacterBody soldier = Soldier(primary: 3);
            // Six enemies with 40 health stand 10 apart at z 10, from x -25 to 25, so each shot of
            // 48 (4 × 12) kills one.
            CharacterBody[] targets = Enumerable.Range(0, 6).Select(i => Enemy(-25f + 10f * i, 0f, 10f, 40f)).ToArray();
            foreach (CharacterBody target in targets)
            {
                Aim(soldier, target.transform.position.x, 0f, 10f);
                Press(soldier, "primary", 0.1f);
                // Each shot gets 1.6 s to land before the next is fired.
                Wait(1.6f);
            }
            Assert.All(targets, t => Assert.Equal(new[] { 48f }, Damage(t)));
            Assert.All(targets, t => Assert.False(t.healthComponent.alive));
            // Each Air Strike kill adds one BanditSkull stack, and six stacks raise max stock to 5
            // by the next check.
            Assert.Equal(6, Buff(soldier, "BanditSkull"));
            Wait(0.5f);
            Assert.Equal(5, soldier.skillLocator.primary.maxStock);
        }

        [Fact]
        public void AirStrikeRunsIn40PercentOfTheTimeWhileRocketJumping()
        {
            CharacterBody soldier = Soldier(primary: 3);
            Press(soldier, "primary", 0.3f);
            // Without the buff, the Slide machine is still in AirStrike 0.3 s after the press.
            Assert.Equal("AirStrike", soldier.GetComponents<EntityStateMachine>().Single(m => m.customName == "Slide").state.GetType().Name);

            Host.Clear();
            soldier = Soldier(primary: 3);
            soldier.AddBuff(BuffIndexOf("RocketJumpingBuff"));
            Press(soldier, "primary", 0.3f);
            // With rocket jumping, the same state has already handed over to RocketReload within
            // 0.3 s.
            Assert.True(Logged("Soldier Slide: RocketReload"));
        }

        [Fact]
        public void AKillByAnotherAttackWithinTheGracePeriodAfterAnAirStrikeHitGivesASkull_AfterItNone()
        {
            CharacterBody soldier = Soldier(primary: 3);
            CharacterBody target = Enemy(0f, 0f, 8f, 60f);
            Press(soldier, "primary");
            // The air strike leaves the target 12 of its 60 health. The shotgun, held right after,
            // finishes it within the grace period, so the kill still gives a skull.
            Press(soldier, "secondary", 0.8f);
            Assert.False(target.healthComponent.alive);
            Assert.Equal(1, Buff(soldier, "BanditSkull"));

            Host.Clear();
            soldier = Soldier(primary: 3);
            target = Enemy(0f, 0f, 8f, 60f);
            Press(soldier, "primary");
            Wait(1.5f);
            // After 1.5 s the grace period is over, so the shotgun kill gives no skull.
            Press(soldier, "secondary", 0.3f);
            Assert.False(target.healthComponent.alive);
            Assert.Equal(0, Buff(soldier, "BanditSkull"));
        }
    }
}
