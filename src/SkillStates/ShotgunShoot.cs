/*
 * Fires one nine-pellet shotgun blast from the secondary weapon with default bullet falloff. Its
 * static recoil, range, force and tracer are also read by ReserveShoot. OnEnter swaps to the
 * secondary weapon and starts a fixed-length animation. FixedUpdate fires once at 20% of the
 * duration: spread bloom, muzzle flash and sound run on every instance, bullets only on the
 * authority. When the duration ends, the authority goes to ShotgunReload if secondary stock is
 * below its maximum, otherwise back to the main state.
 */
using EntityStates;
using R2API;
using RoR2;
using RoR2.Audio;
using TF2SoldierMod.Modules;
using TF2SoldierMod.SkillStates.TF2Soldier.ReloadStates;
using UnityEngine;

namespace TF2SoldierMod.SkillStates
{
    public class ShotgunShoot : BaseSkillState
    {
        public static float damageCoefficient = StaticValues.shotgunDamageCoefficient;
        public static float procCoefficient = 0.5f;
        public static float baseDuration = 0.6f;

        /// <summary>
        /// Shared with ReserveShoot, so changing force, recoil or range changes both weapons.
        /// </summary>
        public static float force = 50f;
        public static float recoil = 3f;
        public static float range = 256f;

        /// <summary>
        /// Loaded once, when the class is initialised, from the game's legacy resources path.
        /// </summary>
        public static GameObject tracerEffectPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/Tracers/TracerGoldGat");

        private float duration;
        private float fireTime;
        private bool hasFired;
        private string muzzleString;

        private Animator animator;

        public override void OnEnter()
        {
            base.OnEnter();
            // Example: at attack speed 1.5 the state lasts 0.4s and fires at 0.08s.
            this.duration = ShotgunShoot.baseDuration / this.attackSpeedStat;
            this.fireTime = 0.2f * this.duration;
            characterBody.SetAimTimer(2f);
            muzzleString = "Muzzle";

            Helpers.SwapToSecondary(characterBody);
            animator = GetModelAnimator();
            animator.SetFloat("weaponIndex", 1f);

            this.PlayAnimation("PrimaryFire, Override", "FireSecondary", "ShootGun.playbackRate", 1.8f, 0);
        }

        private void Fire()
        {
            if (!this.hasFired)
            {
                this.hasFired = true;

                characterBody.AddSpreadBloom(1.5f);

                EffectManager.SimpleMuzzleFlash(EntityStates.Commando.CommandoWeapon.FirePistol2.muzzleEffectPrefab, gameObject, this.muzzleString, false);
                Util.PlaySound("ShotgunShootSound", gameObject);

                if (!this.isAuthority) return;

                Ray aimRay = this.GetAimRay();
                // Recoil is added only on the authority, alongside the bullets.
                this.AddRecoil(-1f * ShotgunShoot.recoil, -2f * ShotgunShoot.recoil, -0.5f * ShotgunShoot.recoil, 0.5f * ShotgunShoot.recoil);
                
                DamageTypeCombo shot = DamageType.Generic;
                shot.damageSource = DamageSource.Secondary;
                // Nine pellets spread up to 2, each dealing damageCoefficient times damageStat
                // before falloff, and all share one crit roll.
                new BulletAttack
                {
                    bulletCount = 9U,
                    aimVector = aimRay.direction,
                    origin = aimRay.origin,
                    damage = ShotgunShoot.damageCoefficient * this.damageStat,
                    damageColorIndex = DamageColorIndex.Default,
                    damageType = shot,
                    falloffModel = BulletAttack.FalloffModel.DefaultBullet,
                    maxDistance = ShotgunShoot.range,
                    force = ShotgunShoot.force,
                    hitMask = LayerIndex.CommonMasks.bullet,
                    minSpread = 0f,
                    maxSpread = 2f,
                    isCrit = this.RollCrit(),
                    owner = base.gameObject,
                    muzzleName = this.muzzleString,
                    smartCollision = false,
                    procChainMask = default(ProcChainMask),
                    procCoefficient = ShotgunShoot.procCoefficient,
                    radius = 0f,
                    sniper = false,
                    stopperMask = LayerIndex.CommonMasks.bullet,
                    weapon = null,
                    tracerEffectPrefab = tracerEffectPrefab,
                    spreadPitchScale = 1f,
                    spreadYawScale = 1f,
                    queryTriggerInteraction = QueryTriggerInteraction.UseGlobal,
                    hitEffectPrefab = EntityStates.Commando.CommandoWeapon.FirePistol2.hitEffectPrefab
                }.Fire();
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (this.fixedAge >= this.fireTime)
            {
                this.Fire();
            }
            if (this.fixedAge >= this.duration && this.isAuthority)
            {
                if (this.skillLocator.secondary.stock < this.skillLocator.secondary.maxStock)
                {
                    this.outer.SetNextState(new ShotgunReload());
                    return;
                }
                this.outer.SetNextStateToMain();
                return;
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
