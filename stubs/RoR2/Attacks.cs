// Stand-in for the game's attacks and helpers (RoR2.BlastAttack, BulletAttack, OverlapAttack, HitBox,
// HitBoxGroup, SphereSearch, LayerIndex, Util). Not the real game: plain geometry against the hurtbox
// spheres of living bodies, each hit building a DamageInfo and calling TakeDamage.
using System.Collections.Generic;
using System.Linq;
using RoR2.Audio;
using StandIn;
using UnityEngine;

namespace RoR2
{
    public enum AttackerFiltering { Default, AlwaysHit, NeverHitSelf }

    public class BlastAttack
    {
        public enum FalloffModel { None, Linear }

        public struct Result
        {
            public int hitCount;
        }

        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex;
        public Vector3 position;
        public float radius;
        public float baseDamage;
        public float baseForce;
        public Vector3 bonusForce;
        public float procCoefficient = 1f;
        public FalloffModel falloffModel;
        public bool crit;
        public DamageColorIndex damageColorIndex;
        public AttackerFiltering attackerFiltering;
        public DamageTypeCombo damageType;

        /// <summary>Every enemy body whose hurtbox lies within the radius, once each.</summary>
        public Result Fire()
        {
            TeamMask enemies = TeamMask.AllExcept(teamIndex);
            // Range is measured to each hurtbox's centre, with no layer mask and no hurtbox
            // radius, unlike the game, which overlaps the blast sphere with hurtbox colliders; a
            // body whose edge is inside but centre outside is missed here.
            List<HurtBox> targets = HurtBox.All
                .Where(h => enemies.HasTeam(h.teamIndex) && Vector3.Distance(h.transform.position, position) <= radius)
                .Where(h => attackerFiltering != AttackerFiltering.NeverHitSelf || h.healthComponent.gameObject != attacker)
                .GroupBy(h => h.healthComponent).Select(g => g.First()).ToList();
            foreach (HurtBox hurtBox in targets)
            {
                Vector3 offset = hurtBox.transform.position - position;
                float falloff = falloffModel == FalloffModel.Linear ? 1f - Mathf.Clamp01(offset.magnitude / radius) : 1f;
                var damageInfo = new DamageInfo
                {
                    attacker = attacker,
                    inflictor = inflictor,
                    damage = baseDamage * falloff,
                    crit = crit,
                    position = hurtBox.transform.position,
                    force = offset.normalized * (baseForce * falloff) + bonusForce,
                    damageType = damageType,
                    damageColorIndex = damageColorIndex,
                    procCoefficient = procCoefficient,
                };
                hurtBox.healthComponent.TakeDamage(damageInfo);
                GlobalEventManager.instance.OnHitEnemy(damageInfo, hurtBox.healthComponent.gameObject);
            }
            return new Result { hitCount = targets.Count };
        }
    }

    public class BulletAttack
    {
        public enum FalloffModel { None, DefaultBullet }

        public GameObject owner;
        public GameObject weapon;
        public Vector3 origin;
        public Vector3 aimVector;
        public uint bulletCount = 1;
        public float damage;
        public float force;
        public float maxDistance = 200f;
        public float minSpread;
        public float maxSpread;
        public float spreadPitchScale = 1f;
        public float spreadYawScale = 1f;
        public float radius;
        public float procCoefficient = 1f;
        public bool isCrit;
        public bool sniper;
        public bool smartCollision;
        public string muzzleName;
        public FalloffModel falloffModel;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public ProcChainMask procChainMask;
        public LayerMask hitMask;
        public LayerMask stopperMask;
        public QueryTriggerInteraction queryTriggerInteraction;
        public GameObject tracerEffectPrefab;
        public GameObject hitEffectPrefab;
        /// <summary>The modded damage types (R2API's DamageAPI) that each hit's DamageInfo carries.</summary>
        public readonly List<int> moddedDamageTypes = new List<int>();

        /// <summary>Full damage up to 25, falling linearly to half at 60 and beyond.</summary>
        public static float DefaultBulletFalloff(float distance) => Mathf.Lerp(1f, 0.5f, Mathf.InverseLerp(25f, 60f, distance));

        public void Fire()
        {
            TeamIndex team = TeamComponent.GetObjectTeam(owner);
            Quaternion aim = Util.QuaternionSafeLookRotation(aimVector);
            for (int i = 0; i < bulletCount; i++)
            {
                // spreadPitchScale and spreadYawScale are ignored here, though the game scales
                // spread by them.
                Quaternion spread = Quaternion.AngleAxis(Random.Range(0f, 360f), Vector3.forward) * Quaternion.AngleAxis(Random.Range(minSpread, maxSpread), Vector3.right);
                Vector3 direction = aim * (spread * Vector3.forward);
                HurtBox target = null;
                float distance = maxDistance;
                // radius, hitMask, stopperMask and smartCollision are ignored, so a bullet passes
                // through terrain to the nearest enemy hurtbox; the game stops at the first
                // collider in stopperMask.
                foreach (HurtBox hurtBox in HurtBox.All)
                {
                    if (hurtBox.teamIndex == team) continue;
                    float along = Vector3.Dot(hurtBox.transform.position - origin, direction);
                    Vector3 closest = origin + direction * along;
                    float offset = Vector3.Distance(closest, hurtBox.transform.position);
                    if (along < 0f || offset > hurtBox.radius) continue;
                    float hit = along - Mathf.Sqrt(hurtBox.radius * hurtBox.radius - offset * offset);
                    if (hit < distance)
                    {
                        distance = hit;
                        target = hurtBox;
                    }
                }
                // No tracer or hit effect is spawned, though the game spawns tracerEffectPrefab
                // and hitEffectPrefab.
                if (!target) continue;
                var damageInfo = new DamageInfo
                {
                    attacker = owner,
                    inflictor = owner,
                    damage = damage * (falloffModel == FalloffModel.DefaultBullet ? DefaultBulletFalloff(distance) : 1f),
                    crit = isCrit,
                    position = origin + direction * distance,
                    force = direction * force,
                    damageType = damageType,
                    damageColorIndex = damageColorIndex,
                    procCoefficient = procCoefficient,
                    procChainMask = procChainMask,
                };
                damageInfo.moddedDamageTypes.AddRange(moddedDamageTypes);
                target.healthComponent.TakeDamage(damageInfo);
                GlobalEventManager.instance.OnHitEnemy(damageInfo, target.healthComponent.gameObject);
            }
        }
    }

    /// <summary>A box: the HitBox transform's scale is its size.</summary>
    public class HitBox : MonoBehaviour
    {
        public bool Overlaps(Vector3 center, float sphereRadius)
        {
            Vector3 local = transform.InverseTransformPoint(center);
            var inside = new Vector3(Mathf.Clamp(local.x, -0.5f, 0.5f), Mathf.Clamp(local.y, -0.5f, 0.5f), Mathf.Clamp(local.z, -0.5f, 0.5f));
            return Vector3.Distance(transform.TransformPoint(inside), center) <= sphereRadius;
        }
    }

    public class HitBoxGroup : MonoBehaviour
    {
        public string groupName;
        public HitBox[] hitBoxes = new HitBox[0];
    }

    public class OverlapAttack
    {
        public GameObject attacker;
        public GameObject inflictor;
        public TeamIndex teamIndex;
        public float damage;
        public float procCoefficient = 1f;
        public Vector3 forceVector;
        public float pushAwayForce;
        public HitBoxGroup hitBoxGroup;
        public bool isCrit;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public GameObject hitEffectPrefab;
        public NetworkSoundEventIndex impactSound = NetworkSoundEventIndex.Invalid;
        public readonly List<int> moddedDamageTypes = new List<int>();
        private readonly List<HealthComponent> alreadyHit = new List<HealthComponent>();

        /// <summary>Hits enemy hurtboxes inside the group's boxes, each body once per attack.</summary>
        public bool Fire(List<HurtBox> hitResults = null)
        {
            if (!hitBoxGroup) return false;
            TeamMask enemies = TeamMask.AllExcept(teamIndex);
            List<HurtBox> targets = HurtBox.All
                .Where(h => enemies.HasTeam(h.teamIndex) && !alreadyHit.Contains(h.healthComponent))
                .Where(h => hitBoxGroup.hitBoxes.Any(box => box && box.Overlaps(h.transform.position, h.radius))).ToList();
            foreach (HurtBox hurtBox in targets)
            {
                if (alreadyHit.Contains(hurtBox.healthComponent)) continue;
                alreadyHit.Add(hurtBox.healthComponent);
                Vector3 away = attacker ? (hurtBox.transform.position - attacker.transform.position).normalized : Vector3.zero;
                var damageInfo = new DamageInfo
                {
                    attacker = attacker,
                    inflictor = inflictor,
                    damage = damage,
                    crit = isCrit,
                    position = hurtBox.transform.position,
                    force = forceVector + away * pushAwayForce,
                    damageType = damageType,
                    damageColorIndex = damageColorIndex,
                    procCoefficient = procCoefficient,
                };
                damageInfo.moddedDamageTypes.AddRange(moddedDamageTypes);
                hurtBox.healthComponent.TakeDamage(damageInfo);
                GlobalEventManager.instance.OnHitEnemy(damageInfo, hurtBox.healthComponent.gameObject);
                if (hitEffectPrefab) EffectManager.SpawnEffect(hitEffectPrefab, new EffectData { origin = hurtBox.transform.position }, true);
                if (impactSound != NetworkSoundEventIndex.Invalid) EntitySoundManager.EmitSoundServer(impactSound, hurtBox.healthComponent.gameObject);
                hitResults?.Add(hurtBox);
            }
            return targets.Count > 0;
        }
    }

    public class SphereSearch
    {
        public float radius;
        public Vector3 origin;
        public LayerMask mask;
        private List<HurtBox> candidates = new List<HurtBox>();

        public SphereSearch RefreshCandidates()
        {
            // Only centre distance counts and mask is ignored, unlike the game's sphere overlap
            // against colliders on the mask's layers.
            candidates = HurtBox.All.Where(h => Vector3.Distance(h.transform.position, origin) <= radius).ToList();
            return this;
        }

        public SphereSearch FilterCandidatesByHurtBoxTeam(TeamMask teamMask)
        {
            candidates = candidates.Where(h => teamMask.HasTeam(h.teamIndex)).ToList();
            return this;
        }

        public SphereSearch FilterCandidatesByDistinctHurtBoxEntities()
        {
            candidates = candidates.GroupBy(h => h.healthComponent).Select(g => g.First()).ToList();
            return this;
        }

        public HurtBox[] GetHurtBoxes() => candidates.ToArray();
    }

    public struct LayerIndex
    {
        public LayerMask mask;

        /// <summary>
        /// Left at its default, so entityPrecise.mask and CommonMasks.bullet are empty here, unlike
        /// the game, where they name real layers.
        /// </summary>
        public static LayerIndex entityPrecise;

        public static class CommonMasks
        {
            public static LayerMask bullet;
        }
    }

    public static class Util
    {
        /// <summary>
        /// Only logs and returns 0 instead of posting a Wwise event and returning its playing ID.
        /// </summary>
        public static uint PlaySound(string soundString, GameObject gameObject)
        {
            EventLog.Write($"sound {soundString} on {(gameObject ? gameObject.name : "nothing")}");
            return 0;
        }

        public static bool CheckRoll(float percentChance, CharacterMaster master) => CheckRoll(percentChance, master ? master.luck : 0f);

        /// <summary>Positive luck rolls again on a miss, negative luck needs every roll to succeed.</summary>
        public static bool CheckRoll(float percentChance, float luck = 0f)
        {
            if (percentChance <= 0f) return false;
            int rolls = 1 + Mathf.FloorToInt(Mathf.Abs(luck));
            bool[] results = Enumerable.Range(0, rolls).Select(_ => Random.Range(0f, 100f) < percentChance).ToArray();
            return luck >= 0f ? results.Any(r => r) : results.All(r => r);
        }

        public static Quaternion QuaternionSafeLookRotation(Vector3 forward) =>
            forward.sqrMagnitude > 1e-6f ? Quaternion.LookRotation(forward) : Quaternion.identity;

        /// <summary>Removes debuffs, buffs and cooldowns as asked; damage over time, stuns and projectiles are not modelled.</summary>
        public static void CleanseBody(CharacterBody body, bool removeDebuffs, bool removeBuffs, bool removeCooldownBuffs, bool removeDots, bool removeStun, bool removeNearbyProjectiles)
        {
            foreach ((BuffDef buffDef, int _) in body.Buffs.ToList())
            {
                bool remove = buffDef.isCooldown ? removeCooldownBuffs : buffDef.isDebuff ? removeDebuffs : removeBuffs;
                if (remove) body.SetBuffCount(buffDef.buffIndex, 0);
            }
        }
    }
}
