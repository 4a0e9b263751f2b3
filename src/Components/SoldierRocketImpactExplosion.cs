using EntityStates;
using RoR2;
using RoR2.Projectile;
using TF2SoldierMod.Modules;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Rendering;

namespace TF2SoldierMod.Components {
    /// <summary>
    /// Rocket impact : the visuals only. All damage + self blast work is done by
    /// <see cref="TF2ExplosionHandler"/> on the same projectile.
    /// </summary>
    public class SoldierRocketImpactExplosion : ProjectileImpactExplosion {
        /// <summary>
        /// Left empty so the base class deals no damage; the handler applies it once, avoiding
        /// double hits.
        /// </summary>
        public override void PerformDamage() {
            // no-op : the handler deals the damage.
        }
    }
}
