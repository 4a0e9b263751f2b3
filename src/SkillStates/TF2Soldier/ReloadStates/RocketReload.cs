/*
 * Reloads one primary rocket per pass and chains passes until primary stock is full. Each pass
 * lasts 0.85 seconds divided by attack speed. Halfway through, the authority adds one stock unless
 * already full, and the reload sound plays on every instance. At the end the authority enters a
 * fresh RocketReload while stock is still short, otherwise the main state.
 */
using EntityStates;
using RoR2;
using UnityEngine;

namespace TF2SoldierMod.SkillStates.TF2Soldier.ReloadStates
{
    public class RocketReload : BaseState
    {
        private bool hasGivenStock;

        private Animator animator;

        private float duration
        {
            get
            {
                return 0.85f / this.attackSpeedStat;
            }
        }

        public override void OnEnter()
        {
            base.OnEnter();
            animator = GetModelAnimator();
            if (animator)
            {
                // The reload animation plays only when the primary weapon is out, at twice the
                // pass length.
                if (animator.GetFloat("weaponIndex") == 0f)
                {
                    PlayAnimation("Reload", "soldier_model_skeleton_primary_reload", "Reload.playbackRate", duration * 2f, 0);
                }
            }
        }

        private void GiveStock()
        {
            if (!hasGivenStock)
            {
                // Guarded so the stock and sound come once per pass even though FixedUpdate keeps
                // calling past the halfway mark.
                hasGivenStock = true;
                if (this.isAuthority && this.skillLocator.primary.stock < this.skillLocator.primary.maxStock)
                {
                    skillLocator.primary.AddOneStock();
                }
                Util.PlaySound("RocketReload", gameObject);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            if (fixedAge >= duration / 2)
            {
                GiveStock();
            }
            if (this.isAuthority && fixedAge >= duration)
            {
                if (this.skillLocator.primary.stock < this.skillLocator.primary.maxStock)
                {
                    // Example: at attack speed 1 with two rockets missing, stock is added at
                    // 0.425s in each of two 0.85s passes.
                    this.outer.SetNextState(new RocketReload());
                }
                else
                {
                    this.outer.SetNextStateToMain();
                }
                return;
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Lower than PrioritySkill, so using a skill can cut a reload short.
            return InterruptPriority.Skill;
        }
    }
}
