/*
 * Fires the rockets loaded by BeggarsBazookaChargeUp one after another, each with a random pitch
 * and yaw spread. The count arrives in rockets and is serialized with the state, so every instance
 * plays the same number of launch sounds and animations. Only the authority spawns projectiles,
 * gives back one primary stock per rocket and lowers the load buff to the rockets left. The
 * authority returns to the main state once the duration has passed and no rockets remain.
 */
using EntityStates;
using RoR2;
using RoR2.Audio;
using TF2SoldierMod.Modules;
using UnityEngine;
using UnityEngine.Networking;
using R2API.Networking;

namespace TF2SoldierMod.SkillStates
{
    public class BeggarsBazookaFire : BaseSkillState
    {

        public int rockets;

        public static float baseDuration = 0.65f;

        private float duration;
        private float rocketDelayMax;
        private float rocketDelay;

        private Animator animator;

        public override void OnEnter()
        {
            base.OnEnter();
            duration = baseDuration / attackSpeedStat;
            // Example: at attack speed 1, three rockets leave on the first tick, at about 0.3s and
            // at about 0.6s, and the state ends at 0.65s at the earliest.
            rocketDelayMax = 0.3f / attackSpeedStat;
            // Starting at zero makes the first rocket fire on the first tick.
            rocketDelay = 0f;
            characterBody.SetAimTimer(2f);
            animator = GetModelAnimator();
            Helpers.SwapToPrimary(characterBody);
            animator.SetFloat("weaponIndex", 0f);
        }

        private void FireOne()
        {
            rockets--;
            rocketDelay = rocketDelayMax;
            Util.PlaySound("BeggarsLaunchSound", gameObject);

            PlayAnimation("PrimaryFire, Override", "FirePrimary", "ThrowBomb.playbackRate", duration, 0);
            if (!this.isAuthority) return;

            // Each shot returns the stock that loading the rocket took in the charge state.
            skillLocator.primary.AddOneStock();
            characterBody.SetSpreadBloom(3, true);

            NetworkingHelpers.ApplyBuff(this.characterBody, Buffs.bazookaLoadBuff.buffIndex, rockets, -1);

            Ray aimRay = GetAimRay();
            // Each spawned rocket rolls its own pitch and yaw within plus or minus spread; the two
            // MoreMissile rockets use twice that range.
            float spread = StaticValues.bazookaMaxAngleVariance;
            var rotation = Util.QuaternionSafeLookRotation(aimRay.direction);
            Projectiles.FireRocket(Projectiles.bazookaRocketPrefab, aimRay.origin, Quaternion.Euler(UnityEngine.Random.Range(-spread, spread), UnityEngine.Random.Range(-spread, spread), 0f) * rotation, gameObject);
            if (characterBody.inventory && characterBody.inventory.GetItemCount(RoR2.DLC1Content.Items.MoreMissile) > 0) {
                Projectiles.FireRocket(Projectiles.icbmBazookaRocketPrefab, aimRay.origin, Quaternion.Euler(UnityEngine.Random.Range(-spread * 2f, spread * 2f), UnityEngine.Random.Range(-spread * 2f, spread * 2f), 0f) * rotation, gameObject);
                Projectiles.FireRocket(Projectiles.icbmBazookaRocketPrefab, aimRay.origin, Quaternion.Euler(UnityEngine.Random.Range(-spread * 2f, spread * 2f), UnityEngine.Random.Range(-spread * 2f, spread * 2f), 0f) * rotation, gameObject);
            }
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();

            rocketDelay -= Time.fixedDeltaTime;

            if (rocketDelay <= 0 && rockets > 0)
            {
                FireOne();
            }

            if (fixedAge >= duration && rockets <= 0 && isAuthority) this.outer.SetNextStateToMain();
        }

        public override void OnExit()
        {
            // A stun, freeze or death ends the state early: each rocket not yet fired gives its
            // stock back, and the load buff is cleared.
            if (isAuthority && rockets > 0)
            {
                for (; rockets > 0; rockets--) skillLocator.primary.AddOneStock();
                NetworkingHelpers.ApplyBuff(this.characterBody, Buffs.bazookaLoadBuff.buffIndex, 0, -1);
            }
            base.OnExit();
        }

        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.PrioritySkill;
        }

        /// <summary>
        /// Writes rockets so remote copies of this state learn the count set by the charge state;
        /// OnDeserialize must read the same fields in the same order.
        /// </summary>
        public override void OnSerialize(NetworkWriter writer)
        {
            base.OnSerialize(writer);
            writer.Write(rockets);
        }

        public override void OnDeserialize(NetworkReader reader)
        {
            base.OnDeserialize(reader);
            rockets = reader.ReadInt32();
        }
    }
}
