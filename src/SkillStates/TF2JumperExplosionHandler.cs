/*
 * Turns a projectile's first impact into a rocket jump for its owner. If the owner's body is among
 * the same-team hurtboxes inside the blast radius, it is ungrounded, given the rocket-jumping buff
 * and a zero-damage NonLethal hit, and then pushed away from the impact point with distance
 * falloff and per-axis clamping.
 */
using EntityStates;
using RoR2;
using RoR2.Projectile;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TF2SoldierMod.SkillStates
{
	[RequireComponent(typeof(ProjectileController))]
	public class TF2JumperExplosionHandler : MonoBehaviour, IProjectileImpactBehavior
	{
		private ProjectileController projectileController;
		private float explodeRadius;
		/// <summary>
		/// Set on the first impact, so later impacts of the same projectile cause no second push.
		/// </summary>
		private bool hasDetonated = false;

		protected virtual void Awake()
		{
			projectileController = GetComponent<ProjectileController>();
			// Needs a ProjectileImpactExplosion on the same object, because its blastRadius is
			// both the search radius and the distance cutoff below.
			explodeRadius = GetComponent<ProjectileImpactExplosion>().blastRadius;
            hasDetonated = false;
		}

		public void OnProjectileImpact(ProjectileImpactInfo impactInfo)
		{
			if (!hasDetonated)
			{
				hasDetonated = true;
				Detonate();
			}
		}

		public void Detonate()
		{
			DetonateServer();
		}

		protected void DetonateServer()
		{
			CharacterBody body = projectileController.owner.GetComponent<CharacterBody>();

			// The mask holds only the projectile's team, so the search returns same-team
			// hurtboxes, one per entity.
			TeamMask teamMask = default;
			teamMask.AddTeam(projectileController.teamFilter.teamIndex);

			List<HurtBox> targetAllies = new SphereSearch
			{
				radius = explodeRadius,
				mask = LayerIndex.entityPrecise.mask,
				origin = transform.position,
			}.RefreshCandidates().FilterCandidatesByHurtBoxTeam(teamMask).FilterCandidatesByDistinctHurtBoxEntities().GetHurtBoxes().ToList();

			foreach (HurtBox ally in targetAllies)
			{
				Vector3 playerPos = body.corePosition;
				Vector3 projectilePos = transform.position;
				Vector3 forceDir = playerPos - projectilePos;

				// Only the owner's own body is pushed, so teammates that pass the search fail this
				// check.
				if (forceDir.magnitude < explodeRadius && ally.healthComponent.body == body)
				{
					Vector3 forceDirNormalized = forceDir.normalized;
					Vector3 pushScaleVec = new Vector3(Modules.StaticValues.rocketJumpForceMultiplier, Modules.StaticValues.rocketJumpForceMultiplier, Modules.StaticValues.rocketJumpForceMultiplier);

					// Force falls off as one over distance but never exceeds full strength: at 0.5
					// units the factor is 1, and at 4 units it is 0.25.
					Vector3 throwVector = Vector3.Scale(forceDirNormalized, pushScaleVec) * Mathf.Min(
						1f / Vector3.Distance(playerPos, projectilePos), 1);

					CharacterMotor characterMotor = body.characterMotor;

					characterMotor.Motor.ForceUnground();

					bool isGrounded = characterMotor.isGrounded;
					// Half strength if the motor still reports grounded after the unground call,
					// otherwise one and a half times.
					float multiplier = 0.5f;
					if (!isGrounded)
					{
						multiplier = 1.5f;
					}

					R2API.Networking.NetworkingHelpers.ApplyBuff(body, Modules.Buffs.rocketJumpingBuff.buffIndex, 1, -1f);

					DamageInfo damageInfo = new DamageInfo();
					damageInfo.damage = body.healthComponent.combinedHealth * 0;
					damageInfo.force = Vector3.zero;
					damageInfo.position = body.corePosition;
					damageInfo.damageColorIndex = DamageColorIndex.Default;
					damageInfo.crit = false;
					damageInfo.attacker = null;
					damageInfo.inflictor = null;
					damageInfo.damageType = DamageType.NonLethal | DamageType.SelfHauntReturnHalf;
					damageInfo.procCoefficient = 0;
					damageInfo.procChainMask = default;

					R2API.Networking.NetworkingHelpers.DealDamage(damageInfo, body.mainHurtBox, true, false, false);

					Vector3 fullVelocity = throwVector * multiplier;
					// Each axis is clamped on its own: with a limit of 40, (50, -60, 10) becomes
					// (40, -40, 10).
					float limit = Modules.StaticValues.rocketJumpForceLimit;
					if (Mathf.Abs(fullVelocity.x) > limit)
					{
						if (fullVelocity.x < 0) fullVelocity.x = -limit;
						else fullVelocity.x = limit;
					}
					if (Mathf.Abs(fullVelocity.y) > limit)
					{
						if (fullVelocity.y < 0) fullVelocity.y = -limit;
						else fullVelocity.y = limit;
					}
					if (Mathf.Abs(fullVelocity.z) > limit)
					{
						if (fullVelocity.z < 0) fullVelocity.z = -limit;
						else fullVelocity.z = limit;
					}

					body.characterMotor.ApplyForce(fullVelocity, false, false);
				}
			}
		}
	}
}
