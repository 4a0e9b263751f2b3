/*
 * Charges the Beggar's Bazooka while the skill key is held. Rockets load one at a time as hold
 * time grows; each takes one primary stock and raises the load buff to the loaded count. Holding
 * past three loaded rockets starts an overload. Every duration it drops one rocket, returns that
 * stock, and hurts the body for 15% of its combined health with a non-lethal push opposite the
 * aim, until none remain. On key release the authority hands the loaded count to
 * BeggarsBazookaFire. If the state ends some other way, OnExit returns stock for rockets still
 * held.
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
    public class BeggarsBazookaChargeUp : BaseSkillState
    {
        public static float baseDuration = 0.9f;
        public static int maxRockets = 3;
        public static float overloadForce = 5700f;

        private float duration;
        /// <summary>
        /// Wait between overload steps, set to one duration in OnEnter.
        /// </summary>
        private float overloadDelayMax;
        /// <summary>
        /// Counts down every tick from 0, so the first overload is not delayed; each overload
        /// resets it to overloadDelayMax.
        /// </summary>
        private float overloadDelay;

        private int currentRockets;
        /// <summary>
        /// Once set it is never cleared, so after an overload no further rockets load during this
        /// charge.
        /// </summary>
        private bool isOverloading;

        private Animator animator;

        public override void OnEnter()
        {
            base.OnEnter();

            // Example: at attack speed 1 each step is 0.9s. By CalculateRocketCount the first
            // rocket loads at about 0.25s, the second at 1.15s and the third at 2.05s, and the
            // first overload comes at about 2.95s.
            duration = baseDuration / attackSpeedStat;

            this.overloadDelayMax = duration;

            characterBody.SetAimTimer(2f);
            animator = GetModelAnimator();

            Helpers.SwapToPrimary(characterBody);
            animator.SetFloat("weaponIndex", 0f);
        }

        private int CalculateRocketCount()
        {
            // The target count grows by one per duration of hold time, offset by 0.8 times the
            // base duration (0.72), so it reads 0 at entry and 1 after 0.28 durations: about
            // 0.25s at attack speed 1, and sooner as attack speed rises.
            return Mathf.FloorToInt(fixedAge / duration + baseDuration * 4f / 5f);
        }

        private void PlayReloadAnimation()
        {
            Helpers.SwapToPrimary(characterBody);
            animator.SetFloat("weaponIndex", 0f);
            PlayAnimation("Reload", "soldier_model_skeleton_primary_reload", "Reload.playbackRate", duration * 2f, 0);
        }

        /// <summary>
        /// Runs on every instance for the count and sound. Only the authority spends stock and sets
        /// the buff, whose stack count mirrors currentRockets.
        /// </summary>
        private void LoadRocket()
        {
            currentRockets++;

            Util.PlaySound("BeggarsReloadSound", gameObject);

            if (isAuthority)
            {
                this.skillLocator.primary.DeductStock(1);
                NetworkingHelpers.ApplyBuff(this.characterBody, Buffs.bazookaLoadBuff.buffIndex, currentRockets, -1);
            }
        }

        private void Overload()
        {
            this.isOverloading = true;

            this.overloadDelay = this.overloadDelayMax;

            // Clamped at zero so repeated overloads never take the count negative.
            currentRockets = Mathf.Max(currentRockets - 1, 0);

            Util.PlaySound("RocketExplodeSound", gameObject);

            Util.PlaySound("BeggarsReloadSound", gameObject);

            if (!isAuthority) return;

            this.skillLocator.primary.AddOneStock();

            NetworkingHelpers.ApplyBuff(this.characterBody, Buffs.bazookaLoadBuff.buffIndex, currentRockets, -1);

            Vector3 direction = GetAimRay().direction.normalized;
            // The hit is 15% of combined health and ignores block, armour and one-shot protection.
            // It cannot kill, has no attacker and no proc coefficient, and its force throws the
            // body backward from where it aims; the rocket-jumping buff follows.
            DamageInfo damageInfo = new DamageInfo
            {
                damage = characterBody.healthComponent.combinedHealth * 0.15f,
                force = -direction * overloadForce,
                position = characterBody.corePosition,
                damageColorIndex = DamageColorIndex.Default,
                crit = false,
                attacker = null,
                inflictor = null,
                damageType = DamageType.BypassBlock | DamageType.BypassOneShotProtection | DamageType.BypassArmor | DamageType.NonLethal,
                procCoefficient = 0f,
                procChainMask = default(ProcChainMask)
            };
            NetworkingHelpers.DealDamage(damageInfo, characterBody.mainHurtBox, true, false, false);
            NetworkingHelpers.ApplyBuff(this.characterBody, Buffs.rocketJumpingBuff.buffIndex, 1, -1f);
        }


        public override void FixedUpdate()
        {
            base.FixedUpdate();

            int rocketCount = CalculateRocketCount();
            overloadDelay -= Time.fixedDeltaTime;
            // A step is due when the hold-time target passes the loaded count. At three loaded, or
            // while overloading with rockets left, the step is an overload gated by overloadDelay;
            // otherwise a rocket loads. With isOverloading set and no rockets left, neither branch
            // runs.
            if (rocketCount > currentRockets || isOverloading)
            {
                if (currentRockets >= maxRockets || (isOverloading && currentRockets > 0)) //can be overloaded while at max rockets loaded or if invoked by this class
                {
                    if (overloadDelay <= 0)
                    {
                        PlayReloadAnimation();
                        Overload();
                    }
                }
                else if (!isOverloading)
                {
                    PlayReloadAnimation();
                    LoadRocket();
                }

            }

            if (this.isAuthority)
            {
                // Landing clears the rocket-jumping buff that an overload gave.
                if (isGrounded && characterBody.HasBuff(Buffs.rocketJumpingBuff))
                {
                    NetworkingHelpers.ApplyBuff(characterBody, Buffs.rocketJumpingBuff.buffIndex, 0, -1f);
                }

                // The fire state gets the count even when it is zero; it then fires nothing and
                // only waits out its duration.
                if (!this.IsKeyDownAuthority())
                {
                    this.outer.SetNextState(new BeggarsBazookaFire
                    {
                        rockets = currentRockets
                    });
                    // Handed over to the fire state, so OnExit has none to give back.
                    currentRockets = 0;
                    return;
                }
            }
        }

        public override void OnExit()
        {
            // A stun, freeze or death ends the charge without firing: each rocket still loaded
            // gives its stock back, and the load buff is cleared.
            if (isAuthority && currentRockets > 0)
            {
                for (; currentRockets > 0; currentRockets--) this.skillLocator.primary.AddOneStock();
                NetworkingHelpers.ApplyBuff(this.characterBody, Buffs.bazookaLoadBuff.buffIndex, 0, -1);
            }
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }
    }
}
