namespace TF2SoldierMod.Modules {
    internal static class StaticValues {
        // Rocket / charged rocket splash base damage
        internal const float rocketDamageCoefficient = 6.0f;

        // Bazooka rocket : 7 base, slight outward trajectory spread
        internal const float bazookaDamageCoefficient = 7.0f;
        internal const float bazookaMaxAngleVariance = 4f;

        // Bazooka burst debuff : each stack left by an earlier Bazooka hit raises the next ones
        internal const float bazookaBurstInitialModifier = 1.5f;
        internal const float bazookaBurstSubsequentModifier = 0.5f;
        internal const float bazookaBurstDuration = 1.0f;

        // Rocket Jumper rockets deal no damage
        internal const float rocketJumperDamageCoefficient = 0.0f;

        // Airstrike
        internal const float airStrikeDamageCoefficient = 4.0f;
        /// <summary>
        /// Skulls are divided by this with integer division, so partial sets give no stock.
        /// </summary>
        internal const int airStrikeKillsThreshold = 6;

        // Rocket flight and blast
        internal const float rocketSpeed = 70f;
        /// <summary>
        /// Used only when the projectile's impact explosion has no positive radius of its own.
        /// </summary>
        internal const float rocketBlastRadius = 7f;
        /// <summary>
        /// The splash multiplier at the edge of the blast; a direct hit always takes full damage.
        /// </summary>
        internal const float rocketSplashMinimumFraction = 0.6f;

        // Enemy knockback on rocket hits
        internal const float rocketEnemyKnockback = 1000f;
        internal const float rocketEnemyUpwardKnockback = 800f;

        // Owner splash against yourself : at most this fraction of your health
        internal const float rocketSelfDamageFraction = 0.35f;

        // Owner blast push
        internal const float rocketJumpForceMultiplier = 6100f;
        internal const float rocketJumpForceLimit = 4500f;

        internal const float rocketJumpingArmor = 25f;

        // Banners
        internal const float bannerDuration = 15f;
        internal const float bannerRadius = 30f;

        // Conch
        internal const float conchMoveSpeedMultiplier = 1.5f;                 // +50% move speed
        internal const float conchLifestealFraction = 0.2f;                   // 20% of damage dealt while buffed is healed back

        // Buff Banner
        internal const float buffBannerAttackSpeedMultiplier = 1.5f;

        // Battalion's Backup armor buff
        internal const float battalionsArmorAmount = 200f;

        // Death resistance
        internal const float deathResistDuration = 7.5f;
        internal const float deathResistCooldownDuration = 30f;

        internal const float miniCritMultiplier = 1.5f;

        // Shotgun
        internal const float shotgunDamageCoefficient = 0.65f;

        // Reserve Shooter
        internal const float reserveShooterDamageCoefficient = 0.5f;
        internal const float reserveShooterStunChance = 10f;
        internal const float reserveShooterDeathMarkDuration = 5f;

        // Mantreads
        internal const float manntreadsMinDamageCoefficient = 15f;
        internal const float manntreadsMaxDamageCoefficient = 40f;
        internal const float manntreadsVelocityThreshold = 30f;
        internal const float manntreadsVelocityMaximum = 60f;
        internal const float manntreadsRadius = 4f;
        internal const float manntreadsFallScreamVelocity = -55f;             // fall SFX past this downward velocity

        // Parachute
        internal const float parachuteDamageMultiplier = 1.2f;
        internal const float parachuteAttackSpeedMultiplier = 1.2f;
        internal const float parachuteTargetFallSpeed = -4f;
        internal const float parachuteDeceleration = 80f;

        // Shovel
        internal const float shovelDamageCoefficient = 1.5f;
        internal const float shovelJumpingDamageCoefficient = 25f;

        // Whip
        internal const float whipDamageCoefficient = 2f;
        internal const float whipBuffDuration = 40f;
        internal const float whipBuffAttackBonus = 0.5f;
        internal const float whipBuffDamageMultiplier = 1.25f;
        internal const int whipBuffJumpBonus = 1;
        internal const float whipBuffSpeedMultiplier = 1.5f;
        internal const float whipBuffCritBonus = 30f;
        internal const float whipLeaderDamagePerAlly = 0.25f;
        internal const float whipLeaderRadius = 20f;
        internal const float whipAllyRadius = 5f;

        // Katana
        internal const float katanaDamageCoefficient = 5f;
        internal const float katanaDamageMultiplier = 5f;
        internal const float katanaHealingHitCoefficient = 0.05f; 
        internal const float katanaHealingKillCoefficient = 0.4f; 
        internal const float katanaOverhealEfficiency = 0.5f;
        internal const float katanaEliteStealDuration = 90f;
        internal const float katanaChanceCoefficient = 0.2f;

        internal const float fallDamageResistance = 0.4f;                     // 40% fall damage avoided while active
    }
}
