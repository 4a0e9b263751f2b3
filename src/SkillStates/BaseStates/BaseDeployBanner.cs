/*
 * Plays a two second horn animation and deploys a buff ward when the state ends. Subclasses must
 * set bannerPrefab and hornSoundString before calling base.OnEnter.
 */
using EntityStates;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using TF2SoldierMod;
using TF2SoldierMod.Modules;
using R2API;

namespace TF2SoldierMod.SkillStates.BaseStates
{
    public class BaseDeployBanner : BaseSkillState
    {
        /// <summary>
        /// Static, so every banner state shares this length.
        /// </summary>
        public static float duration = 2f;

        protected GameObject bannerPrefab;

        protected string hornSoundString;

        private Animator animator;

        public override void OnEnter()
        {
            base.OnEnter();

            // The utility weapon is shown during the animation, and OnExit swaps back to the
            // primary.
            Helpers.SwapToUtility(base.characterBody);
            animator = GetModelAnimator();
            animator.SetFloat("weaponIndex", 0);
            PlayAnimation("FullBody, Override", "Roll", "Roll.playbackRate", duration, 0f);
            RoR2.Util.PlaySound(hornSoundString, gameObject);

        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.isAuthority && base.fixedAge >= duration)
            {
                // Only the authority ends the state; the deployment itself happens in OnExit.
                this.outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            if (base.characterMotor)
            {
                base.characterMotor.disableAirControlUntilCollision = false;
            }
            Helpers.SwapToPrimary(base.characterBody);
            RoR2.Util.PlaySound("BannerFlagSound", gameObject);
            // Running in OnExit means the ward is also deployed when the state is interrupted
            // before duration.
            Modules.Banners.DeployWard(bannerPrefab, base.characterBody);
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
