// Stand-in for the game's character motor (RoR2.CharacterMotor, KinematicCharacterController) and its
// global events (RoR2.GlobalEventManager). Not the real game: a plain motor over flat ground at y = 0,
// calling PreMove, OnLanded and OnCharacterHitGroundServer through their hooks.
using StandIn;
using UnityEngine;

namespace KinematicCharacterController
{
    public class KinematicCharacterMotor : MonoBehaviour
    {
        /// <summary>
        /// Clears isGrounded at once and for no set time in this stub, unlike the game's motor,
        /// which takes a duration and keeps ground probing off for it.
        /// </summary>
        public void ForceUnground() => GetComponent<RoR2.CharacterMotor>().isGrounded = false;
    }
}

namespace RoR2
{
    public class CharacterMotor : MonoBehaviour
    {
        public struct HitGroundInfo
        {
            public Vector3 velocity;
            public Vector3 position;
        }

        public Vector3 velocity;
        public Vector3 moveDirection;
        public bool isGrounded = true;
        public bool useGravity = true;
        public bool isFlying;
        public bool disableAirControlUntilCollision;
        public float mass = 100f;
        public float airControl = 0.25f;
        public int jumpCount;

        public CharacterBody body => GetComponent<CharacterBody>();
        public KinematicCharacterController.KinematicCharacterMotor Motor => GetComponent<KinematicCharacterController.KinematicCharacterMotor>();
        /// <summary>
        /// Always true in this stub, unlike the game, where it is true only on the side that has
        /// authority over the body.
        /// </summary>
        public bool hasEffectiveAuthority => true;
        public float walkSpeed => body ? body.moveSpeed : 0f;
        public float acceleration => body ? body.acceleration : 0f;

        /// <summary>A grounded body leaves the ground only when moving up faster than one step of gravity pulls.</summary>
        private static float LiftSpeed => -Physics.gravity.y * Time.fixedDeltaTime;

        public void ApplyForce(Vector3 force, bool alwaysApply = false, bool disableAirControlUntilCollision = false)
        {
            velocity += force / mass;
            if (velocity.y > LiftSpeed) isGrounded = false;
            this.disableAirControlUntilCollision |= disableAirControlUntilCollision;
        }

        public void PreMove(float deltaTime) => On.RoR2.CharacterMotor.Chain_PreMove(PreMoveOrig)(this, deltaTime);

        /// <summary>Velocity moves toward the wished one, with less control in the air; gravity while airborne.</summary>
        private static void PreMoveOrig(CharacterMotor self, float deltaTime)
        {
            float control = self.isGrounded ? 1f : self.disableAirControlUntilCollision ? 0f : self.airControl;
            Vector3 target = self.moveDirection * self.walkSpeed;
            Vector3 horizontal = Vector3.MoveTowards(new Vector3(self.velocity.x, 0f, self.velocity.z), new Vector3(target.x, 0f, target.z), self.acceleration * control * deltaTime);
            self.velocity = new Vector3(horizontal.x, self.velocity.y, horizontal.z);
            if (!self.isGrounded && self.useGravity) self.velocity.y += Physics.gravity.y * deltaTime;
        }

        public void OnLanded() => On.RoR2.CharacterMotor.Chain_OnLanded(s => { })(this);

        private void FixedUpdate()
        {
            float deltaTime = Time.fixedDeltaTime;
            PreMove(deltaTime);
            if (isGrounded && velocity.y > LiftSpeed) isGrounded = false;
            if (isGrounded) velocity.y = 0f;
            Vector3 position = transform.position + velocity * deltaTime;
            transform.position = position;
            if (isGrounded || position.y > 0f || velocity.y > 0f) return;

            transform.position = new Vector3(position.x, 0f, position.z);
            var hitGroundInfo = new HitGroundInfo { velocity = velocity, position = transform.position };
            isGrounded = true;
            disableAirControlUntilCollision = false;
            jumpCount = 0;
            EventLog.Write($"{name} landed at {velocity.y:0.##} m/s");
            OnLanded();
            GlobalEventManager.instance.OnCharacterHitGroundServer(body, hitGroundInfo);
            velocity.y = 0f;
        }
    }

    public class GlobalEventManager
    {
        public static GlobalEventManager instance = new GlobalEventManager();

        /// <summary>Fall damage, non-lethal, when landing faster than 38 m/s, unless the body ignores it.</summary>
        public void OnCharacterHitGroundServer(CharacterBody characterBody, CharacterMotor.HitGroundInfo hitGroundInfo) =>
            On.RoR2.GlobalEventManager.Chain_OnCharacterHitGroundServer(OnCharacterHitGroundServerOrig)(this, characterBody, hitGroundInfo);

        private static void OnCharacterHitGroundServerOrig(GlobalEventManager self, CharacterBody body, CharacterMotor.HitGroundInfo hitGroundInfo)
        {
            float speed = -hitGroundInfo.velocity.y;
            if (!body || speed <= 38f || (body.bodyFlags & CharacterBody.BodyFlags.IgnoreFallDamage) != 0) return;
            body.healthComponent.TakeDamage(new DamageInfo
            {
                damage = body.maxHealth * Mathf.Clamp01((speed - 38f) / 22f),
                position = hitGroundInfo.position,
                damageType = DamageType.NonLethal | DamageType.BypassArmor,
            });
        }

        /// <summary>
        /// Does nothing in this stub, unlike the game, which runs its on-hit item effects here.
        /// </summary>
        public void OnHitEnemy(DamageInfo damageInfo, GameObject victim) { }

        /// <summary>
        /// Only logs in this stub; the game runs its on-crit item effects here.
        /// </summary>
        public void OnCrit(CharacterBody body, DamageInfo damageInfo, CharacterMaster master, float procCoefficient, ProcChainMask procChainMask) =>
            EventLog.Write($"{body.name} on-crit effects fired");
    }
}
