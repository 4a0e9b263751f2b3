/*
 * Checks what the plugin registers on load: the survivor's tokens and base stats, the names of
 * each skill family's variants in order, the two skins, the number of each kind of content in its
 * pack, and the menu sound played by the display prefab.
 */
using System.Linq;
using RoR2;
using RoR2.ContentManagement;
using StandIn;
using UnityEngine;
using Xunit;

namespace TF2SoldierMod.Tests
{
    public class LoadTests : Game
    {
        private static string Text(string token) => Language.GetString(token);

        [Fact]
        public void Job1_PluginRegistersTheSoldierThroughItsContentPack()
        {
            CharacterBody body = Survivor.bodyPrefab.GetComponent<CharacterBody>();
            Assert.Equal("Soldier", Text(Survivor.displayNameToken));
            Assert.Equal("The Explosive Jumper", Text(body.subtitleNameToken));
            // These are base health, health per level, base damage and regen; the other tests
            // derive their damage numbers from the base damage of 12.
            Assert.Equal((200f, 33f, 12f, 1.5f), (body.baseMaxHealth, body.levelMaxHealth, body.baseDamage, body.baseRegen));
            Assert.Equal("Where Eagles Dare", body.skillLocator.passiveSkill.skillNameToken);

            string[] Names(GenericSkill slot) => slot.skillFamily.variants.Select(v => Text(v.skillDef.skillNameToken)).ToArray();
            Assert.Equal(new[] { "Rocket Launcher", "Beggar's Bazooka", "Rocket Jumper", "Air Strike" }, Names(body.skillLocator.primary));
            Assert.Equal(new[] { "Shotgun", "Reserve Shooter", "Mantreads" }, Names(body.skillLocator.secondary));
            Assert.Equal(new[] { "Concheror", "Buff Banner", "Battalion's Backup", "B.A.S.E. Jumper" }, Names(body.skillLocator.utility));
            Assert.Equal(new[] { "Market Gardener", "Disciplinary Action", "Half Zatoichi" }, Names(body.skillLocator.special));
            ModelSkinController skins = body.modelLocator.modelTransform.GetComponent<ModelSkinController>();
            Assert.Equal(new[] { "RED", "BLU" }, skins.skins.Select(s => Text(s.nameToken)));

            ContentPack pack = ContentManager.allLoadedContentPacks.Single(p => p.identifier == "com.Rentavo.TF2SoldierMod").contentPack;
            // The 14 skill defs match the 4 + 3 + 4 + 3 variants listed above.
            Assert.Equal(new[] { 11, 7, 19, 14, 8, 4 }, new[] { pack.buffDefs.Length, pack.projectilePrefabs.Length, pack.entityStateTypes.Length,
                pack.skillDefs.Length, pack.networkSoundEventDefs.Length, pack.effectDefs.Length });
            Assert.Contains("Mini Crit", Text("KEYWORD_MINICRIT"));

            // Spawning the display prefab plays its menu sound exactly once.
            Object.Instantiate(Survivor.displayPrefab, Vector3.zero, Quaternion.identity);
            Assert.Equal(1, Played("MenuNoteSoldier"));
        }
    }
}
