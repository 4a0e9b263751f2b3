/*
 * A skill state that only hands control back: on its first fixed update the authority returns to
 * the main state, while non-authority copies wait to be replaced.
 */
using EntityStates;

namespace TF2SoldierMod.SkillStates
{
    public class Manntreads : BaseSkillState
    {
        public override void FixedUpdate()
        {
            base.FixedUpdate();

            if (isAuthority)
            {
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
