using RoR2;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;
using TF2SoldierMod.Modules;

namespace TF2SoldierMod.Components {
    /// <summary>
    /// Per-body TF2 soldier behavior controller.
    ///
    /// Keeps the visible gear (child-locator toggling) in sync with the body's current skillset,
    /// and drives the passive Mantreads, parachute, Airstrike and whip behaviours.
    /// </summary>
    public class SoldierBodyController : MonoBehaviour {
        /// <summary>
        /// Loadout and body flags re-sync every 0.5 s rather than every physics step, so a skill
        /// swap shows up within half a second.
        /// </summary>
        private const float PollInterval = 0.5f; // how often we re-sync state
        private CharacterBody body;
        private CharacterMotor motor;
        private SkillLocator skillLocator;
        private ChildLocator childLocator;
        private float pollTimer;
        private float allyScanTimer;
        private bool isFalling;

        /// <summary>
        /// The time the chute's Retract animation is given before the chute is hidden.
        /// </summary>
        private const float ChuteRetractTime = 1f;
        private float chuteHideTimer;

        // last known skill assignments, lets us notice when a skill gets swapped around
        private SkillDef lastPrimary;
        private SkillDef lastSecondary;
        private SkillDef lastUtility;
        private SkillDef lastSpecial;

        /// <summary>
        /// Stays false until a child locator has been found, so a missing model makes later polls
        /// retry even when no skill changed.
        /// </summary>
        private bool loadoutApplied;

        private void Awake() {
            body = GetComponent<CharacterBody>();
            motor = GetComponent<CharacterMotor>();
            skillLocator = GetComponent<SkillLocator>();
        }

        private void Start() {
            // apply once up-front so the model matches the loadout for the very first frame
            ApplyLoadout(true);
        }

        /// <summary>
        /// Looked up lazily because the model may not exist yet; the result can still be null and
        /// callers must check it.
        /// </summary>
        private ChildLocator GetChildLocator() {
            if (!childLocator) {
                ModelLocator modelLocator = GetComponent<ModelLocator>();
                if (modelLocator && modelLocator.modelTransform) {
                    childLocator = modelLocator.modelTransform.GetComponent<ChildLocator>();
                }
            }
            return childLocator;
        }

        // Mantreads equipped in the secondary slot
        private bool HasMantreads => TF2SoldierPlugin.SkillIs(skillLocator ? skillLocator.secondary : null, "SYTAVIO_SOLDIERTF2_BODY_SECONDARY_MANNTREADS_NAME");

        // Airstrike equipped in the primary slot
        private bool HasAirStrike => TF2SoldierPlugin.SkillIs(skillLocator ? skillLocator.primary : null, "SYTAVIO_SOLDIERTF2_BODY_PRIMARY_AIRSTRIKE_NAME");

        private void FixedUpdate() {
            if (!body) return;

            // The retracted chute is hidden once its animation has played, unless it was deployed
            // again meanwhile.
            if (chuteHideTimer > 0f) {
                chuteHideTimer -= Time.fixedDeltaTime;
                if (chuteHideTimer <= 0f) Helpers.SetChildActive(GetChildLocator(), "BaseJumperChute", body.HasBuff(Modules.Buffs.parachuteBuff));
            }

            pollTimer -= Time.fixedDeltaTime;
            if (pollTimer <= 0f) {
                pollTimer = PollInterval;
                ApplyLoadout(false);
                UpdateBodyFlags();
            }

            if (motor && body.hasEffectiveAuthority) {
                // Mantreads fall SFX
                if (HasMantreads) {
                    // isFalling latches so the sound plays once per fall and resets only on
                    // landing.
                    if (!motor.isGrounded && motor.velocity.y < StaticValues.manntreadsFallScreamVelocity && !isFalling) {
                        Util.PlaySound("MannTreadFallSound", gameObject);
                        isFalling = true;
                    }
                    if (motor.isGrounded) {
                        isFalling = false;
                    }
                }

                // Parachute fall speed control (authority, requires the buff)
                if (body.HasBuff(Modules.Buffs.parachuteBuff)) {
                    // With a 0.02 s fixed step speed changes by 1.6 per step, so -40 reaches -4 in
                    // about 23 steps. Upward velocity is left alone so jumps aren't damped.
                    float targetFallSpeed = StaticValues.parachuteTargetFallSpeed;
                    float deceleration = StaticValues.parachuteDeceleration;
                    float y = motor.velocity.y;
                    if (y < 0f) {
                        y = Mathf.MoveTowards(y, targetFallSpeed, deceleration * Time.fixedDeltaTime);
                        motor.velocity = new Vector3(motor.velocity.x, y, motor.velocity.z);
                    }
                }
            }

            // Airstrike : bonus stocks = bandit skull stacks / 6
            if (HasAirStrike && skillLocator && skillLocator.primary) {
                int banditCount = body.GetBuffCount(RoR2Content.Buffs.BanditSkull);
                skillLocator.primary.SetBonusStockFromBody(banditCount / StaticValues.airStrikeKillsThreshold);
            }

            // Buff counts are written only on the server.
            if (NetworkServer.active) {
                allyScanTimer -= Time.fixedDeltaTime;
                if (allyScanTimer <= 0f) {
                    allyScanTimer = 0.5f;
                    UpdateMotivatedAllies();
                }
            }
        }

        /// <summary>
        /// Mantreads make the body immune to fall damage.
        /// </summary>
        private void UpdateBodyFlags() {
            if (HasMantreads) {
                body.bodyFlags |= CharacterBody.BodyFlags.IgnoreFallDamage;
            } else {
                body.bodyFlags &= ~CharacterBody.BodyFlags.IgnoreFallDamage;
            }
        }

        // Counts nearby allies holding the whip buff.
        private void UpdateMotivatedAllies() {
            if (!body.teamComponent) return;

            int count = 0;
            // Comparing squared distances against 400 avoids a square root per ally.
            float radius = StaticValues.whipLeaderRadius;
            foreach (TeamComponent tc in TeamComponent.GetTeamMembers(body.teamComponent.teamIndex)) {
                CharacterBody member = tc ? tc.body : null;
                if (!member || member == body) continue;
                if (!member.HasBuff(Modules.Buffs.whipBuff)) continue;
                if ((member.corePosition - body.corePosition).sqrMagnitude > radius * radius) continue;
                count++;
            }

            // Written only on change to avoid redundant buff updates every scan.
            if (body.GetBuffCount(Modules.Buffs.whipHeadBuff) != count) {
                body.SetBuffCount(Modules.Buffs.whipHeadBuff.buffIndex, count);
            }
        }

        private void ApplyLoadout(bool force) {
            if (!skillLocator) return;

            SkillDef pDef = skillLocator.primary ? skillLocator.primary.skillDef : null;
            SkillDef sDef = skillLocator.secondary ? skillLocator.secondary.skillDef : null;
            SkillDef uDef = skillLocator.utility ? skillLocator.utility.skillDef : null;
            SkillDef xDef = skillLocator.special ? skillLocator.special.skillDef : null;

            // Skips when the skills are unchanged and gear was already shown; force bypasses this
            // on the first frame.
            if (!force && loadoutApplied && pDef == lastPrimary && sDef == lastSecondary && uDef == lastUtility && xDef == lastSpecial) {
                return;
            }

            ChildLocator locator = GetChildLocator();
            if (!locator) return;

            // Recorded only after a locator is found, so a body without a model retries on the
            // next poll.
            lastPrimary = pDef;
            lastSecondary = sDef;
            lastUtility = uDef;
            lastSpecial = xDef;
            loadoutApplied = true;

            // hide everything first, then re-show only what this body's skillset calls for
            foreach (string pack in Helpers.packChildren) Helpers.SetChildActive(locator, pack, false);
            foreach (string primary in Helpers.primaryChildren) Helpers.SetChildActive(locator, primary, false);
            foreach (string secondary in Helpers.secondaryChildren) Helpers.SetChildActive(locator, secondary, false);
            foreach (string utility in Helpers.utilityChildren) Helpers.SetChildActive(locator, utility, false);
            foreach (string special in Helpers.specialChildren) Helpers.SetChildActive(locator, special, false);

            // Only the pack and primary gear are re-shown; secondary, utility and special children
            // stay hidden here. The chute follows the parachute buff.
            Helpers.SetChildActive(locator, Helpers.PackChildName(body), true);
            Helpers.SetChildActive(locator, Helpers.PrimaryChildName(body), true);
            Helpers.SetChildActive(locator, "BaseJumperChute", body.HasBuff(Modules.Buffs.parachuteBuff));
        }

        /// <summary>
        /// Swaps the parachute between its carried (idle) state and its deployed state, with sound
        /// and animation.
        /// </summary>
        public static void SetParachuteDeployed(CharacterBody body, bool deployed) {
            if (!body) return;

            SoldierBodyController controller = body.GetComponent<SoldierBodyController>();
            ChildLocator locator = controller ? controller.GetChildLocator() : null;
            if (!locator) return;

            Transform chute = locator.FindChild("BaseJumperChute");
            if (!chute) return;

            Util.PlaySound(deployed ? "ParachuteOpenSound" : "ParachuteCloseSound", body.gameObject);

            // Activated before playing, since an Animator on an inactive object doesn't run; for
            // the same reason it is hidden only after the retract has had time to play.
            if (deployed) {
                chute.gameObject.SetActive(true);
                PlayChuteAnimation(chute, "Deploy", "Deploy");
            } else {
                PlayChuteAnimation(chute, "Retract", "Retract");
                controller.chuteHideTimer = ChuteRetractTime;
            }
        }

        /// <summary>
        /// Does nothing if there is no Animator or the layer is missing; otherwise restarts the
        /// state from time zero on the layer of the same name.
        /// </summary>
        private static void PlayChuteAnimation(Transform chute, string layerName, string stateName) {
            Animator animator = chute.GetComponent<Animator>();
            if (!animator) return;

            int layerIndex = animator.GetLayerIndex(layerName);
            if (layerIndex < 0) return;

            animator.speed = 1f;
            animator.Update(0f);
            animator.PlayInFixedTime(stateName, layerIndex, 0f);
        }
    }
}
