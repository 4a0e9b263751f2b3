/*
 * Checks which weapon children of the Soldier's model are active, and which materials its
 * renderers use, as the loadout, the skill in use and the skin change. ShownGear keeps the order
 * of the gear list, so every expected array must follow that order.
 */
using System.Linq;
using RoR2;
using StandIn;
using TF2SoldierMod.Modules;
using Xunit;

namespace TF2SoldierMod.Tests
{
    public class GearTests : Game
    {
        private static readonly string[] gear = { "RocketLauncher", "BeggarsBazooka", "RocketJumper", "AirStrike", "Shotgun", "ReserveShooter",
            "ConcherorHorn", "BuffHorn", "BattalionHorn", "BaseJumper", "ConcherorPack", "BattalionPack", "BuffPack", "MarketGardener", "Whip", "Zatoichi" };

        private static string[] ShownGear(CharacterBody body) => gear.Where(child => Shown(body, child)).ToArray();

        private static string Material(CharacterBody body, string child) =>
            body.modelLocator.modelTransform.GetComponent<ChildLocator>().FindChild(child).GetComponent<UnityEngine.Renderer>().sharedMaterial.name;

        [Fact]
        public void Job18_TheModelShowsThePackAndPrimaryOfTheLoadout_EachSkillItsWeapon_AndTheSkinsMaterial()
        {
            CharacterBody soldier = Soldier();
            // One short step lets the model apply the loadout before it is read.
            Wait(0.02f);
            Assert.Equal(new[] { "RocketLauncher", "ConcherorPack" }, ShownGear(soldier));
            Assert.Equal("soldier_red_full", Material(soldier, "soldier_model"));

            // While the shotgun skill runs, the launcher is hidden and the shotgun shown, and the
            // pack stays.
            Press(soldier, "secondary", 0.2f);
            Assert.Equal(new[] { "Shotgun", "ConcherorPack" }, ShownGear(soldier));
            Wait(1f);
            Press(soldier, "utility", 0.1f);
            Assert.Equal(new[] { "ConcherorHorn", "ConcherorPack" }, ShownGear(soldier));
            // Once the horn's use is over, the model returns to the primary weapon.
            Wait(2.1f);
            Assert.Equal(new[] { "RocketLauncher", "ConcherorPack" }, ShownGear(soldier));

            Host.Clear();
            // Variant 3 is Air Strike for the primary and B.A.S.E. Jumper for the utility, and
            // skin 1 is BLU, which changes the body material while the launcher child's material
            // reads the same.
            soldier = Soldier(primary: 3, utility: 3, skin: 1);
            Wait(0.02f);
            Assert.Equal(new[] { "AirStrike", "BaseJumper" }, ShownGear(soldier));
            Assert.Equal("soldier_blu_full", Material(soldier, "soldier_model"));
            Assert.Equal("w_rocketlauncher01", Material(soldier, "RocketLauncherModel"));
        }

        [Fact]
        public void ALoadoutChangeShowsTheNewGearWithinHalfASecond()
        {
            CharacterBody soldier = Soldier();
            Wait(0.1f);
            // Swaps the primary on a live body; the check shows the model follows within 0.5 s
            // without a respawn.
            soldier.skillLocator.primary.SetBaseSkill(soldier.skillLocator.primary.skillFamily.variants[3].skillDef);
            Wait(0.5f);
            Assert.Equal(new[] { "AirStrike", "ConcherorPack" }, ShownGear(soldier));
        }

        [Fact]
        public void Job19_AfterContentIsAssignedTheItemDisplayRulesAreSetAndGenerated()
        {
            // The rule set has no key-asset groups but does have runtime groups, and the display
            // prefab table is keyed by lower-case names.
            ItemDisplayRuleSet rules = Survivor.bodyPrefab.GetComponent<ModelLocator>().modelTransform.GetComponent<CharacterModel>().itemDisplayRuleSet;
            Assert.Empty(rules.keyAssetRuleGroups);
            Assert.NotNull(rules.runtimeRuleGroups);
            Assert.Contains("displaymoremissile", ItemDisplays.itemDisplayPrefabs.Keys);
        }
    }
}
