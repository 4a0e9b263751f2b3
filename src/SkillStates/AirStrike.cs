/*
 * Fires one Air Strike rocket from the primary weapon, plus two angled rockets when the body holds
 * the MoreMissile item. OnEnter sets the timing and plays the sound and animation on every
 * instance. FixedUpdate calls Fire once fixedAge passes fireTime, and only the authority spawns
 * projectiles. When the duration runs out, the authority moves to RocketReload if primary stock is
 * below its maximum, otherwise back to the main state. All timing shortens while the
 * rocket-jumping buff is active.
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
    public class AirStrike : BaseSkillState
    {
        /// <summary>
        /// Seconds at attack speed 1; OnEnter divides it by attack speed.
        /// </summary>
        public static float baseDuration = 0.65f;

        private float duration;
        private float fireTime;
        private bool hasFired;

        private Animator animator;

        public override void OnEnter()
        {
            base.OnEnter();
            // Example: at attack speed 1 the duration is 0.65s. With the rocket-jumping buff it
            // becomes 0.26s, and fireTime (10%) is 0.026s.
            duration = baseDuration / this.attackSpeedStat;
            if (HasBuff(Modules.Buffs.rocketJumpingBuff))
            {
                duration *= 0.4f;
            }
            this.fireTime = 0.1f * duration;
            characterBody.SetAimTimer(2f);
            animator = GetModelAnimator();
            Helpers.SwapToPrimary(characterBody);
            animator.SetFloat("weaponIndex", 0f);
            Util.PlaySound("AirStrikeLaunchSound", gameObject);

            PlayAnimation("PrimaryFire, Override", "FirePrimary", "ThrowBomb.playbackRate", duration, 0);
        }

        private void Fire()
        {
            if (!hasFired)
            {
                // The flag is set before the authority check, so non-authority copies also stop
                // calling Fire on later ticks, while only the authority spawns rockets.
                hasFired = true;

                if (!this.isAuthority) return;
                Ray aimRay = GetAimRay();
                var rotation = Util.QuaternionSafeLookRotation(aimRay.direction);
                Projectiles.FireRocket(Projectiles.airStrikeRocketPrefab, aimRay.origin, rotation, gameObject);
                // The two extra rockets leave from the same origin, yawed 20 degrees to either
                // side of the aim.
                if (characterBody.inventory && characterBody.inventory.GetItemCount(RoR2.DLC1Content.Items.MoreMissile) > 0) {
                    Projectiles.FireRocket(Projectiles.icbmAirStrikeRocketPrefab, aimRay.origin, Quaternion.Euler(0, 20f, 0) * rotation, gameObject);
                    Projectiles.FireRocket(Projectiles.icbmAirStrikeRocketPrefab, aimRay.origin, Quaternion.Euler(0, -20f, 0) * rotation, gameObject);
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
                    // Moving into RocketReload while stock is missing starts the reload on its own
                    // after a shot.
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
