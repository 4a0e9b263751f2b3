using System.Collections.Generic;
using R2API;
using RoR2;
using RoR2.Projectile;
using TF2SoldierMod.Modules;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;

namespace TF2SoldierMod.Components {
    /// <summary>
    /// Handles TF2 soldier projectile explosions on the server :
    /// <list type="bullet">
    ///   <item>AOE damage with distance falloff (full damage on a direct hit)</item>
    ///   <item>Self blast launches (the rocket jump)</item>
    /// </list>
    /// Damage numbers are cached while the owner body still exists so the splash still goes out
    /// even if the owner is gone by the time the rocket blows up.
    /// </summary>
    [RequireComponent(typeof(ProjectileController))]
    public class TF2ExplosionHandler : MonoBehaviour, IProjectileImpactBehavior {
        /// <summary>
        /// Public so each rocket prefab can set its own coefficient.
        /// </summary>
        public float rocketDamageCoefficient = StaticValues.rocketDamageCoefficient;
        // Fraction of the owner's combined health the rocket explosion can deal to itself AT MOST
        // (blast centered on the owner), scaled with distance falloff.
        public float selfDamageFraction = StaticValues.rocketSelfDamageFraction;

        /// <summary>
        /// Replaced in Awake by the impact explosion's radius when that is positive.
        /// </summary>
        private float explodeRadius = StaticValues.rocketBlastRadius;
        public bool affectsOwner = true;

        private float cachedDamage;
        private int cachedIcbmCount;
        private TeamIndex cachedTeam = TeamIndex.None;
        private bool hasCachedOwnerStats;
        /// <summary>
        /// Guards against a second impact detonating the same rocket again.
        /// </summary>
        private bool hasDetonated;

        public bool isBazooka;
        public bool isAirStrike;
        public bool isJumper;
        private ProjectileController projectileController;

        private void Awake() {
            projectileController = GetComponent<ProjectileController>();

            ProjectileImpactExplosion impactExplosion = GetComponent<ProjectileImpactExplosion>();
            if (impactExplosion && impactExplosion.blastRadius > 0f) {
                explodeRadius = impactExplosion.blastRadius;
            }
        }

        private void Start() {
            // Cache now while the owner exists
            CacheOwnerStats();
        }

        private void CacheOwnerStats() {
            GameObject owner = projectileController ? projectileController.owner : null;
            CharacterBody body = owner ? owner.GetComponent<CharacterBody>() : null;
            if (!body) return;

            cachedTeam = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.None;
            cachedDamage = body.damage;
            // The MoreMissile count is cached too, so the splash bonus survives the owner leaving.
            cachedIcbmCount = body.inventory ? body.inventory.GetItemCount(DLC1Content.Items.MoreMissile) : 0;
            hasCachedOwnerStats = true;
        }

        public void OnProjectileImpact(ProjectileImpactInfo impactInfo) {
            // Server only - client side will see damage replicate via vanilla damage popups
            if (hasDetonated || !NetworkServer.active) return;
            hasDetonated = true;

            Detonate(impactInfo.collider);
        }

        private void Detonate(Collider collider) {
            GameObject ownerObject = projectileController ? projectileController.owner : null;
            CharacterBody ownerBody = ownerObject ? ownerObject.GetComponent<CharacterBody>() : null;
            Vector3 blastPosition = transform.position;

            if (ownerBody) {
                if (!hasCachedOwnerStats) {
                    CacheOwnerStats();
                }
                if (affectsOwner) {
                    ApplySelfBlast(ownerBody, blastPosition);
                }
            }

            // jumper rockets deal no damage to enemies
            if (isJumper || (!ownerBody && !hasCachedOwnerStats)) return;
            ApplyEnemyDamage(ownerBody, ownerObject, blastPosition, collider);
        }

        /// <summary>
        /// Handles self-blast force and a small amount of self-inflicted armor-ignoring, non-lethal damage.
        /// </summary>
        private void ApplySelfBlast(CharacterBody ownerBody, Vector3 blastPosition) {
            CharacterMotor motor = ownerBody.characterMotor;
            if (!motor) return;

            Vector3 fromBlast = ownerBody.corePosition - blastPosition;
            float distance = fromBlast.magnitude;
            // Outside the radius: no push, no buff and no self damage.
            if (distance >= explodeRadius) return;

            // Falls back to straight up when the core sits on the blast point.
            Vector3 pushDirection = distance > 0.01f ? fromBlast / distance : Vector3.up;
            // full push up close, weaker further out
            float proximityScalar = Mathf.Min(1f / Mathf.Max(distance, 0.01f), 1f);
            float rocketJumpForce = StaticValues.rocketJumpForceMultiplier * proximityScalar;

            bool grounded = motor.isGrounded;
            // At d = 4, grounded gives 762.5 and airborne 2287.5; at point blank airborne 9150 is
            // clamped to 4500 per axis.
            float groundMultiplier = grounded ? 0.5f : 1.5f;
            Vector3 appliedForce = ClampComponents(pushDirection * rocketJumpForce * groundMultiplier, StaticValues.rocketJumpForceLimit);

            // Set to exactly one stack rather than stacked on each blast.
            if (!ownerBody.HasBuff(Modules.Buffs.rocketJumpingBuff)) {
                ownerBody.SetBuffCount(Modules.Buffs.rocketJumpingBuff.buffIndex, 1);
            }

            // Jumpers don't take self damage. Others do : scaled by how close the center got
            if (!isJumper && ownerBody.healthComponent) {
                // 35% of combined health at the centre, falling linearly to 0 at the edge: 1000
                // health at 3.5 of 7 gives 175.
                float selfCap = Mathf.Lerp(ownerBody.healthComponent.combinedHealth * selfDamageFraction, 0f, Mathf.Clamp01(distance / explodeRadius));

                if (selfCap > 0f) {
                    // NonLethal so it can never kill; no attacker and proc 0 so nothing is
                    // credited or triggered.
                    ownerBody.healthComponent.TakeDamage(new DamageInfo {
                        damage = selfCap,
                        force = Vector3.zero,
                        position = ownerBody.corePosition,
                        damageColorIndex = DamageColorIndex.Default,
                        crit = false,
                        attacker = null,
                        inflictor = null,
                        damageType = DamageType.NonLethal | DamageType.BypassArmor | DamageType.BypassBlock,
                        procCoefficient = 0.0f
                    });
                }
            }

            // server-authoritative force nudge - drives the jump
            motor.ApplyForce(appliedForce, true, false);
        }

        private void ApplyEnemyDamage(CharacterBody ownerBody, GameObject ownerObject, Vector3 blastPosition, Collider collider) {
            // Team comes from the live owner, then the cache, then the projectile's team filter.
            TeamIndex team = ownerBody && ownerBody.teamComponent ? ownerBody.teamComponent.teamIndex : cachedTeam;
            // fall back to the projectile's team filter if no team is known
            if (team == TeamIndex.None && projectileController && projectileController.teamFilter) {
                team = projectileController.teamFilter.teamIndex;
            }
            TeamMask enemyTeams = TeamMask.AllExcept(team);

            HurtBox directHitbox = collider ? collider.GetComponent<HurtBox>() : null;
            HealthComponent directTarget = directHitbox ? directHitbox.healthComponent : null;

            // 0 or 1 stacks give 1.0; 3 stacks give 2.0.
            int icbmCount = ownerBody ? ownerBody.inventory ? ownerBody.inventory.GetItemCount(DLC1Content.Items.MoreMissile) : 0 : cachedIcbmCount;
            float stackCoefficient = icbmCount > 1 ? 1.0f + 0.5f * (icbmCount - 1) : 1.0f; // +50% explosion per extra stack
            float ownerDamage = ownerBody ? ownerBody.damage : cachedDamage;
            float damage = rocketDamageCoefficient * ownerDamage * stackCoefficient;
            // Rolled once for the whole blast; always false once the owner is gone.
            bool crit = ownerBody && ownerBody.RollCrit();

            TeamMask teamFilter = enemyTeams;
            SphereSearch sphereSearch = new SphereSearch { radius = explodeRadius, mask = LayerIndex.entityPrecise.mask, origin = blastPosition };
            // Distinct entities keep multi-hurtbox bodies from being hit more than once.
            List<HurtBox> hurtBoxes = new List<HurtBox>(sphereSearch.RefreshCandidates().FilterCandidatesByHurtBoxTeam(teamFilter).FilterCandidatesByDistinctHurtBoxEntities().GetHurtBoxes());

            // The direct target is added only if it is on an enemy team.
            if (directTarget && directTarget.body && directTarget.body.teamComponent && teamFilter.HasTeam(directTarget.body.teamComponent.teamIndex)) {
                // add the direct hit target if we missed it during search
                if (!hurtBoxes.Exists(h => h.healthComponent == directTarget)) {
                    hurtBoxes.Add(directHitbox);
                }
            }

            foreach (HurtBox h in hurtBoxes) {
                HealthComponent healthComponent = h ? h.healthComponent : null;
                if (!healthComponent) continue;

                // use body position for damage / knockback so air enemies get hit from below
                Vector3 targetPosition = healthComponent.body ? healthComponent.body.corePosition : h.transform.position;
                Vector3 fromBlast = targetPosition - blastPosition;
                float distance = fromBlast.magnitude;
                bool isDirectHit = healthComponent == directTarget;
                // Splash scales from 1.0 at the centre to 0.6 at the edge (3.5 of 7 gives 0.8); a
                // direct hit always gets 1.0.
                float damageMultiplier = isDirectHit ? 1f : Mathf.Lerp(1f, StaticValues.rocketSplashMinimumFraction, Mathf.Clamp01(distance / explodeRadius));
                
                Vector3 pushDirection = distance > 0.01f ? fromBlast / distance : Vector3.up;

                DamageTypeCombo combo = DamageType.Generic;
                combo.damageSource = DamageSource.Primary;
                if (!isDirectHit) {
                    combo |= DamageType.AOE;
                }
                if (isAirStrike) {
                    combo |= DamageType.GiveSkullOnKill; // Airstrike kills build up bonus stocks
                }

                DamageInfo damageInfo = new DamageInfo {
                    damage = damage * damageMultiplier,
                    damageType = combo,
                    procCoefficient = 1f
                };
                damageInfo.crit = crit;
                damageInfo.inflictor = base.gameObject;
                damageInfo.attacker = ownerObject;
                damageInfo.position = targetPosition;
                // Knockback uses the same multiplier: at 0.8 that is 800 outward plus 640 up.
                damageInfo.force = pushDirection * (StaticValues.rocketEnemyKnockback * damageMultiplier) + Vector3.up * (StaticValues.rocketEnemyUpwardKnockback * damageMultiplier);
                damageInfo.damageColorIndex = DamageColorIndex.Default;

                if (isBazooka) {
                    DamageAPI.AddModdedDamageType(damageInfo, TF2SoldierPlugin.BazookaHit);
                }

                healthComponent.TakeDamage(damageInfo);
                // Invoked here so on-hit effects run for each target damaged directly through
                // TakeDamage.
                GlobalEventManager.instance.OnHitEnemy(damageInfo, healthComponent.gameObject);
            }
        }

        // Couldn't hurt to limit force to something super sane....
        private static Vector3 ClampComponents(Vector3 force, float limit) {
            force.x = Mathf.Clamp(force.x, -limit, limit);
            force.y = Mathf.Clamp(force.y, -limit, limit);
            force.z = Mathf.Clamp(force.z, -limit, limit);
            return force;
        }
    }
}
