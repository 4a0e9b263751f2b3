/*
 * Fires one rocket-jumper rocket from the primary weapon, timed like RocketLauncher and sharing
 * its base duration. Sound and animation run on every instance. The projectile is spawned once,
 * only by the authority, at 10% of the duration. When the duration ends, the authority moves to
 * RocketReload if primary stock is below its maximum, else to the main state. No extra rockets are
 * fired for the MoreMissile item here.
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
    public class RocketJumper : BaseSkillState
    {
        private float duration;
        private float fireTime;
        private bool hasFired;

        private Animator animator;

        public override void OnEnter()
        {
            base.OnEnter();
            // Example: at attack speed 1 the state lasts 0.65s and fires at 0.065s.
            duration = RocketLauncher.baseDuration / this.attackSpeedStat;
            this.fireTime = 0.1f * duration;
            characterBody.SetAimTimer(2f);
            animator = GetModelAnimator();
            Helpers.SwapToPrimary(characterBody);
            animator.SetFloat("weaponIndex", 0f);

            Util.PlaySound("RocketJumperLaunchSound", gameObject);

            PlayAnimation("PrimaryFire, Override", "FirePrimary", "ThrowBomb.playbackRate", duration, 0);
        }

        private void Fire()
        {
            if (!hasFired)
            {
                // Set first so a non-authority instance does not retry Fire each tick.
                hasFired = true;

                if (!this.isAuthority) return;
                Ray aimRay = GetAimRay();
                var rotation = Util.QuaternionSafeLookRotation(aimRay.direction);
                Projectiles.FireRocket(Projectiles.rocketJumperPrefab, aimRay.origin, rotation, gameObject);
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
                    // Chaining into RocketReload means the reload follows the shot with no further
                    // input.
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
