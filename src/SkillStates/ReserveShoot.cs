/*
 * Fires one nine-pellet shot from the secondary weapon that also carries the ReserveShooterHit
 * modded damage type. It borrows recoil, range, force and tracer from ShotgunShoot, but has no
 * distance falloff and a tighter spread. OnEnter swaps to the secondary weapon and starts the
 * animation. FixedUpdate fires once at 20% of the duration: sound, spread bloom and muzzle flash
 * run on every instance, the bullets only on the authority. When the duration ends, the authority
 * goes to ShotgunReload if secondary stock is below its maximum, otherwise to the main state.
 */
using EntityStates;
using R2API;
using R2API.Networking;
using RoR2;
using RoR2.Audio;
using TF2SoldierMod.Modules;
using TF2SoldierMod.SkillStates.TF2Soldier.ReloadStates;
using UnityEngine;

namespace TF2SoldierMod.SkillStates
{
    public class ReserveShoot : BaseSkillState
    {
        /// <summary>
        /// Read from StaticValues once, when the class is first initialised.
        /// </summary>
        public static float damageCoefficient = StaticValues.reserveShooterDamageCoefficient;
        public static float procCoefficient = 0.5f;
        public static float baseDuration = 0.6f;

        private float duration;
        private float fireTime;
        private bool hasFired;
        private string muzzleString;

        private Animator animator;

        public override void OnEnter()
        {
            base.OnEnter();
            // Example: at attack speed 1 the state lasts 0.6s and fires at 0.12s; at attack speed
            // 2 it lasts 0.3s and fires at 0.06s.
            this.duration = ReserveShoot.baseDuration / this.attackSpeedStat;
            this.fireTime = 0.2f * this.duration;
            characterBody.SetAimTimer(2f);
            muzzleString = "Muzzle";

            Helpers.SwapToSecondary(characterBody);
            animator = GetModelAnimator();
            animator.SetFloat("weaponIndex", 1f);

            // The animation gets a fixed length of 1.8, independent of attack speed.
            this.PlayAnimation("PrimaryFire, Override", "FireSecondary", "ShootGun.playbackRate", 1.8f, 0);
        }

        private void Fire()
        {
            if (!this.hasFired)
            {
                // Set before the authority check so every instance runs the effects exactly once.
                this.hasFired = true;

                characterBody.AddSpreadBloom(1.5f);

                EffectManager.SimpleMuzzleFlash(EntityStates.Commando.CommandoWeapon.FirePistol2.muzzleEffectPrefab, gameObject, this.muzzleString, false);
                Util.PlaySound("ReserveShooterShootSound", gameObject);

                if (!this.isAuthority) return;

                Ray aimRay = this.GetAimRay();
                // Recoil comes from ShotgunShoot.recoil, so both shotguns kick the same.
                this.AddRecoil(-1f * ShotgunShoot.recoil, -2f * ShotgunShoot.recoil, -0.5f * ShotgunShoot.recoil, 0.5f * ShotgunShoot.recoil);

                // The Secondary damage source tags the hit as coming from the secondary skill.
                DamageTypeCombo shot = DamageType.Generic;
                shot.damageSource = DamageSource.Secondary;
                // Each of the nine pellets deals the full damageCoefficient times damageStat, and
                // all share one crit roll.
                BulletAttack bulletAttack = new BulletAttack
                {
                    bulletCount = 9U,
                    aimVector = aimRay.direction,
                    origin = aimRay.origin,
                    damage = ReserveShoot.damageCoefficient * this.damageStat,
                    damageColorIndex = DamageColorIndex.Default,
                    damageType = shot,
                    falloffModel = BulletAttack.FalloffModel.None,
                    maxDistance = ShotgunShoot.range,
                    force = ShotgunShoot.force,
                    hitMask = LayerIndex.CommonMasks.bullet,
                    minSpread = 0f,
                    maxSpread = 0.8f,
                    isCrit = this.RollCrit(),
                    owner = base.gameObject,
                    muzzleName = this.muzzleString,
                    smartCollision = false,
                    procChainMask = default(ProcChainMask),
                    procCoefficient = ReserveShoot.procCoefficient,
                    radius = 0f,
                    sniper = false,
                    stopperMask = LayerIndex.CommonMasks.bullet,
                    weapon = null,
                    tracerEffectPrefab = ShotgunShoot.tracerEffectPrefab,
                    spreadPitchScale = 1f,
                    spreadYawScale = 1f,
                    queryTriggerInteraction = QueryTriggerInteraction.UseGlobal,
                    hitEffectPrefab = EntityStates.Commando.CommandoWeapon.FirePistol2.hitEffectPrefab
                };
                // The modded damage type is added before Fire so the pellet hits carry it.
                bulletAttack.AddModdedDamageType(TF2SoldierPlugin.ReserveShooterHit);
                bulletAttack.Fire();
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
