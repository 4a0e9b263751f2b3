/*
 * Boots the Soldier survivor plugin and reshapes vanilla game behaviour around it through method
 * hooks. Awake registers assets, config, sounds, states, buffs, projectiles, tokens and item
 * displays, reserves four modded damage types, builds the survivor and content pack, then installs
 * every hook once. The hooks apply buff-driven stat changes after stats are recalculated, rewrite
 * each damage event both before and after the original TakeDamage runs (mini-crits, katana
 * executes, death resist, kill grace, bazooka stacking, lifesteal), and trigger the Mantreads
 * stomp on server landings. For player-controlled Soldiers, PreMove replaces the game's velocity
 * handling with ground and air-strafe movement, sharing per-motor state through the info
 * dictionary.
 */
using System;
using BepInEx;
using BepInEx.Logging;
using R2API.Networking;
using R2API.Utils;
using RoR2;
using RoR2.ContentManagement;
using TF2SoldierMod.Components;
using TF2SoldierMod.Modules;
using R2API;
using UnityEngine;
using On;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.Networking;
using TF2SoldierMod.Modules.Survivors;
using EntityStates;
using RoR2.CharacterAI;
using TF2SoldierMod.Modules.Controllers;

namespace TF2SoldierMod
{
    /// <summary>
    /// Each R2API submodule listed is a hard dependency, so BepInEx refuses to load this plugin
    /// unless all of them are present.
    /// </summary>
    [BepInDependency("com.bepis.r2api")]
    [BepInDependency("com.bepis.r2api.networking", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.damagetype", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.prefab", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.language", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency("com.bepis.r2api.sound", BepInDependency.DependencyFlags.HardDependency)]

    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.EveryoneNeedSameModVersion)]


    [BepInPlugin(MODUID, MODNAME, MODVERSION)]
    public class TF2SoldierPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// MODUID, MODNAME and MODVERSION feed the BepInPlugin attribute; together with
        /// NetworkCompatibility, they require all players to run this same version.
        /// </summary>
        public const string MODUID = "com.Rentavo.TF2SoldierMod";
        public const string MODNAME = "TF2SoldierMod";
        public const string MODVERSION = "1.3.5";

        public const string developerPrefix = "SYTAVIO";

        public const string SoldierBodyNameToken = developerPrefix + "_SOLDIERTF2_BODY_NAME";
        /// <summary>
        /// Skill name tokens are compared by appending a suffix to this prefix, for example
        /// TokenPrefix + "SECONDARY_MANNTREADS_NAME", so the prefix must match the tokens the
        /// skills register.
        /// </summary>
        public const string TokenPrefix = developerPrefix + "_SOLDIERTF2_BODY_";

        /// <summary>
        /// Assigned at the start of Awake and never cleared, so it stays null until the plugin has
        /// loaded.
        /// </summary>
        public static TF2SoldierPlugin instance;

        /// <summary>
        /// Also set in Awake; the landing hook reads it with a null-conditional, so it logs nothing
        /// if Awake has not run.
        /// </summary>
        internal static ManualLogSource Log;

        /// <summary>
        /// Reserved once in Awake; attacks tag their DamageInfo with these so the TakeDamage hook
        /// can pick out their hits.
        /// </summary>
        public static DamageAPI.ModdedDamageType ReserveShooterHit;
        public static DamageAPI.ModdedDamageType DeathResistor;
        public static DamageAPI.ModdedDamageType ZatoichiHit;
        public static DamageAPI.ModdedDamageType BazookaHit;

        /// <summary>
        /// Soldier bodies are recognised only by base name token, so any body reusing that token
        /// counts too; a null or destroyed body yields false through Unity's bool conversion.
        /// </summary>
        public static bool IsSoldier(CharacterBody body)
        {
            return body && body.baseNameToken == SoldierBodyNameToken;
        }

        /// <summary>
        /// Checks the slot, its current skill def and the token in order, so an empty slot or
        /// missing def returns false instead of throwing.
        /// </summary>
        public static bool SkillIs(GenericSkill slot, string token)
        {
            return slot && slot.skillDef && slot.skillDef.skillNameToken == token;
        }

        private void Awake()
        {
            instance = this;

            Log = Logger;

            // Modules are set up in sequence before the damage types are reserved and before the
            // survivor is built in Initialize.
            Modules.Assets.Initialize();
            Modules.Config.ReadConfig();
            Modules.Sounds.RegisterNetworkSounds();
            Modules.States.RegisterStates();
            Modules.Buffs.RegisterBuffs();
            Modules.Projectiles.RegisterProjectiles();
            Modules.Banners.RegisterBanners();
            Modules.Tokens.AddTokens();

            Modules.ItemDisplays.PopulateDisplays();

            ReserveShooterHit = DamageAPI.ReserveDamageType();
            DeathResistor = DamageAPI.ReserveDamageType();
            ZatoichiHit = DamageAPI.ReserveDamageType();
            BazookaHit = DamageAPI.ReserveDamageType();

            // The survivor is created after all four damage types are reserved, so they already
            // exist when it is built.
            new Soldier().Initialize();

            new Modules.ContentPacks().Initialize();
            // Item displays are applied in LateSetup only after content packs have been assigned.
            ContentManager.onContentPacksAssigned += LateSetup;

            Hook();

            // These keyword tokens are added in Awake, and the interpolated StaticValues in the
            // later ones are read into the text at that moment.
            LanguageAPI.Add("KEYWORD_MINICRIT", "<style=cKeywordName><style=cIsDamage>Mini Crit</style></style><style=cSub>Deals <style=cIsDamage>1.5x damage.</style><style=cIsUtility> Activates on-crit items.</style>\nDamage is overridden by regular critical strikes.</style>");
            LanguageAPI.Add("KEYWORD_OVERHEAL", "<style=cKeywordName><style=cIsHealing>Overheal</style></style><style=cSub>Healing recieved from this ability is instead <style=cIsHealing>applied as a barrier</style>, if your health is full.</style>");

            LanguageAPI.Add("KEYWORD_PASSIVEONLY", "<style=cKeywordName><style=cIsUtility>Passive Only</style></style><style=cSub>This ability cannot be directly used, and instead provides <style=cIsUtility>passive benefits.</style></style>");
            LanguageAPI.Add("KEYWORD_ROCKETJUMP", "<style=cKeywordName><style=cIsUtility>Rocket Jumping</style></style><style=cSub>The rockets from this ability <style=cIsUtility>push you back</style> when they explode near you.</style>");
            LanguageAPI.Add("KEYWORD_SELFDAMAGE", "<style=cKeywordName><style=cIsHealth>Self Damaging</style></style><style=cSub>The rockets from this ability damage you for up to <style=cIsHealth>35% of your current health</style> when they explode near you. This damage is <style=cIsUtility>non-lethal.</style></style>");
            LanguageAPI.Add("KEYWORD_DEATHRESIST", $"<style=cKeywordName><style=cIsUtility>Death Resist</style></style><style=cSub>Activated when you would have been killed. You <style=cIsUtility>cannot be lowered below 1 health by normal means.</style> Lasts {StaticValues.deathResistDuration} seconds, and has a cooldown of {StaticValues.deathResistCooldownDuration} seconds.</style>");

            LanguageAPI.Add("KEYWORD_LOADING", "<style=cKeywordName><style=cIsUtility>Loading</style></style><style=cSub>Holding the button down loads a rocket. Releasing fires all stored rockets. Attempting to load more than the maximum <style=cIsHealth>damages you</style> and <style=cIsUtility>pushes you backward.</style></style>");

            LanguageAPI.Add("KEYWORD_MOTIVATE", $"<style=cKeywordName><style=cIsUtility>Motivation</style></style><style=cSub>Increases damage by {StaticValues.whipBuffDamageMultiplier}x, attack speed by {50f}%, movement speed by {StaticValues.whipBuffSpeedMultiplier}x, critical strike chance by {StaticValues.whipBuffCritBonus}%, and grants {StaticValues.whipBuffJumpBonus} additional jump.</style>");
            LanguageAPI.Add("KEYWORD_DUELING", $"<style=cKeywordName><style=cIsDamage>Dueling</style></style><style=cSub>Hitting an elite enemy with this ability has a <style=cIsUtility>{20f}% chance to steal their affix for {StaticValues.katanaEliteStealDuration} seconds.</style>\nKilling an elite enemy with this ability <style=cIsUtility>steals their affix 100% of the time.</style>\nHitting an elite enemy sharing an affix with you with this ability <style=cIsDamage>does {StaticValues.katanaDamageMultiplier}x damage and is a guaranteed critical strike</style>, with a <style=cIsDamage>{20f}% chance to execute them.</style></style>");
        }

        /// <summary>
        /// Called when content packs are assigned; it does nothing unless the survivor instance
        /// exists and has both a body prefab and an item display rule set.
        /// </summary>
        private void LateSetup(HG.ReadOnlyArray<ReadOnlyContentPack> contentPacks)
        {
            if (SurvivorBase.instance != null && SurvivorBase.instance.bodyPrefab && SurvivorBase.instance.itemDisplayRuleSet)
            {
                SurvivorBase.instance.SetItemDisplays();
            }
        }
        /// <summary>
        /// Every hook is installed once from Awake; only the auto-jump input hook depends on
        /// config, and its setting is read at this point.
        /// </summary>
        private void Hook()
        {
            On.RoR2.CharacterBody.RecalculateStats += CharacterBody_RecalculateStats;

            On.RoR2.CharacterMotor.OnLanded += CharacterMotor_OnLanded;
            On.RoR2.HealthComponent.TakeDamage += HealthComponent_TakeDamage;
            On.RoR2.CharacterModel.Awake += CharacterModel_Awake;

            On.RoR2.CharacterBody.OnBuffFirstStackGained += CharacterBody_OnBuffFirstStackGained;
            On.RoR2.CharacterBody.OnBuffFinalStackLost += CharacterBody_OnBuffFinalStackLost;

            On.RoR2.GlobalEventManager.OnCharacterHitGroundServer += GlobalEventManager_OnCharacterHitGroundServer;

            // Without this hook nothing in this class sets GroundedJump, so holding jump does not
            // jump again on landing.
            if (Modules.Config.autoJumpEnabled.Value)
            {
                On.EntityStates.GenericCharacterMain.GatherInputs += GenericCharacterMain_GatherInputs;
            }
            On.EntityStates.GenericCharacterMain.ProcessJump += GenericCharacterMain_ProcessJump;
            // PreMove is hooked unconditionally, but the replacement movement only runs for
            // authoritative, player-controlled Soldiers without a parachute.
            On.RoR2.CharacterMotor.PreMove += CharacterMotor_PreMove;
            On.EntityStates.GenericCharacterMain.ApplyJumpVelocity += GenericCharacterMain_ApplyJumpVelocity;
        }

        /// <summary>
        /// Runs the vanilla stat calculation first, then layers buff effects on top; armor bonuses
        /// are added, while most speed and damage bonuses multiply the values already computed.
        /// </summary>
        private void CharacterBody_RecalculateStats(On.RoR2.CharacterBody.orig_RecalculateStats orig, CharacterBody self)
        {
            orig.Invoke(self);

            if (!self) return;

            //concheror
            if (self.HasBuff(Buffs.conchBuff))
            {
                self.moveSpeed *= StaticValues.conchMoveSpeedMultiplier;
            }

            //rocket jump
            if (self.HasBuff(Buffs.rocketJumpingBuff))
            {
                self.armor += StaticValues.rocketJumpingArmor;
            }

            //buff banner
            if (self.HasBuff(Buffs.buffBannerBuff))
            {
                self.attackSpeed *= StaticValues.buffBannerAttackSpeedMultiplier;
            }

            //battalion's backup
            if (self.HasBuff(Buffs.battalionBuff))
            {
                self.armor += StaticValues.battalionsArmorAmount;
            }

            // The whip buff stacks on top of any banner buffs above because each check multiplies
            // or adds onto the running totals.
            if (self.HasBuff(Buffs.whipBuff))
            {
                self.moveSpeed *= StaticValues.whipBuffSpeedMultiplier;
                self.attackSpeed += StaticValues.whipBuffAttackBonus;
                self.crit += StaticValues.whipBuffCritBonus;
                self.maxJumpCount += StaticValues.whipBuffJumpBonus;
                self.damage *= StaticValues.whipBuffDamageMultiplier;
            }

            // Each stack of the whip leader buff adds a fixed damage fraction; for example, a
            // per-ally value of 0.1 with 3 stacks multiplies damage by 1.3.
            int whipHeadCount = self.GetBuffCount(Buffs.whipHeadBuff);

            if (whipHeadCount > 0)
            {
                self.damage *= 1f + StaticValues.whipLeaderDamagePerAlly * whipHeadCount;
            }

            // Applied last, so the parachute multipliers scale damage and attack speed after every
            // other buff here.
            if (self.HasBuff(Buffs.parachuteBuff))
            {
                self.damage *= StaticValues.parachuteDamageMultiplier;
                self.attackSpeed *= StaticValues.parachuteAttackSpeedMultiplier;
            }
        }

        /// <summary>
        /// All four banner-style buffs share the same speed-up and speed-down sounds in the buff
        /// stack hooks.
        /// </summary>
        private static bool IsBannerStyleBuff(BuffDef buffDef)
        {
            return buffDef == Buffs.whipBuff
                || buffDef == Buffs.conchBuff
                || buffDef == Buffs.battalionBuff
                || buffDef == Buffs.buffBannerBuff;
        }

        /// <summary>
        /// Fires only when a buff's first stack is gained, so extra stacks do not replay the sound
        /// or redeploy the parachute.
        /// </summary>
        private void CharacterBody_OnBuffFirstStackGained(On.RoR2.CharacterBody.orig_OnBuffFirstStackGained orig, CharacterBody self, BuffDef buffDef)
        {
            orig.Invoke(self, buffDef);

            if (IsBannerStyleBuff(buffDef))
            {
                Util.PlaySound("SpeedUpSound", self.gameObject);
            }

            // Gaining the parachute buff and losing its last stack are the only points in this
            // class that toggle the parachute visual state.
            if (buffDef == Buffs.parachuteBuff)
            {
                SoldierBodyController.SetParachuteDeployed(self, true);
            }
        }
        /// <summary>
        /// Runs on the client as well as the server; sounds and parachute state happen everywhere,
        /// while buff changes below happen only on the server.
        /// </summary>
        private void CharacterBody_OnBuffFinalStackLost(On.RoR2.CharacterBody.orig_OnBuffFinalStackLost orig, CharacterBody self, BuffDef buffDef)
        {
            orig.Invoke(self, buffDef);

            if (IsBannerStyleBuff(buffDef))
            {
                Util.PlaySound("SpeedDownSound", self.gameObject);
            }

            if (buffDef == Buffs.parachuteBuff)
            {
                SoldierBodyController.SetParachuteDeployed(self, false);
            }

            // Adding timed buffs and setting buff counts are done only where NetworkServer is
            // active, so clients skip the rest.
            if (!NetworkServer.active) return;

            // When the active death resist expires, its cooldown starts, which the TakeDamage hook
            // checks before resisting again.
            if (buffDef == Buffs.deathResistActive)
            {
                self.AddTimedBuff(Buffs.deathResistCooldown, StaticValues.deathResistCooldownDuration);
            }

            // When a Soldier without any BearVoid items loses the void elite buff, both BearVoid
            // buff counts are zeroed so they do not outlast the affix.
            if (IsSoldier(self) && buffDef == DLC1Content.Buffs.EliteVoid && self.inventory && self.inventory.GetItemCount(DLC1Content.Items.BearVoid) == 0)
            {
                self.SetBuffCount(DLC1Content.Buffs.BearVoidReady.buffIndex, 0);
                self.SetBuffCount(DLC1Content.Buffs.BearVoidCooldown.buffIndex, 0);
            }
        }

        /// <summary>
        /// Any character model whose GameObject name contains "SoldierTF2Display" plays the menu
        /// sound when it wakes, such as the display model.
        /// </summary>
        private void CharacterModel_Awake(On.RoR2.CharacterModel.orig_Awake orig, CharacterModel self)
        {
            orig.Invoke(self);
            if (self.gameObject.name.Contains("SoldierTF2Display"))
            {
                Util.PlaySound("MenuNoteSoldier", self.gameObject);
            }
        }
        /// <summary>
        /// Only the motor with effective authority clears the buffs, and only those still present,
        /// to avoid sending needless updates.
        /// </summary>
        private void CharacterMotor_OnLanded(On.RoR2.CharacterMotor.orig_OnLanded orig, CharacterMotor self)
        {
            orig.Invoke(self);

            if (!self.body || !self.hasEffectiveAuthority) return;

            if (self.body.HasBuff(Buffs.rocketJumpingBuff))
            {
                // Passes a stack count of 0 to NetworkingHelpers.ApplyBuff, so landing ends the
                // rocket-jump buff.
                NetworkingHelpers.ApplyBuff(self.body, Buffs.rocketJumpingBuff.buffIndex, 0, -1f);
            }

            if (self.body.HasBuff(Buffs.parachuteBuff))
            {
                NetworkingHelpers.ApplyBuff(self.body, Buffs.parachuteBuff.buffIndex, 0, -1f);
            }
        }

        /// <summary>
        /// Server-side landing hook; it returns early unless the body is a Soldier whose secondary
        /// slot holds the Mantreads skill.
        /// </summary>
        private void GlobalEventManager_OnCharacterHitGroundServer(On.RoR2.GlobalEventManager.orig_OnCharacterHitGroundServer orig, GlobalEventManager self, CharacterBody characterBody, CharacterMotor.HitGroundInfo hitGroundInfo)
        {
            orig.Invoke(self, characterBody, hitGroundInfo);
            if (!IsSoldier(characterBody) || !characterBody.skillLocator || !SkillIs(characterBody.skillLocator.secondary, TokenPrefix + "SECONDARY_MANNTREADS_NAME")) return;

            // Only vertical speed counts, so a fast horizontal slide onto the ground never stomps.
            float speed = Mathf.Abs(hitGroundInfo.velocity.y);
            Log?.LogDebug($"Mantreads landing: speed {speed:F1} m/s (stomp at {StaticValues.manntreadsVelocityThreshold}, max damage at {StaticValues.manntreadsVelocityMaximum})");

            // Landings slower than the threshold do nothing beyond the log line above.
            if (speed < StaticValues.manntreadsVelocityThreshold) return;

            // InverseLerp clamps to 0..1, so any speed past the maximum deals the maximum
            // coefficient; for example, with a threshold of 20 and a maximum of 40, landing at 30
            // gives 0.5 and a coefficient midway between min and max.
            float damageFraction = Mathf.Lerp(StaticValues.manntreadsMinDamageCoefficient, StaticValues.manntreadsMaxDamageCoefficient, Mathf.InverseLerp(StaticValues.manntreadsVelocityThreshold, StaticValues.manntreadsVelocityMaximum, speed));

            var stompDamageType = new DamageTypeCombo { damageType = DamageType.Generic };
            stompDamageType.damageSource = DamageSource.Secondary;

            // The blast always crits, has no falloff or force, never hits the Soldier, and scales
            // from the body's current damage stat.
            BlastAttack.Result result = new BlastAttack
            {
                attacker = characterBody.gameObject,
                inflictor = characterBody.gameObject,
                teamIndex = TeamComponent.GetObjectTeam(characterBody.gameObject),
                position = hitGroundInfo.position,
                procCoefficient = 1.5f,
                radius = Modules.Config.MantreadsStompRadius,
                baseForce = 0f,
                baseDamage = characterBody.damage * damageFraction,
                falloffModel = BlastAttack.FalloffModel.None,
                crit = true,
                damageColorIndex = DamageColorIndex.Default,
                attackerFiltering = AttackerFiltering.NeverHitSelf,
                damageType = stompDamageType
            }.Fire();

            // The boom plays on every stomp, while the squish and shake below play only when the
            // blast hit at least one target.
            Sounds.EmitServer(Sounds.mannTreadBoom, characterBody.gameObject);

            if (result.hitCount > 0)
            {
                Sounds.EmitServer(Sounds.mannTreadSquish, characterBody.gameObject);
                if (Assets.stompShakeEffect)
                {
                    EffectManager.SpawnEffect(Assets.stompShakeEffect, new EffectData { origin = hitGroundInfo.position }, true);
                }
            }
        }

        /// <summary>
        /// Changes to damageInfo before orig affect the damage actually dealt; the checks after
        /// orig read the result, such as rejection or the victim dying.
        /// </summary>
        private void HealthComponent_TakeDamage(On.RoR2.HealthComponent.orig_TakeDamage orig, HealthComponent self, DamageInfo damageInfo)
        {
            // Either body may be null, for example with environmental damage or a missing health
            // component, so later checks test each one before use.
            CharacterBody attackerBody = damageInfo.attacker ? damageInfo.attacker.GetComponent<CharacterBody>() : null;
            CharacterBody victimBody = self ? self.body : null;

            bool forceCrit = false;

            if (attackerBody)
            {
                // Any attacker holding the banner buff gets a mini-crit on hits that are not
                // already crits, so real crits override it.
                if (attackerBody.HasBuff(Buffs.buffBannerBuff) && !damageInfo.crit)
                {
                    forceCrit = true;
                }

                // Requires a Soldier with the Reserve Shooter secondary, an airborne victim and a
                // hit tagged with ReserveShooterHit.
                if (IsSoldier(attackerBody) && attackerBody.skillLocator && SkillIs(attackerBody.skillLocator.secondary, TokenPrefix + "SECONDARY_RESERVE_SHOOTER_NAME") && victimBody && IsAirborne(victimBody))
                {
                    if (DamageAPI.HasModdedDamageType(damageInfo, ReserveShooterHit))
                    {
                        if (!damageInfo.crit) forceCrit = true;

                        // critical stunning
                        if (Util.CheckRoll(StaticValues.reserveShooterStunChance, attackerBody.master))
                        {
                            // The stun roll uses the attacker's master, so the roll is affected by
                            // its luck.
                            damageInfo.damageType |= DamageType.Stun1s;
                        }
                    }
                }

                // A mini-crit multiplies damage and recolours the number; for example, a
                // multiplier of 1.5 turns a 100-damage hit into 150.
                if (forceCrit)
                {
                    damageInfo.damage *= StaticValues.miniCritMultiplier;
                    damageInfo.damageColorIndex = DamageColorIndex.Bleed;

                    Sounds.EmitServer(Sounds.miniCrit, attackerBody.gameObject);
                }

                // Katana hits against an elite that shares at least one elite buff with the
                // attacker either execute or deal boosted crit damage.
                if (victimBody && DamageAPI.HasModdedDamageType(damageInfo, ZatoichiHit))
                {
                    if (victimBody.isElite && attackerBody.master && BuffCatalog.eliteBuffIndices.Any((BuffIndex elite) => { return victimBody.HasBuff(elite) && attackerBody.HasBuff(elite); }))
                    {
                        if (Util.CheckRoll(20f, attackerBody.master.luck))
                        {
                            // Setting damage to full combined health deals enough to drop health
                            // and shield to zero.
                            damageInfo.damage = self.fullCombinedHealth;
                        }
                        else
                        {
                            damageInfo.damage *= StaticValues.katanaDamageMultiplier;
                            damageInfo.crit = true;
                            // With crit now set on damageInfo itself, clearing forceCrit skips the
                            // manual OnCrit call after orig for this hit.
                            forceCrit = false;
                        }
                    }
                }
            }

            if (victimBody)
            {
                // Protection applies while death resist is active, or while the battalion buff is
                // held and the resist is not on cooldown.
                if (victimBody.HasBuff(Buffs.deathResistActive) || (victimBody.HasBuff(Buffs.battalionBuff) && !victimBody.HasBuff(Buffs.deathResistCooldown)))
                {
                    // Hits that are already non-lethal are left alone and are not tagged, so they
                    // can never start death resist.
                    if ((damageInfo.damageType & DamageType.NonLethal) == DamageType.Generic)
                    {
                        damageInfo.damageType |= DamageType.NonLethal;

                        // The DeathResistor tag marks hits that were made non-lethal here, so the
                        // post-damage check can start death resist.
                        DamageAPI.AddModdedDamageType(damageInfo, DeathResistor);
                    }
                }
            }

            // Soldier victims take 40% less from SuperBleedOnCrit damage; for example, 100 becomes
            // 60.
            if (IsSoldier(victimBody) && (damageInfo.damageType & DamageType.SuperBleedOnCrit) == DamageType.SuperBleedOnCrit)
            {
                damageInfo.damage *= 0.6f;
            }

            #region Kill Gracing
            // Kill grace only tracks damage from Soldier attackers, and only when the configured
            // grace period is above zero.
            var grabbedSkullOwner = IsSoldier(attackerBody) ? attackerBody : null;

            KillGracePeriod killGracer = null;

            // The KillGracePeriod component is added to the victim on its first qualifying hit and
            // reused after that.
            if (grabbedSkullOwner && Modules.Config.killGracePeriod.Value > 0f)
            {
                killGracer = self.gameObject.GetComponent<KillGracePeriod>();
                if (!killGracer)
                {
                    killGracer = self.gameObject.AddComponent<KillGracePeriod>();
                }
                
                // Adds DeathMark only for a living victim whose grace component reports a skull
                // for this attacker, and only if the hit is not already DeathMark.
                if (self.alive && (damageInfo.damageType & DamageType.DeathMark) == DamageType.Generic && killGracer.HasSkull(grabbedSkullOwner))
                {
                    damageInfo.damageType |= DamageType.DeathMark;
                }
            }

            #endregion
            // The bonus uses stacks already on the victim, and the debuff is added only after
            // orig, so the first bazooka hit on a fresh target gets no bonus.
            if (victimBody && victimBody.HasBuff(Buffs.bazookaBurstDebuff) && DamageAPI.HasModdedDamageType(damageInfo, BazookaHit))
            {
                int debuffCount = victimBody.GetBuffCount(Buffs.bazookaBurstDebuff);
                // With one stack the multiplier is the initial modifier; with three stacks it is
                // the initial modifier plus twice the subsequent modifier.
                damageInfo.damage *= StaticValues.bazookaBurstInitialModifier + StaticValues.bazookaBurstSubsequentModifier * (debuffCount - 1);
            }
            // The original damage processing runs here with all the edits above applied.
            orig.Invoke(self, damageInfo);

            // Each landed, non-rejected bazooka hit adds a new timed stack, which raises the bonus
            // for the next hit.
            if (victimBody && DamageAPI.HasModdedDamageType(damageInfo, BazookaHit) && !damageInfo.rejected)
            {
                victimBody.AddTimedBuff(Buffs.bazookaBurstDebuff, StaticValues.bazookaBurstDuration);
            }

            // Every Zatoichi hit that is not rejected heals 5% of max health, whether or not the
            // victim is elite.
            if (attackerBody && victimBody && DamageAPI.HasModdedDamageType(damageInfo, ZatoichiHit) && !damageInfo.rejected)
            {
                HealWithOverheal(attackerBody, StaticValues.katanaHealingHitCoefficient);

                // A separate 20% roll steals an affix on ordinary hits; kills steal every time in
                // the block below.
                if (victimBody.isElite && attackerBody.master && Util.CheckRoll(20f, attackerBody.master.luck))
                {
                    StealAffix(victimBody, attackerBody);
                }
            }

            // The kill branch does not check rejection; it relies only on the victim no longer
            // being alive after orig.
            if (attackerBody && victimBody && DamageAPI.HasModdedDamageType(damageInfo, ZatoichiHit) && !self.alive)
            {
                if (victimBody.isElite)
                {
                    StealAffix(victimBody, attackerBody);
                }
                HealWithOverheal(attackerBody, StaticValues.katanaHealingKillCoefficient);
            }

            #region Kill Gracing
            // The grace timer is updated only when the hit landed and the Soldier has a master,
            // adding a timer while the victim lives or triggering effects once it dies.
            if (killGracer && grabbedSkullOwner && grabbedSkullOwner.master && !damageInfo.rejected)
            {
                if (self.alive)
                    killGracer.AddTimer(grabbedSkullOwner, damageInfo.damageType.damageType);
                else
                    killGracer.TriggerEffects(grabbedSkullOwner, victimBody);
            }
            #endregion

            // Any ReserveShooterHit on an airborne victim that is not already marked adds the
            // death mark buff, whether or not the mini-crit path above ran.
            if (victimBody && IsAirborne(victimBody) && DamageAPI.HasModdedDamageType(damageInfo, ReserveShooterHit) && !victimBody.HasBuff(RoR2Content.Buffs.DeathMark) && !damageInfo.rejected)
            {
                victimBody.AddTimedBuff(RoR2Content.Buffs.DeathMark, StaticValues.reserveShooterDeathMarkDuration);
            }

            //concheror
            if (attackerBody && attackerBody.HasBuff(Buffs.conchBuff) && attackerBody.healthComponent && attackerBody.healthComponent != self && !damageInfo.rejected)
            {
                // Lifesteal uses the final damage value after orig and skips hits the attacker
                // deals to itself; for example, 200 damage with a 0.1 fraction heals 20.
                attackerBody.healthComponent.Heal(damageInfo.damage * StaticValues.conchLifestealFraction, default);
            }

            // Mini-crits never set damageInfo.crit, so on-crit item effects are triggered here by
            // hand, and only for hits that were not rejected.
            if (forceCrit && attackerBody && attackerBody.master && !damageInfo.rejected)
            {
                RoR2.GlobalEventManager.instance.OnCrit(attackerBody, damageInfo, attackerBody.master, damageInfo.procCoefficient, damageInfo.procChainMask);
            }

            // Death resist starts when a tagged hit leaves the victim at 1 combined health or less
            // while the resist is not already active.
            if (victimBody && self.combinedHealth <= 1f && DamageAPI.HasModdedDamageType(damageInfo, DeathResistor) && !victimBody.HasBuff(Buffs.deathResistActive))
            {
                // While the cooldown buff is present, the tagged hit was still non-lethal, but no
                // new resist starts.
                if (!victimBody.HasBuff(Buffs.deathResistCooldown))
                {
                    victimBody.AddTimedBuff(Buffs.deathResistActive, StaticValues.deathResistDuration);
                }
            }
        }

        /// <summary>
        /// Flying bodies count as airborne even without a motor; other bodies are airborne only
        /// when their motor is not grounded.
        /// </summary>
        private static bool IsAirborne(CharacterBody body)
        {
            return body.isFlying || (body.characterMotor && !body.characterMotor.isGrounded);
        }

        /// <summary>
        /// Heals a fraction of full health and turns any part that would overfill health into
        /// barrier.
        /// </summary>
        private static void HealWithOverheal(CharacterBody body, float fraction)
        {
            if (!body || !body.healthComponent) return;

            HealthComponent hc = body.healthComponent;
            float missingHealth = hc.fullHealth - hc.health;
            float healAmount = hc.fullHealth * fraction;
            // For example, with 200 full health, 190 current health and a fraction of 0.05: the
            // heal is 10, the missing health is 10, and no barrier is added; at full health, all
            // 10 becomes barrier before efficiency scaling.
            float barrierAmount = Mathf.Clamp(healAmount - missingHealth, 0f, hc.fullHealth);

            hc.Heal(healAmount, default);

            if (barrierAmount > 0f)
            {
                // Barrier is added through the authority method, so it only takes effect where
                // this body has authority.
                hc.AddBarrierAuthority(barrierAmount * StaticValues.katanaOverhealEfficiency);
            }
        }

        /// <summary>
        /// Copies the victim's first elite buff in catalog order as a timed buff; a thief that
        /// already has that affix gets nothing and does not get its timer extended.
        /// </summary>
        private static void StealAffix(CharacterBody victim, CharacterBody thief)
        {
            foreach (BuffIndex elite in BuffCatalog.eliteBuffIndices)
            {
                if (victim.HasBuff(elite))
                {
                    if (!thief.HasBuff(elite))
                        thief.AddTimedBuff(elite, StaticValues.katanaEliteStealDuration);
                    return; // i only want the first buff i can find so that it doesnt apply multiple affixes if they somehow had MORE than one elite affix
                }
            }
        }

        /// <summary>
        /// Per-motor movement state keyed by CharacterMotor instance; destroyed motors are pruned
        /// lazily in GetInfo.
        /// </summary>
        private readonly Dictionary<CharacterMotor, SoldierMintTeaInfo> info = new();

        /// <summary>
        /// Records each frame whether jump is held, so a grounded Soldier keeps jumping while the
        /// button stays down.
        /// </summary>
        private void GenericCharacterMain_GatherInputs(On.EntityStates.GenericCharacterMain.orig_GatherInputs orig, GenericCharacterMain self)
        {
            orig.Invoke(self);
            if (IsSoldier(self.characterBody))
            {
                if (self.hasInputBank && self.inputBank)
                {
                    var motor = self.characterMotor;
                    if (motor)
                    {
                        // GetInfo creates the entry on first use, so this also registers the
                        // motor.
                        GetInfo(motor).GroundedJump = self.inputBank.jump.down;
                    }
                }
            }
        }
        /// <summary>
        /// Runs before orig so the forced jump input is seen by the vanilla jump logic on the same
        /// frame.
        /// </summary>
        private void GenericCharacterMain_ProcessJump(On.EntityStates.GenericCharacterMain.orig_ProcessJump orig, GenericCharacterMain self)
        {
            var motor = self.characterMotor;
            if (motor && motor.isGrounded && IsSoldier(self.characterBody))
            {
                SoldierMintTeaInfo motorInfo = GetInfo(motor);
                if (motorInfo != null && motorInfo.GroundedJump)
                {
                    self.jumpInputReceived = true;
                }
            }
            // The original ProcessJump runs for every body, not only Soldiers.
            orig.Invoke(self);
        }
        /// <summary>
        /// Snapshots velocity before vanilla PreMove; for qualifying Soldiers, the vanilla velocity
        /// result is discarded and replaced by this class's movement.
        /// </summary>
        private void CharacterMotor_PreMove(On.RoR2.CharacterMotor.orig_PreMove orig, CharacterMotor self, float deltaTime)
        {
            Vector3 velocity = self.velocity;
            orig.Invoke(self, deltaTime);

            // Parachuting Soldiers keep the vanilla movement result, as do AI-controlled ones and
            // non-authoritative copies.
            if (self.hasEffectiveAuthority
                && self.body
                && self.body.isPlayerControlled
                && IsSoldier(self.body)
                && !self.body.HasBuff(Buffs.parachuteBuff))
            {
                // Restoring the pre-move velocity undoes vanilla acceleration so only
                // PreMovementHandler changes velocity this frame.
                self.velocity = velocity;
                PreMovementHandler(self, deltaTime);
            }
        }
        /// <summary>
        /// After the vanilla jump sets velocity, the larger horizontal speed of before and after is
        /// kept, so a Soldier's jump never slows horizontal movement; vaults are left unchanged.
        /// </summary>
        private void GenericCharacterMain_ApplyJumpVelocity(On.EntityStates.GenericCharacterMain.orig_ApplyJumpVelocity orig, CharacterMotor characterMotor, CharacterBody characterBody, float horizontalBonus, float verticalBonus, bool vault)
        {
            Vector3 beforeVelocity = characterMotor.velocity;
            orig.Invoke(characterMotor, characterBody, horizontalBonus, verticalBonus, vault);

            if (vault || !IsSoldier(characterBody)) return;

            Vector3 afterVelocity = characterMotor.velocity;
            Vector3 horizontalBefore = new(beforeVelocity.x, 0f, beforeVelocity.z);
            Vector3 horizontalAfter = new(afterVelocity.x, 0f, afterVelocity.z);

            // Comparing squared magnitudes picks the faster horizontal vector; for example, 12 m/s
            // before and 8 m/s after keeps the 12 m/s vector along with the new vertical speed.
            Vector3 preserved = horizontalBefore.sqrMagnitude > horizontalAfter.sqrMagnitude ? horizontalBefore : horizontalAfter;

            characterMotor.velocity = new(preserved.x, afterVelocity.y, preserved.z);
        }

        /// <summary>
        /// Chooses air or ground acceleration, then applies gravity, and finally records whether
        /// this frame was airborne for the next call.
        /// </summary>
        private void PreMovementHandler(CharacterMotor self, float deltaTime)
        {
            var info = GetInfo(self);

            // The frame after being airborne still uses air movement even if grounded, so speed
            // carried into a landing is not cut by ground friction on that first frame.
            if (!self.isGrounded || info.LeniencyFrame)
            {
                AirMovementHandler(self, 3f, 30f);
            }
            else
            {
                GroundMovement(self, deltaTime);
            }

            // gravity is applied after pre-move movement handling. this lets the frame that
            // lands cancel gravity before baseline acceleration moves us downward through the floor,
            // avoiding the current floor snap/spring behavior.
            if (self.useGravity)
            {
                self.velocity.y += Physics.gravity.y * deltaTime;

                if (self.isGrounded)
                {
                    self.velocity.y = Mathf.Max(self.velocity.y, 0f);
                }
            }

            // Storing the airborne state here is what makes the next frame a leniency frame.
            info.LeniencyFrame = !self.isGrounded;
        }
        /// <summary>
        /// Adds speed along the input direction only up to the capped wish speed, measured along
        /// that direction, which lets strafing perpendicular to travel add speed each frame.
        /// </summary>
        private void AirMovementHandler(CharacterMotor characterMotor, float maximumWishSpeed, float airAcceleration)
        {
            Vector3 moveDirection = characterMotor.moveDirection;
            // With no meaningful input the wish speed is 0, so addSpeed is at most 0 and the
            // method returns without changing velocity.
            float wishSpeed = moveDirection.sqrMagnitude > 0.0001f ? characterMotor.walkSpeed : 0f;

            // Quake clamps the incoming wish speed before the dot-product test
            if (wishSpeed > maximumWishSpeed)
            {
                wishSpeed = maximumWishSpeed;
            }

            // Quake's AirAccelerate treats this ourmove as "moveDirection * speed" and requires moveDirection to be normalized every frame
            Vector3 velocity = characterMotor.velocity;
            velocity.y = 0f;

            // For example, moving at 10 m/s straight along the input gives 10 and no speed is
            // added, while input at right angles to travel gives 0 and up to the full wish speed
            // is added.
            float currentSpeed = Vector3.Dot(velocity, moveDirection.normalized);

            // Quake AirAccelerate: 
            // addspeed = wishspd - currentspeed
            // if (addspeed <= 0) return
            float addSpeed = wishSpeed - currentSpeed;
            if (addSpeed <= 0f)
            {
                return;
            }

            // With the values PreMovementHandler passes (3 and 30), this is 90 before capping, so
            // in practice the addition is limited by addSpeed rather than by acceleration;
            // deltaTime is not applied.
            float accelerationSpeed = airAcceleration * wishSpeed;
            if (accelerationSpeed > addSpeed)
            {
                accelerationSpeed = addSpeed;
            }

            // The addition is along the normalized input direction and can include a vertical part
            // if the input has one.
            characterMotor.velocity += moveDirection.normalized * accelerationSpeed;
        }

        /// <summary>
        /// Moves velocity straight toward the input direction times walk speed, changing it by at
        /// most acceleration times deltaTime per frame; for example, 80 acceleration over 0.02 s
        /// changes it by at most 1.6.
        /// </summary>
        private void GroundMovement(CharacterMotor self, float deltaTime)
        {
            float acceleration = self.acceleration;
            Vector3 wishDirection = self.moveDirection;

            if (!self.isFlying)
            {
                wishDirection.y = 0f;
            }

            CharacterBody body = self.body;
            if (body && body.isSprinting && 0f < wishDirection.magnitude && wishDirection.magnitude < 1f)
            {
                // While sprinting, partial stick input is stretched to full length so sprint
                // always targets full walk speed.
                wishDirection /= wishDirection.magnitude;
            }

            Vector3 targetVelocity = wishDirection * self.walkSpeed;
            if (!self.isFlying)
            {
                // Vertical velocity is passed through unchanged when not flying, so ground
                // movement leaves gravity and jumps to other code.
                targetVelocity.y = self.velocity.y;
            }

            // moved towards is used here instead of lerp to make JUST. AAAA JUST. GO TO THE PLACE.
            self.velocity = Vector3.MoveTowards(self.velocity, targetVelocity, acceleration * deltaTime);
        }

        /// <summary>
        /// Returns null only for a null or destroyed motor; otherwise it returns the cached entry
        /// or creates one with LeniencyFrame cleared.
        /// </summary>
        private SoldierMintTeaInfo GetInfo(CharacterMotor characterMotor)
        {
            if (!characterMotor) return null;

            if (info.TryGetValue(characterMotor, out var value)) return value;

            // Once more than 64 entries exist, entries whose motors Unity reports as destroyed are
            // removed before a new one is added.
            if (info.Count > 64)
            {
                // Keys are copied to a list first because removing from the dictionary while
                // enumerating its Keys would throw.
                foreach (var key in info.Keys.Where(k => !k).ToList())
                    info.Remove(key);
            }

            return info[characterMotor] = new SoldierMintTeaInfo { Motor = characterMotor, LeniencyFrame = false };
        }
    }
}
