/*
 * Fires a standard rocket from the primary weapon, plus two rockets yawed 20 degrees to either
 * side when the body holds the MoreMissile item. Sound and animation play on every instance. The
 * projectiles are spawned once, only by the authority, at 10% of the duration. When the duration
 * ends, the authority moves to RocketReload if primary stock is below its maximum, else to the
 * main state.
 */
using EntityStates;
using R2API.Networking;
using RoR2;
using RoR2.Audio;
using TF2SoldierMod.Modules;
using TF2SoldierMod.SkillStates.TF2Soldier.ReloadStates;
using UnityEngine;

namespace TF2SoldierMod.SkillStates
{
    public class RocketLauncher : BaseSkillState
    {
        /// <summary>
        /// Seconds at attack speed 1. RocketJumper reads this value too, so changing it changes
        /// both.
        /// </summary>
        public static float baseDuration = 0.65f;

        private float duration;
        private float fireTime;
        private bool hasFired;

        private Animator animator;

        public override void OnEnter()
        {
            base.OnEnter();
            this.duration = RocketLauncher.baseDuration / this.attackSpeedStat;
            // Example: at attack speed 2 the duration is 0.325s and the rocket fires at 0.0325s.
            this.fireTime = 0.1f * this.duration;
            characterBody.SetAimTimer(2f);
            animator = GetModelAnimator();
            Helpers.SwapToPrimary(characterBody);
            animator.SetFloat("weaponIndex", 0f);

            Util.PlaySound("RocketSound", gameObject);

            this.PlayAnimation("PrimaryFire, Override", "FirePrimary", "ThrowBomb.playbackRate", this.duration, 0);
        }

        private void Fire()
        {
            if (!this.hasFired)
            {
                // Set before the authority check so no instance calls Fire's body twice.
                this.hasFired = true;

                if (!this.isAuthority) return;
                Ray aimRay = GetAimRay();
                var rotation = Util.QuaternionSafeLookRotation(aimRay.direction);
                Projectiles.FireRocket(Projectiles.rocketPrefab, aimRay.origin, rotation, gameObject);
                if (characterBody.inventory && characterBody.inventory.GetItemCount(RoR2.DLC1Content.Items.MoreMissile) > 0) {
                    Projectiles.FireRocket(Projectiles.icbmRocketPrefab, aimRay.origin, Quaternion.Euler(0, 20f, 0) * rotation, gameObject);
                    Projectiles.FireRocket(Projectiles.icbmRocketPrefab, aimRay.origin, Quaternion.Euler(0, -20f, 0) * rotation, gameObject);
                }
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (this.fixedAge >= this.fireTime)
            {
                this.Fire();
            }

            if (this.fixedAge >= this.duration)
            {
                if (this.isAuthority)
                {
                    // Going straight into RocketReload keeps reloading after shots while stock is
                    // missing, without a key press.
                    if (this.skillLocator.primary.stock < this.skillLocator.primary.maxStock)
                    {
                        this.outer.SetNextState(new RocketReload());
                        return;
                    }
                    this.outer.SetNextStateToMain();
                    return;
                }
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
