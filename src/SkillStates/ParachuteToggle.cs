/*
 * Flips the parachute buff: the authority sets its count to 1 when it was absent and to 0 when
 * present, then returns to the main state after 0.2 seconds divided by attack speed.
 */
using EntityStates;
using R2API.Networking;
using TF2SoldierMod.Modules;
using UnityEngine;

namespace TF2SoldierMod.SkillStates
{
    internal class ParachuteToggle : BaseSkillState
    {
        public static float toggleDuration = 0.2f;

        private float duration;
        private bool wasDeployed;

        public override void OnEnter()
        {
            base.OnEnter();

            duration = toggleDuration / attackSpeedStat;

            wasDeployed = this.HasBuff(Buffs.parachuteBuff);
            if (isAuthority)
            {
                NetworkingHelpers.ApplyBuff(this.characterBody, Buffs.parachuteBuff.buffIndex, wasDeployed ? 0 : 1, -1);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (fixedAge >= duration)
            {
                if (isAuthority) this.outer.SetNextStateToMain();
            }
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // Opening the parachute can be interrupted by ordinary skills; closing it needs a
            // priority skill.
            if (!wasDeployed) return InterruptPriority.Skill;
            return InterruptPriority.PrioritySkill;
        }
    }
}
