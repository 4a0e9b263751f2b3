/*
 * Builds seven rocket projectile prefabs at load time. Each one is a clone of the stock Commando
 * grenade with its spin and gravity removed, its impact behaviour replaced by
 * SoldierRocketImpactExplosion, and a TF2ExplosionHandler that holds that variant's damage
 * coefficient and flags. The results are kept in static fields and added to
 * Prefabs.projectilePrefabs. RegisterProjectiles loads the shared ghost before building any
 * rocket, because CreateRocket reads the ghostPrefab field at build time. FireRocket launches any
 * of these prefabs with zero damage and force, so each variant's coefficient lives only on its
 * TF2ExplosionHandler.
 */
using RoR2;
using R2API;
using UnityEngine;
using UnityEngine.Networking;
using RoR2.Projectile;
using EntityStates.VagrantMonster;
using TF2SoldierMod.Components;

namespace TF2SoldierMod.Modules
{
    static class Projectiles
    {
        internal static GameObject rocketPrefab;
        internal static GameObject rocketJumperPrefab;
        internal static GameObject airStrikeRocketPrefab;
        internal static GameObject bazookaRocketPrefab;

        /// <summary>
        /// Each ICBM prefab is built exactly like its plain counterpart except that affectsOwner is
        /// false.
        /// </summary>
        internal static GameObject icbmBazookaRocketPrefab;
        internal static GameObject icbmRocketPrefab;
        internal static GameObject icbmAirStrikeRocketPrefab;

        /// <summary>
        /// The shared visual ghost. It is null when the asset bundle has no "SoldierRocket" asset,
        /// and then the rockets keep the ghost cloned from the grenade.
        /// </summary>
        private static GameObject ghostPrefab;

        internal static void RegisterProjectiles()
        {
            // This must be assigned before the CreateRocket calls below, because CreateRocket only
            // installs the ghost if this field is already set.
            ghostPrefab = CreateGhostPrefab("SoldierRocket");

            // The four flags after the coefficient are isBazooka, isAirStrike, isJumper and
            // affectsOwner. For example, the plain rocket passes false, false, false, true, and
            // its ICBM twin passes false, false, false, false.
            rocketPrefab = CreateRocket("SoldierRocketProjectile", Assets.rocketExplosionEffect, StaticValues.rocketDamageCoefficient, false, false, false, true);
            icbmRocketPrefab = CreateRocket("SoldierICBMRocketProjectile", Assets.rocketExplosionEffect, StaticValues.rocketDamageCoefficient, false, false, false, false);

            bazookaRocketPrefab = CreateRocket("SoldierBazookaProjectile", Assets.rocketExplosionEffect, StaticValues.bazookaDamageCoefficient, true, false, false, true);
            icbmBazookaRocketPrefab = CreateRocket("SoldierICBMBazookaProjectile", Assets.rocketExplosionEffect, StaticValues.bazookaDamageCoefficient, true, false, false, false);
            
            airStrikeRocketPrefab = CreateRocket("SoldierAirStrikeProjectile", Assets.airStrikeExplosionEffect, StaticValues.airStrikeDamageCoefficient, false, true, false, true);
            icbmAirStrikeRocketPrefab = CreateRocket("SoldierICBMAirStrikeProjectile", Assets.airStrikeExplosionEffect, StaticValues.airStrikeDamageCoefficient, false, true, false, false);

            // This is the only variant with isJumper set, and it has no ICBM twin.
            rocketJumperPrefab = CreateRocket("SoldierRocketJumperProjectile", Assets.rocketJumperExplosionEffect, StaticValues.rocketJumperDamageCoefficient, false, false, true, true);

            // A new variant needs its own AddProjectile call here, or it will never reach
            // Prefabs.projectilePrefabs.
            AddProjectile(rocketPrefab);
            AddProjectile(icbmRocketPrefab);
            AddProjectile(bazookaRocketPrefab);
            AddProjectile(icbmBazookaRocketPrefab);
            AddProjectile(airStrikeRocketPrefab);
            AddProjectile(icbmAirStrikeRocketPrefab);
            AddProjectile(rocketJumperPrefab);

        }

        /// <summary>
        /// Appends to the list owned by Prefabs, with no null or duplicate check.
        /// </summary>
        internal static void AddProjectile(GameObject projectileToAdd)
        {
            Prefabs.projectilePrefabs.Add(projectileToAdd);
        }

        #region projectiles
        /// <summary>
        /// Every variant gets the same physics, lifetime and blast radius; only the effect, the
        /// coefficient and the four flags differ. The flags are simply copied onto
        /// TF2ExplosionHandler.
        /// </summary>
        private static GameObject CreateRocket(string name, GameObject explosionEffect, float damageCoefficient, bool isBazooka, bool isAirStrike, bool isJumper, bool affectsOwner)
        {
            GameObject rocketPrefab = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/Projectiles/CommandoGrenadeProjectile"), name);

            ProjectileDamage projectileDamage = rocketPrefab.GetComponent<ProjectileDamage>();
            projectileDamage.damageType = DamageType.Generic;
            // Every variant is tagged with the Primary damage source, whichever skill fires it.
            projectileDamage.damageType.damageSource = DamageSource.Primary;

            // Zero torque and no randomization remove the grenade's tumble in flight.
            ApplyTorqueOnStart applyTorqueOnStart = rocketPrefab.GetComponent<ApplyTorqueOnStart>();
            if (applyTorqueOnStart)
            {
                applyTorqueOnStart.localTorque = Vector3.zero;
                applyTorqueOnStart.randomize = false;
            }
            // AntiGravityForce is added if the grenade lacks it. Its rigidbody is wired to the
            // prefab's own Rigidbody, and a coefficient of 1 offsets gravity in full, giving a
            // straight flight path.
            AntiGravityForce antiGravityForce = rocketPrefab.GetComponent<AntiGravityForce>();
            if (!antiGravityForce)
            {
                antiGravityForce = rocketPrefab.AddComponent<AntiGravityForce>();
            }
            antiGravityForce.rb = rocketPrefab.GetComponent<Rigidbody>();
            antiGravityForce.antiGravityCoefficient = 1f;

            // The grenade's own impact component is removed first so that the prefab ends up with
            // only one ProjectileImpactExplosion, the subclass added next.
            ProjectileImpactExplosion projectileImpactExplosion = rocketPrefab.GetComponent<ProjectileImpactExplosion>();
            if (projectileImpactExplosion)
            {
                Object.DestroyImmediate(projectileImpactExplosion);
            }
            ProjectileImpactExplosion rocketImpactExplosion = rocketPrefab.AddComponent<SoldierRocketImpactExplosion>();
            rocketImpactExplosion.blastRadius = StaticValues.rocketBlastRadius;
            // Blast damage, proc coefficient and bonus force are zeroed and no explosionEffect is
            // set. The base blast therefore deals nothing, and only impactEffect plays on contact.
            rocketImpactExplosion.blastDamageCoefficient = 0;
            rocketImpactExplosion.blastProcCoefficient = 0f;
            rocketImpactExplosion.bonusBlastForce = Vector3.zero;
            rocketImpactExplosion.falloffModel = BlastAttack.FalloffModel.None;
            rocketImpactExplosion.fireChildren = false;
            rocketImpactExplosion.childrenCount = 0;
            rocketImpactExplosion.childrenProjectilePrefab = null;
            rocketImpactExplosion.explosionEffect = null;
            rocketImpactExplosion.impactEffect = explosionEffect;
            rocketImpactExplosion.destroyOnEnemy = true;
            rocketImpactExplosion.destroyOnWorld = true;
            rocketImpactExplosion.impactOnWorld = true;
            // A rocket lives 12 seconds unless it hits an enemy or the world first.
            // lifetimeAfterImpact of 0 with timerAfterImpact makes it end on the impact itself.
            rocketImpactExplosion.lifetime = 12f;
            rocketImpactExplosion.lifetimeAfterImpact = 0f;
            rocketImpactExplosion.lifetimeRandomOffset = 0f;
            rocketImpactExplosion.timerAfterImpact = true;
            rocketImpactExplosion.offsetForLifetimeExpiredSound = 0f;

            TF2ExplosionHandler explosionHandlerComponent = rocketPrefab.AddComponent<TF2ExplosionHandler>();
            explosionHandlerComponent.rocketDamageCoefficient = damageCoefficient;
            explosionHandlerComponent.isBazooka = isBazooka;
            explosionHandlerComponent.isAirStrike = isAirStrike;
            explosionHandlerComponent.isJumper = isJumper;
            explosionHandlerComponent.affectsOwner = affectsOwner;


            // The loaded ghost replaces the grenade's ghost only when loading succeeded. The empty
            // startSound silences the grenade's launch sound.
            ProjectileController projectileController = rocketPrefab.GetComponent<ProjectileController>();
            if (ghostPrefab)
            {
                projectileController.ghostPrefab = ghostPrefab;
            }
            projectileController.startSound = "";

            return rocketPrefab;
        }

        /// <summary>
        /// Every prefab passed in travels at StaticValues.rocketSpeed, and rotation alone sets the
        /// flight direction.
        /// </summary>
        internal static void FireRocket(GameObject prefab, Vector3 origin, Quaternion rotation, GameObject owner)
        {
            // Zero damage and force here; the last argument is the speed override.
            ProjectileManager.instance.FireProjectile(prefab, origin, rotation, owner, 0f, 0f, false, DamageColorIndex.Default, null, StaticValues.rocketSpeed);
        }
        #endregion projectiles

        private static GameObject CreateGhostPrefab(string ghostName)
        {
            // Returns null when the bundle has no asset by this name, which leaves CreateRocket
            // keeping the cloned grenade ghost.
            GameObject ghostPrefab = Assets.mainAssetBundle.LoadAsset<GameObject>(ghostName);
            if (!ghostPrefab) return null;
            // The controller is added only if absent, so calling this twice on the same asset does
            // not stack controllers.
            if (!ghostPrefab.GetComponent<ProjectileGhostController>()) ghostPrefab.AddComponent<ProjectileGhostController>();

            Assets.ConvertAllRenderersToHopooShader(ghostPrefab);

            return ghostPrefab;
        }
    }
}
