/*
 * Covers the three special melee skills. Each test presses special and waits for the swing to land
 * on an enemy 1.5 in front. It then checks the damage amounts read from the log, the buffs and the
 * Soldier's stats. Host.Clear inside a test starts a fresh world for a second case, but the spawn
 * counter keeps running.
 */
using System.Linq;
using RoR2;
using StandIn;
using Xunit;

namespace TF2SoldierMod.Tests
{
    public class MeleeTests : Game
    {
        [Fact]
        public void Job14_TheMarketGardenerHitsInFront_AndCritsFor2500PercentWhileRocketJumping()
        {
            CharacterBody soldier = Soldier();
            // The second enemy stands behind him, to show the swing only hits in front.
            CharacterBody front = Enemy(0f, 0f, 1.5f, 2000f), behind = Enemy(0f, 0f, -1.5f, 2000f);
            Press(soldier, "special");
            Wait(1.2f);
            // 18 is 1.5 times the base damage of 12, and a grounded swing plays no crit sound.
            Assert.Equal(new[] { 18f }, Damage(front));
            Assert.Empty(Damage(behind));
            Assert.Equal((1, 0), (Played("ShovelHitSound"), Played("CritSound")));

            // With the rocket jumping buff the swing crits: 12 × 25 = 300, doubled by the crit to
            // 600, and the crit sound plays once.
            soldier.AddBuff(BuffIndexOf("RocketJumpingBuff"));
            Press(soldier, "special");
            Wait(1.2f);
            Assert.Equal(new[] { 18f, 600f }, Damage(front));
            Assert.True(Logged("took 600 crit"));
            Assert.Equal(1, Played("CritSound"));
        }

        [Fact]
        public void Job15_DisciplinaryActionMotivatesAnAllyAheadAndHim()
        {
            CharacterBody soldier = Soldier(special: 1);
            // near stands 3 ahead and far 10 to the side, so only the ally ahead is reached by the
            // whip.
            CharacterBody enemy = Enemy(0f, 0f, 1.5f, 2000f), near = Ally(0f, 0f, 3f), far = Ally(10f, 0f, 0f);
            // The whip hit removes Slow50 from the near ally, as checked below.
            near.AddTimedBuff(RoR2Content.Buffs.Slow50, 10f);
            Press(soldier, "special");
            Wait(0.6f);
            // 24 is twice the base damage.
            Assert.Equal(new[] { 24f }, Damage(enemy));
            Assert.Equal(new[] { 1, 1, 0 }, new[] { soldier, near, far }.Select(b => Buff(b, "DisciplinaryActionBuff")));
            Assert.Equal(0, Buff(near, "Slow50"));
            Assert.Equal(1, Played("WhipHitPlayerSound"));
            Assert.Equal(1, Buff(soldier, "DisciplinaryActionLeaderBuff"));
            // These are the Soldier's stats while he holds both whip buffs; the two 1.25 factors
            // compound on damage, 12 × 1.25 × 1.25 = 18.75.
            Assert.Equal((10.5f, 1.5f, 31f, 2), (soldier.moveSpeed, soldier.attackSpeed, soldier.crit, soldier.maxJumpCount));
            Assert.Equal(12f * 1.25f * 1.25f, soldier.damage, 3);
            // The buff is gone after 40 s, so it is timed and not permanent.
            Wait(40f);
            Assert.Equal(0, Buff(soldier, "DisciplinaryActionBuff"));
        }

        [Fact]
        public void WithNoAllyInReachNobodyIsMotivated()
        {
            CharacterBody soldier = Soldier(special: 1);
            CharacterBody far = Ally(10f, 0f, 0f);
            Press(soldier, "special");
            Wait(0.6f);
            Assert.Equal(0, Buff(soldier, "DisciplinaryActionBuff") + Buff(far, "DisciplinaryActionBuff"));
            Assert.Equal(0, Played("WhipHitPlayerSound"));
        }

        [Fact]
        public void Job16_TheHalfZatoichiHealsOnHits_HealsMoreAndStealsTheAffixOnAKill_AndDuelsSharedAffixes()
        {
            CharacterBody soldier = Soldier(special: 2);
            CharacterBody enemy = Enemy(0f, 0f, 1.5f, 2000f);
            // Starting below full shows the heal from a hit: 60 damage (5 × 12) raises health from
            // 150 to 160.
            soldier.healthComponent.health = 150f;
            Press(soldier, "special");
            Wait(1.2f);
            Assert.Equal(new[] { 60f }, Damage(enemy));
            Assert.Equal(160f, soldier.healthComponent.health);
            // A hit with the Zatoichi damage type but marked rejected heals nothing, so health
            // stays at 160.
            var rejected = new DamageInfo { damage = 60f, attacker = soldier.gameObject, rejected = true };
            R2API.DamageAPI.AddModdedDamageType(rejected, TF2SoldierPlugin.ZatoichiHit);
            enemy.healthComponent.TakeDamage(rejected);
            Assert.Equal(160f, soldier.healthComponent.health);

            Host.Clear();
            soldier = Soldier(special: 2);
            // 50 health lets one hit kill. The kill heals 90, from 100 to 190, and moves the
            // elite's AffixRed onto him.
            CharacterBody elite = Enemy(0f, 0f, 1.5f, 50f);
            elite.AddBuff(RoR2Content.Buffs.AffixRed);
            soldier.healthComponent.health = 100f;
            Press(soldier, "special");
            Wait(0.3f);
            Assert.False(elite.healthComponent.alive);
            Assert.Equal(190f, soldier.healthComponent.health);
            Assert.Equal(1, Buff(soldier, "AffixRed"));
            // The stolen affix is gone within 90 s.
            Wait(90f);
            Assert.Equal(0, Buff(soldier, "AffixRed"));

            Host.Clear();
            soldier = Soldier(special: 2);
            elite = Enemy(0f, 0f, 1.5f, 2000f);
            elite.AddBuff(RoR2Content.Buffs.AffixRed);
            soldier.AddBuff(RoR2Content.Buffs.AffixRed);
            Press(soldier, "special");
            Wait(0.3f);
            // When both hold the same affix, the hit either logs a 600 crit or kills, and either
            // passes.
            Assert.True(Logged($"{elite.name} took 600 crit") || !elite.healthComponent.alive);
        }

        [Fact]
        public void AHitAtFullHealthBecomesHalfAsBarrier()
        {
            CharacterBody soldier = Soldier(special: 2);
            Enemy(0f, 0f, 1.5f, 2000f);
            // 195 plus a heal of 10 overflows by 5, so health caps at 200 and half the overflow,
            // 2.5, becomes barrier.
            soldier.healthComponent.health = 195f;
            Press(soldier, "special");
            Wait(0.3f);
            Assert.Equal((200f, 2.5f), (soldier.healthComponent.health, soldier.healthComponent.barrier));
        }

        [Fact]
        public void AKillStealsOnlyTheFirstAffix_AndNeverRefreshesOneHeHolds()
        {
            CharacterBody soldier = Soldier(special: 2);
            CharacterBody elite = Enemy(0f, 0f, 1.5f, 50f);
            elite.AddBuff(RoR2Content.Buffs.AffixRed);
            elite.AddBuff(RoR2Content.Buffs.AffixBlue);
            // He already holds AffixRed for 2 s, and the elite's first affix is red, so the kill
            // steals nothing, not even the blue one.
            soldier.AddTimedBuff(RoR2Content.Buffs.AffixRed, 2f);
            Press(soldier, "special");
            Wait(0.3f);
            Assert.False(elite.healthComponent.alive);
            Assert.Equal((1, 0), (Buff(soldier, "AffixRed"), Buff(soldier, "AffixBlue")));
            // His red affix ends 0.3 + 1.7 = 2 s after it was given, which shows the kill did not
            // refresh it.
            Wait(1.7f);
            Assert.Equal(0, Buff(soldier, "AffixRed"));
        }

        [Fact]
        public void LosingAVoidAffixWithoutBearVoidClearsTheBearVoidBuffs()
        {
            CharacterBody soldier = Soldier(special: 2);
            // EliteVoid runs out after 1 s, and without the BearVoid item the ready and cooldown
            // buffs go with it.
            soldier.AddTimedBuff(DLC1Content.Buffs.EliteVoid, 1f);
            soldier.AddBuff(DLC1Content.Buffs.BearVoidReady);
            soldier.AddBuff(DLC1Content.Buffs.BearVoidCooldown);
            Wait(1.1f);
            Assert.Equal(0, Buff(soldier, "BearVoidReady") + Buff(soldier, "BearVoidCooldown"));

            // With the item in his inventory, the ready buff outlives the affix.
            soldier.inventory.GiveItem(DLC1Content.Items.BearVoid, 1);
            soldier.AddTimedBuff(DLC1Content.Buffs.EliteVoid, 1f);
            soldier.AddBuff(DLC1Content.Buffs.BearVoidReady);
            Wait(1.1f);
            Assert.Equal(1, Buff(soldier, "BearVoidReady"));
        }
    }
}
