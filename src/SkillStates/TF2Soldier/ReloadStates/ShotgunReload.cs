/*
 * Reloads one shotgun shell per state and chains new instances of itself until the secondary skill
 * is full. Each instance waits 0.6 s divided by attack speed; after that it adds one stock on the
 * authority and plays the reload sound. Then the authority either starts another reload or returns
 * to the main state.
 */
using UnityEngine;
using EntityStates;
using RoR2;
using TF2SoldierMod;
namespace TF2SoldierMod.SkillStates.TF2Soldier.ReloadStates
{
    public class ShotgunReload : BaseState
    {
        private bool hasGivenStock;

        private bool isDone;

        private Animator animator;

        /// <summary>
        /// Scales with attack speed; for example an attack speed of 1.5 gives 0.4 seconds, while
        /// the animation is played over twice that.
        /// </summary>
        private float duration => 0.6f / attackSpeedStat;

        public override void OnEnter()
        {

            base.OnEnter();
            isDone = false;
            animator = GetModelAnimator();
            // The reload animation plays only while the animator's weaponIndex is exactly 1.
            if (animator && animator.GetFloat("weaponIndex") == 1.0f)
            {
                PlayAnimation("Reload", "soldier_model_skeleton_secondary_reload", "Reload.playbackRate", duration * 2f, 0f);
            }
        }

        private void GiveStock()
        {
            // The flag makes the stock and sound happen once, even though FixedUpdate keeps
            // calling GiveStock after the duration.
            if (!hasGivenStock)
            {
                hasGivenStock = true;
                if (base.isAuthority && base.skillLocator.secondary.stock < base.skillLocator.secondary.maxStock)
                {
                    base.skillLocator.secondary.AddOneStock();
                }
                RoR2.Util.PlaySound("ShotgunReload", base.gameObject);

            }
        }
        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (base.fixedAge >= duration)
            {
                GiveStock();
            }

            if (base.isAuthority && base.fixedAge >= duration)
            {
                // Stock was already added above, so this check sees the new count; starting at 1
                // of 4, three reload states run and the last one finishes.
                if (base.skillLocator.secondary.stock < base.skillLocator.secondary.maxStock)
                {
                    outer.SetNextState(new ShotgunReload());
                }
                else
                {
                    isDone = true;
                    outer.SetNextStateToMain();
                }
            }
        }

        public override void OnExit()
        {
            base.OnExit();
            // isDone is set only on the final reload, so an interrupted or chained reload ends
            // without the cock sound.
            if (isDone)
            {

                RoR2.Util.PlaySound("ShotgunCockSound", base.gameObject);
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Skill;
        }

    }
}
