/*
 * Sets up a katana swing through BaseMeleeAttack, marking it with isKatana and using the katana
 * hitbox, damage coefficient and sounds; every setting is assigned before base.OnEnter runs.
 */
namespace TF2SoldierMod.SkillStates
{
    using R2API.Networking;
    using RoR2;
    using TF2SoldierMod.Modules;
    using TF2SoldierMod.SkillStates.BaseStates;
    using UnityEngine;

    public class Zatoichi : BaseMeleeAttack
    {
        public override void OnEnter()
        {
            Helpers.SwapToSpecial(characterBody);
            hitboxName = "Katana";

            damageType = DamageType.Generic;
            isKatana = true;
            damageCoefficient = StaticValues.katanaDamageCoefficient;
            procCoefficient = 1f;
            pushForce = 100f;
            bonusForce = Vector3.zero;
            baseDuration = 1f;

            attackStartTime = 0.2f;
            attackEndTime = 0.4f;
            baseEarlyExitTime = 0.4f;
            hitStopDuration = 0.012f;
            attackRecoil = 0.5f;
            hitHopVelocity = 4f;

            swingSoundString = "KatanaSwingSound";
            hitSoundString = "KatanaHitSound";

            // Even swing indices use the left muzzle, odd ones the right.
            muzzleString = swingIndex % 2 == 0 ? "SwingLeft" : "SwingRight";

            base.OnEnter();
        }
    }
}
