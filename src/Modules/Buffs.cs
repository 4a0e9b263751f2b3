/*
 * Creates the mod's BuffDefs and records each one in buffDefs for registration elsewhere. The
 * icons come from two base-game buffs, loaded synchronously through Addressables, and from sprites
 * in Assets.mainAssetBundle. Because of those sprites, Assets.Initialize has to run before
 * RegisterBuffs, and Banners.RegisterBanners has to run after it.
 */
using RoR2;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace TF2SoldierMod.Modules
{
    public static class Buffs
    {
        internal static BuffDef rocketJumpingBuff;
        internal static BuffDef conchBuff;
        internal static BuffDef buffBannerBuff;
        internal static BuffDef battalionBuff;
        internal static BuffDef deathResistActive;
        internal static BuffDef deathResistCooldown;
        internal static BuffDef parachuteBuff;
        internal static BuffDef whipBuff;
        internal static BuffDef whipHeadBuff;
        internal static BuffDef bazookaLoadBuff;
        internal static BuffDef bazookaBurstDebuff;
        internal static List<BuffDef> buffDefs = new List<BuffDef>();

        internal static void RegisterBuffs()
        {
            // WaitForCompletion blocks until each Addressables load has finished, so both icons
            // are ready before any buff is created.
            Sprite artificerArmorIcon = Addressables.LoadAssetAsync<BuffDef>("RoR2/Junk/Common/bdBodyArmor.asset").WaitForCompletion().iconSprite;
            Sprite whipBuffIcon = Addressables.LoadAssetAsync<BuffDef>("RoR2/Base/SprintOutOfCombat/bdWhipBoost.asset").WaitForCompletion().iconSprite;

            rocketJumpingBuff = AddNewBuff("RocketJumpingBuff", artificerArmorIcon, Color.gray, false, false);
            conchBuff = AddNewBuff("ConchArmorBuff", Assets.mainAssetBundle.LoadAsset<Sprite>("texConchBuffIcon"), Color.white, false, false);
            buffBannerBuff = AddNewBuff("BuffBannerDamageBuff", Assets.mainAssetBundle.LoadAsset<Sprite>("texCritBuffIcon"), Color.white, false, false);
            battalionBuff = AddNewBuff("BattalionArmorBuff", Assets.mainAssetBundle.LoadAsset<Sprite>("texBattalionBuffIcon"), Color.white, false, false);
            deathResistActive  = AddNewBuff("BattalionDeathResistBuff", Assets.mainAssetBundle.LoadAsset<Sprite>("texResistDeathBuffIcon"), Color.magenta, false, false);
            // This is the only buff created with isCooldown set, and it is also the one marked as
            // a debuff.
            deathResistCooldown  = AddNewBuff("BattalionDeathCooldown", Assets.mainAssetBundle.LoadAsset<Sprite>("texResistDeathBuffIcon"), Color.white, false, true, true);
            parachuteBuff  = AddNewBuff("ParachuteBuff", Assets.mainAssetBundle.LoadAsset<Sprite>("texBaseJumperBuffIcon"), Color.white, false, false);
            whipBuff  = AddNewBuff("DisciplinaryActionBuff", whipBuffIcon, Color.red, false, false);
            // The leader buff stacks, while the plain whip buff above does not.
            whipHeadBuff  = AddNewBuff("DisciplinaryActionLeaderBuff", whipBuffIcon, Color.magenta, true, false);
            bazookaLoadBuff  = AddNewBuff("BazookaRocketsLoadedBuff", Assets.mainAssetBundle.LoadAsset<Sprite>("texSoldierBazookaBuffIcon"), Color.white, true, false);
            bazookaBurstDebuff = AddNewBuff("BazookaBurstDebuff", Assets.mainAssetBundle.LoadAsset<Sprite>("texSoldierBazookaBuffIcon"), Color.black, true, false);
        }

        /// <summary>
        /// Builds a BuffDef with no elite link and appends it to buffDefs. Calling it twice with
        /// the same name creates two separate entries.
        /// </summary>
        internal static BuffDef AddNewBuff(string buffName, Sprite buffIcon, Color buffColor, bool canStack, bool isDebuff, bool isCooldown = false)
        {
            BuffDef buffDef = ScriptableObject.CreateInstance<BuffDef>();
            buffDef.name = buffName;
            buffDef.buffColor = buffColor;
            buffDef.canStack = canStack;
            buffDef.isDebuff = isDebuff;
            buffDef.eliteDef = null;
            buffDef.iconSprite = buffIcon;
            buffDef.isCooldown = isCooldown;

            buffDefs.Add(buffDef);

            return buffDef;
        }
    }
}
