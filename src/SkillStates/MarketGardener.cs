/*
 * Sets up a shovel swing through BaseMeleeAttack, assigning every setting before base.OnEnter
 * runs.
 */
using R2API.Networking;
using RoR2;
using TF2SoldierMod.Modules;
using TF2SoldierMod.SkillStates.BaseStates;
using UnityEngine;
using UnityEngine.Networking;

namespace TF2SoldierMod.SkillStates
{
    public class MarketGardener : BaseMeleeAttack
    {
        public override void OnEnter()
        {
            Helpers.SwapToSpecial(characterBody);
            hitboxName = "Shovel";

            damageType = DamageType.Generic;
            damageCoefficient = StaticValues.shovelDamageCoefficient;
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

            swingSoundString = "ShovelSwingSound";

            muzzleString = swingIndex % 2 == 0 ? "SwingLeft" : "SwingRight";

            // While the rocket-jumping buff is on, the swing is forced to crit, uses the jumping
            // damage coefficient and plays the crit sound; otherwise it uses the normal
            // coefficient and hit sound.
            if (characterBody.HasBuff(Buffs.rocketJumpingBuff))
            {
                forceCrit = true;
                hitSoundString = "CritSound";
                damageCoefficient = StaticValues.shovelJumpingDamageCoefficient;
            }
            else hitSoundString = "ShovelHitSound";

            base.OnEnter();
        }
    }
}
