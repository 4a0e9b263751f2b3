using System.Linq;
using RoR2;
using StandIn;
using Xunit;

namespace TF2SoldierMod.Tests
{
    public class BannerTests : Game
    {
        private static void Hit(CharacterBody victim, CharacterBody attacker, float damage, DamageType type = DamageType.Generic, bool crit = false) =>
            victim.healthComponent.TakeDamage(new DamageInfo { damage = damage, attacker = attacker.gameObject, damageType = type, crit = crit });

        [Fact]
        public void Job10_TheConcherorWardFollowsHimAndBuffsAlliesWithin30ForFifteenSeconds()
        {
            CharacterBody soldier = Soldier();
            // The near ally at 20 is inside the 30 range from the test name, and the far one at 40
            // is outside it.
            CharacterBody near = Ally(20f, 0f, 0f), far = Ally(40f, 0f, 0f), enemy = Enemy(0f, 0f, 10f, 1000f);
            Press(soldier, "utility");
            Assert.Equal(1, Played("HornUseSound"));
            Wait(2.1f);
            Assert.Equal(1, Played("BannerFlagSound"));
            // The bodies are in the order soldier, near, far, enemy, so only the soldier and the
            // ally in range hold the buff.
            Assert.Equal(new[] { 1, 1, 0, 0 }, new[] { soldier, near, far, enemy }.Select(b => Buff(b, "ConchArmorBuff")));
            Assert.Equal(10.5f, soldier.moveSpeed, 3);
            Assert.Equal(2, Played("SpeedUpSound"));

            soldier.healthComponent.health = 100f;
            Press(soldier, "primary", 0.5f);
            Assert.Equal(72f, Damage(enemy).Single());
            // The expected 114.4 is 100 plus 14.4, a fifth of the 72 dealt.
            Assert.Equal(114.4f, soldier.healthComponent.health, 2);
            Assert.Equal(1, Buff(soldier, "ConchArmorBuff"));

            // By now the ward object is gone, but the soldier still holds the buff until the
            // further three seconds pass.
            Wait(14.6f);
            Assert.DoesNotContain(Engine.LiveObjects, o => o.name.StartsWith("SoldierConchBannerWard"));
            Assert.Equal(1, Buff(soldier, "ConchArmorBuff"));
            Wait(3f);
            Assert.Equal(0, Buff(soldier, "ConchArmorBuff"));
            Assert.Equal(2, Played("SpeedDownSound"));
        }

        [Fact]
        public void Job11_TheBuffBannerRaisesAttackSpeedAndMakesHitsMiniCrits()
        {
            CharacterBody soldier = Soldier(utility: 1);
            CharacterBody enemy = Enemy(0f, 0f, 10f, 1000f);
            Press(soldier, "utility");
            Wait(2.1f);
            Assert.Equal(1.5f, soldier.attackSpeed, 3);
            Press(soldier, "primary");
            Wait(0.3f);
            // 108 is 1.5 times the 72 the primary dealt in the test above.
            Assert.Equal(108f, Damage(enemy).Single());
            Assert.Equal(1, Played("MiniCritSound"));
            Assert.True(Logged("Soldier on-crit effects fired"));
        }

        [Fact]
        public void AMiniCritDoesNotStackOnARealCrit()
        {
            CharacterBody soldier = Soldier();
            CharacterBody enemy = Enemy(0f, 0f, 10f, 1000f);
            soldier.AddBuff(BuffIndexOf("BuffBannerDamageBuff"));
            Hit(enemy, soldier, 10f, crit: true);
            Hit(enemy, soldier, 10f);
            // The crit records 20, twice the 10, with nothing added. The plain hit records 15, 1.5
            // times 10, and gives the only mini-crit sound.
            Assert.Equal(new[] { 20f, 15f }, Damage(enemy));
            Assert.Equal(1, Played("MiniCritSound"));
        }

        [Fact]
        public void Job12_BattalionsBackupGivesArmorAndOneDeathResistPerCooldown()
        {
            CharacterBody soldier = Soldier(utility: 2);
            CharacterBody enemy = Enemy(0f, 0f, 10f);
            Hit(soldier, enemy, 100f, DamageType.SuperBleedOnCrit);
            Assert.Equal(60f, Damage(soldier).Single(), 3);
            soldier.healthComponent.health = 200f;

            Press(soldier, "utility");
            Wait(2.1f);
            Assert.Equal(200f, soldier.armor);
            Hit(soldier, enemy, 300f);
            // 100 fits 300 × 100 / (100 + 200) with the armor of 200.
            Assert.Equal(100f, Damage(soldier).Last(), 3);

            Hit(soldier, enemy, 1000f);
            // The lethal hit leaves 1 health and gives the death-resist buff, so the next lethal
            // hit is survived as well.
            Assert.Equal(1f, soldier.healthComponent.health);
            Assert.Equal(1, Buff(soldier, "BattalionDeathResistBuff"));
            Hit(soldier, enemy, 1000f);
            Assert.True(soldier.healthComponent.alive);
            Wait(7.6f);
            Assert.Equal(0, Buff(soldier, "BattalionDeathResistBuff"));
            Assert.Equal(1, Buff(soldier, "BattalionDeathCooldown"));

            Wait(11f);
            // The armor has run out and the resist is still on cooldown, so a lethal hit now
            // kills.
            Assert.Equal(0, Buff(soldier, "BattalionArmorBuff"));
            Hit(soldier, enemy, 1000f);
            Assert.False(soldier.healthComponent.alive);
        }
    }
}
