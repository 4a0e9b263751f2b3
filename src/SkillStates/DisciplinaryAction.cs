/*
 * Sets up a whip swing on the shovel hitbox and, on the server, buffs nearby allies. OnEnter fills
 * the BaseMeleeAttack swing settings, calls base.OnEnter, and then the server runs
 * MotivateAlliesServer. Each living teammate other than the user inside a sphere in front of the
 * user gets the whip buff and a cleanse. If at least one did, the user gets the same buff and
 * cleanse, and a sound plays.
 */
using RoR2;
using R2API.Networking;
using TF2SoldierMod.Modules;
using TF2SoldierMod.SkillStates.BaseStates;
using UnityEngine.Networking;
using UnityEngine;

namespace TF2SoldierMod.SkillStates
{
    public class DisciplinaryAction : BaseMeleeAttack
    {
        public override void OnEnter()
        {
            Helpers.SwapToSpecial(characterBody);
            hitboxName = "Shovel";

            damageType = DamageType.Generic;
            damageCoefficient = StaticValues.whipDamageCoefficient;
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

            swingSoundString = "WhipSwingSound";
            hitSoundString = "WhipHitEnemySound";

            // Even swing indices use the left muzzle, odd ones the right.
            muzzleString = swingIndex % 2 == 0 ? "SwingLeft" : "SwingRight";

            base.OnEnter();

            if (NetworkServer.active)
            {
                MotivateAlliesServer();
            }
        }

        private void MotivateAlliesServer()
        {
            // Without a team component there is no team to search, so no one is buffed.
            if (!this.characterBody.teamComponent)
            {
                return;
            }
            // The sphere is centred 2.5 units along the aim direction with radius 5 (the squared
            // radius is compared against sqrMagnitude).
            Vector3 center = this.transform.position + 2.5f * this.GetAimRay().direction.normalized;
            float radiusSqr = StaticValues.whipAllyRadius * StaticValues.whipAllyRadius;
            bool motivatedAny = false;
            foreach (TeamComponent teamComponent in TeamComponent.GetTeamMembers(this.characterBody.teamComponent.teamIndex))
            {
                // Team entries without a body are skipped.
                CharacterBody characterBody = teamComponent ? teamComponent.body : null;
                if (characterBody && characterBody != this.characterBody && characterBody.healthComponent && characterBody.healthComponent.alive && (characterBody.corePosition - center).sqrMagnitude <= radiusSqr)
                {
                    motivatedAny = true;
                    characterBody.AddTimedBuff(Buffs.whipBuff, StaticValues.whipBuffDuration);
                    RoR2.Util.CleanseBody(characterBody, true, false, false, true, true, false);
                }
            }
            // The user is buffed only when at least one ally was, so swinging with no one in range
            // gives nothing.
            if (motivatedAny)
            {
                this.characterBody.AddTimedBuff(Buffs.whipBuff, StaticValues.whipBuffDuration);
                RoR2.Util.CleanseBody(this.characterBody, true, false, false, true, true, false);
                Sounds.EmitServer(Sounds.whipHitPlayer, base.gameObject);
            }
        }
    }
}
