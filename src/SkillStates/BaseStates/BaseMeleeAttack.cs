/*
 * A single melee swing run as an entity state. OnEnter scales the duration by attack speed and
 * builds one OverlapAttack. FixedUpdate advances a stopwatch and calls FireAttack on every tick
 * inside the attack window. When Fire reports a hit on the authority, OnHitEnemyAuthority may hop
 * the attacker and starts a hit pause, which freezes both the stopwatch and the attacker's
 * velocity until the pause ends. The state returns to the main state when the stopwatch reaches
 * the duration, and GetMinimumInterruptPriority lets other skills cut in once baseEarlyExitTime
 * has passed.
 */
using EntityStates;
using R2API;
using RoR2;
using TF2SoldierMod.Modules;
using UnityEngine;

namespace TF2SoldierMod.SkillStates.BaseStates
{
    /// <summary>
    /// One swing: subclasses set the fields below before calling OnEnter. The attack hits through the
    /// hitbox group hitboxName between attackStartTime and attackEndTime (fractions of the duration),
    /// pauses briefly on a hit, and may be interrupted after baseEarlyExitTime of the duration.
    /// </summary>
    public class BaseMeleeAttack : BaseSkillState
    {
        /// <summary>
        /// Selects the animation: swingIndex 0 plays "Slash1" and 1 plays "Slash2".
        /// </summary>
        public int swingIndex;

        protected string hitboxName = "Shovel";

        protected DamageType damageType = DamageType.Generic;
        protected float damageCoefficient = 1f;
        protected float procCoefficient = 1f;
        protected float pushForce = 100f;
        protected Vector3 bonusForce = Vector3.zero;
        protected float baseDuration = 1f;
        protected float attackStartTime = 0.2f;
        protected float attackEndTime = 0.4f;
        protected float baseEarlyExitTime = 0.4f;
        protected float hitStopDuration = 0.012f;
        protected float attackRecoil = 0.5f;
        protected float hitHopVelocity = 4f;
        protected bool isKatana;
        protected bool forceCrit;

        protected string swingSoundString = "";
        protected string hitSoundString = "";
        protected string muzzleString = "SwingLeft";
        protected GameObject swingEffectPrefab;

        private float duration;
        private float stopwatch;
        private float hitPauseTimer;
        private bool hasFired;
        private bool hasHopped;
        private bool inHitPause;
        private Vector3 storedVelocity;
        private OverlapAttack attack;

        public override void OnEnter()
        {
            base.OnEnter();
            // With baseDuration 1 and attack speed 2, the duration is 0.5 s, so the default window
            // runs from 0.1 s to 0.2 s.
            duration = baseDuration / attackSpeedStat;
            characterBody.SetAimTimer(2f);

            PlayAnimation("Gesture, Override", "Slash" + (1 + swingIndex), "Slash.playbackRate", duration, 0.05f);

            // Every swing is marked with DamageSource.Special, whichever slot started it.
            DamageTypeCombo combo = damageType;
            combo.damageSource = DamageSource.Special;

            // The attack is built once per swing. Its damage uses damageStat at entry, and the
            // crit is rolled here, so later stat changes do not affect this swing.
            attack = new OverlapAttack
            {
                damageType = combo,
                attacker = gameObject,
                inflictor = gameObject,
                teamIndex = TeamComponent.GetObjectTeam(gameObject),
                damage = damageCoefficient * damageStat,
                procCoefficient = procCoefficient,
                hitEffectPrefab = Assets.meleeHitEffect,
                forceVector = bonusForce,
                pushAwayForce = pushForce,
                hitBoxGroup = FindHitBoxGroup(hitboxName),
                isCrit = forceCrit || RollCrit(),
                impactSound = Sounds.IndexOf(hitSoundString)
            };

            // Only when isKatana is set does the swing carry the plugin's ZatoichiHit modded
            // damage type.
            if (isKatana)
            {
                attack.AddModdedDamageType(TF2SoldierPlugin.ZatoichiHit);
            }
        }

        private void FireAttack()
        {
            // Sound, muzzle effect and recoil play once per swing, while Fire below is tried on
            // every tick in the window.
            if (!hasFired)
            {
                hasFired = true;
                Util.PlaySound(swingSoundString, gameObject);
                EffectManager.SimpleMuzzleFlash(swingEffectPrefab, gameObject, muzzleString, true);
                AddRecoil(-1f * attackRecoil, -2f * attackRecoil, -0.5f * attackRecoil, 0.5f * attackRecoil);
            }

            // Only the authority fires the attack, so hit effects on the attacker run on that side
            // only.
            if (isAuthority && attack.Fire())
            {
                OnHitEnemyAuthority();
            }
        }

        /// <summary>
        /// The first hit hops an airborne attacker up, and each hit holds the swing for hitStopDuration.
        /// </summary>
        private void OnHitEnemyAuthority()
        {
            // Only the first hit can hop, and only while airborne. Vertical speed is raised to at
            // least hitHopVelocity: falling at -10 becomes 4, while rising at 6 stays 6.
            if (!hasHopped)
            {
                if (characterMotor && !characterMotor.isGrounded && hitHopVelocity > 0f)
                {
                    characterMotor.velocity.y = Mathf.Max(characterMotor.velocity.y, hitHopVelocity);
                }
                hasHopped = true;
            }

            // A hit during a pause does not restart it. The pause shortens with attack speed:
            // 0.012 / 2 gives 0.006 s.
            if (!inHitPause && hitStopDuration > 0f && characterMotor)
            {
                storedVelocity = characterMotor.velocity;
                hitPauseTimer = hitStopDuration / attackSpeedStat;
                inHitPause = true;
            }
        }

        private void ExitHitPause()
        {
            inHitPause = false;
            // Restores the velocity saved when the pause began, so the attacker resumes the motion
            // the pause froze.
            characterMotor.velocity = storedVelocity;
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            hitPauseTimer -= Time.fixedDeltaTime;
            if (inHitPause && hitPauseTimer <= 0f)
            {
                ExitHitPause();
            }

            // The stopwatch stands still during a pause, so the attack window and the end of the
            // swing move later by the pause length.
            if (inHitPause)
            {
                characterMotor.velocity = Vector3.zero;
            }
            else
            {
                stopwatch += Time.fixedDeltaTime;
            }

            if (stopwatch >= duration * attackStartTime && stopwatch <= duration * attackEndTime)
            {
                FireAttack();
            }

            // Only the authority moves the state machine on.
            if (stopwatch >= duration && isAuthority)
            {
                outer.SetNextStateToMain();
            }
        }

        public override void OnExit()
        {
            // Leaving mid-pause still restores the saved velocity, rather than leaving the
            // attacker stuck at zero.
            if (inHitPause)
            {
                ExitHitPause();
            }
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            // With duration 0.5 and baseEarlyExitTime 0.4, any Skill-priority state can interrupt
            // after 0.2 s. Before that, only PrioritySkill or higher can.
            return stopwatch >= duration * baseEarlyExitTime ? InterruptPriority.Skill : InterruptPriority.PrioritySkill;
        }
    }
}
