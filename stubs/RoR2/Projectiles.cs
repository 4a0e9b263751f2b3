// Stand-in for the game's projectiles (RoR2.Projectile.*, RoR2.AntiGravityForce). Not the real game: a
// projectile flies straight from its speed and gravity, stops at the first enemy hurtbox or the ground on
// its path, and calls every IProjectileImpactBehavior on its object there.
using System.Linq;
using StandIn;
using UnityEngine;

namespace RoR2
{
    public class AntiGravityForce : MonoBehaviour
    {
        public Rigidbody rb;
        public float antiGravityCoefficient;

        private void FixedUpdate()
        {
            if (rb) rb.velocity -= Physics.gravity * (antiGravityCoefficient * Time.fixedDeltaTime);
        }
    }
}

namespace RoR2.Projectile
{
    public struct ProjectileImpactInfo
    {
        public Collider collider;
        public Vector3 estimatedPointOfImpact;
    }

    public interface IProjectileImpactBehavior
    {
        void OnProjectileImpact(ProjectileImpactInfo impactInfo);
    }

    /// <summary>
    /// Spawns no ghost from ghostPrefab and plays no startSound in this stub, unlike the game's
    /// controller.
    /// </summary>
    public class ProjectileController : MonoBehaviour
    {
        public GameObject owner;
        public GameObject ghostPrefab;
        public string startSound;

        public TeamFilter teamFilter => GetComponent<TeamFilter>();
    }

    public class ProjectileGhostController : MonoBehaviour { }

    public class ProjectileDamage : MonoBehaviour
    {
        public float damage;
        public float force;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;
    }

    /// <summary>
    /// Holds its torque but applies none in this stub, unlike the game's component, which spins the
    /// Rigidbody on start.
    /// </summary>
    public class ApplyTorqueOnStart : MonoBehaviour
    {
        public Vector3 localTorque;
        public bool randomize;
    }

    /// <summary>Flies forward at desiredForwardSpeed; gravity acts through its Rigidbody.</summary>
    public class ProjectileSimple : MonoBehaviour
    {
        public float desiredForwardSpeed;
        private bool launched;
        private bool impacted;

        /// <summary>
        /// Impacts are found here by sweeping each step's segment against enemy hurtboxes and the
        /// ground, whereas in the game they come from physics collisions.
        /// </summary>
        private void FixedUpdate()
        {
            if (impacted) return;
            Rigidbody body = GetComponent<Rigidbody>();
            if (!launched)
            {
                body.velocity = transform.forward * desiredForwardSpeed;
                launched = true;
            }
            Vector3 from = transform.position;
            Vector3 to = from + body.velocity * Time.fixedDeltaTime;
            TeamIndex team = GetComponent<TeamFilter>().teamIndex;
            HurtBox hit = null;
            float first = to.y <= 0f && from.y > to.y ? Mathf.Max(from.y, 0f) / (from.y - to.y) : float.MaxValue;
            foreach (HurtBox hurtBox in HurtBox.All.Where(h => h.teamIndex != team))
            {
                float t = SegmentHitsSphere(from, to, hurtBox.transform.position, hurtBox.radius);
                if (t < first)
                {
                    first = t;
                    hit = hurtBox;
                }
            }
            if (first > 1f)
            {
                transform.position = to;
                if (body.useGravity) body.velocity += Physics.gravity * Time.fixedDeltaTime;
                return;
            }
            impacted = true;
            transform.position = Vector3.MoveTowards(from, to, Vector3.Distance(from, to) * first);
            EventLog.Write($"{GetComponent<ProjectileController>().name} hit {(hit ? hit.healthComponent.name : "the ground")} at {transform.position}");
            var impact = new ProjectileImpactInfo { collider = hit ? hit.collider : null, estimatedPointOfImpact = transform.position };
            foreach (IProjectileImpactBehavior behavior in GetComponents<IProjectileImpactBehavior>()) behavior.OnProjectileImpact(impact);
        }

        /// <summary>The fraction of the segment where it enters the sphere, or MaxValue when it misses.</summary>
        private static float SegmentHitsSphere(Vector3 from, Vector3 to, Vector3 center, float radius)
        {
            Vector3 d = to - from, f = from - center;
            float a = Vector3.Dot(d, d), b = 2f * Vector3.Dot(f, d), c = Vector3.Dot(f, f) - radius * radius;
            if (c <= 0f) return 0f;
            float discriminant = b * b - 4f * a * c;
            if (discriminant < 0f || a <= 0f) return float.MaxValue;
            float t = (-b - Mathf.Sqrt(discriminant)) / (2f * a);
            return t >= 0f && t <= 1f ? t : float.MaxValue;
        }
    }

    /// <summary>On impact or when its lifetime ends: plays its effect, deals its damage, is destroyed.</summary>
    public class ProjectileImpactExplosion : MonoBehaviour, IProjectileImpactBehavior
    {
        public float blastRadius;
        public float blastDamageCoefficient = 1f;
        public float blastProcCoefficient = 1f;
        public Vector3 bonusBlastForce;
        public BlastAttack.FalloffModel falloffModel;
        public bool fireChildren;
        /// <summary>
        /// Children are never fired in this stub, whatever fireChildren says, unlike the game,
        /// which launches childrenProjectilePrefab copies on detonation.
        /// </summary>
        public int childrenCount;
        public GameObject childrenProjectilePrefab;
        public GameObject explosionEffect;
        public GameObject impactEffect;
        /// <summary>
        /// These destroy and impact flags, lifetimeAfterImpact and timerAfterImpact are ignored
        /// here; the game uses them to decide whether and when an impact detonates.
        /// </summary>
        public bool destroyOnEnemy = true;
        public bool destroyOnWorld;
        public bool impactOnWorld = true;
        public float lifetime = 10f;
        public float lifetimeAfterImpact;
        public float lifetimeRandomOffset;
        public bool timerAfterImpact;
        public float offsetForLifetimeExpiredSound;
        private float stopwatch;
        private bool detonated;

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo) => Detonate();

        private void FixedUpdate()
        {
            stopwatch += Time.fixedDeltaTime;
            if (stopwatch >= lifetime) Detonate();
        }

        private void Detonate()
        {
            if (detonated) return;
            detonated = true;
            if (impactEffect) EffectManager.SpawnEffect(impactEffect, new EffectData { origin = transform.position, scale = blastRadius }, true);
            if (explosionEffect) EffectManager.SpawnEffect(explosionEffect, new EffectData { origin = transform.position, scale = blastRadius }, true);
            PerformDamage();
            Destroy(gameObject);
        }

        public virtual void PerformDamage()
        {
            ProjectileController controller = GetComponent<ProjectileController>();
            ProjectileDamage projectileDamage = GetComponent<ProjectileDamage>();
            new BlastAttack
            {
                attacker = controller.owner,
                inflictor = gameObject,
                teamIndex = controller.teamFilter.teamIndex,
                position = transform.position,
                radius = blastRadius,
                baseDamage = projectileDamage.damage * blastDamageCoefficient,
                procCoefficient = blastProcCoefficient,
                falloffModel = falloffModel,
                crit = projectileDamage.crit,
                bonusForce = bonusBlastForce,
                damageType = projectileDamage.damageType,
            }.Fire();
        }
    }

    public class ProjectileManager
    {
        public static ProjectileManager instance = new ProjectileManager();

        /// <summary>
        /// The target argument is ignored in this stub, unlike the game, which hands it to the
        /// projectile's target component.
        /// </summary>
        public void FireProjectile(GameObject prefab, Vector3 position, Quaternion rotation, GameObject owner, float damage, float force, bool crit,
            DamageColorIndex damageColorIndex = DamageColorIndex.Default, GameObject target = null, float speedOverride = -1f)
        {
            GameObject projectile = Object.Instantiate(prefab, position, rotation);
            projectile.GetComponent<ProjectileController>().owner = owner;
            projectile.GetComponent<TeamFilter>().teamIndex = TeamComponent.GetObjectTeam(owner);
            ProjectileDamage projectileDamage = projectile.GetComponent<ProjectileDamage>();
            projectileDamage.damage = damage;
            projectileDamage.force = force;
            projectileDamage.crit = crit;
            projectileDamage.damageColorIndex = damageColorIndex;
            if (speedOverride > 0f) projectile.GetComponent<ProjectileSimple>().desiredForwardSpeed = speedOverride;
            EventLog.Write($"{(owner ? owner.name : "nothing")} fired {prefab.name} from {position} toward {rotation * Vector3.forward}");
        }
    }
}
