// Stand-in for the game's entity states (EntityStates.EntityState, BaseState, BaseSkillState,
// GenericCharacterMain, Idle) and RoR2.EntityStateMachine. Not the real game: a plain state machine whose
// changes happen at the start of its next step, and a main state that reads input, runs skills and jumps.
using System;
using System.Linq;
using RoR2;
using StandIn;
using UnityEngine;
using UnityEngine.Networking;

namespace EntityStates
{
    public enum InterruptPriority { Any, Skill, PrioritySkill, Pain, Stun, Frozen, Vehicle, Death }

    public struct SerializableEntityStateType
    {
        public Type stateType;

        public SerializableEntityStateType(Type stateType) { this.stateType = stateType; }

        public EntityState Instantiate() => stateType != null ? (EntityState)Activator.CreateInstance(stateType) : null;
    }

    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge;

        public GameObject gameObject => outer.gameObject;
        public Transform transform => outer.transform;
        public CharacterBody characterBody => gameObject.GetComponent<CharacterBody>();
        public CharacterMotor characterMotor => gameObject.GetComponent<CharacterMotor>();
        public SkillLocator skillLocator => gameObject.GetComponent<SkillLocator>();
        public InputBankTest inputBank => gameObject.GetComponent<InputBankTest>();
        public HealthComponent healthComponent => gameObject.GetComponent<HealthComponent>();
        public ModelLocator modelLocator => gameObject.GetComponent<ModelLocator>();
        public bool isAuthority => !characterBody || characterBody.hasEffectiveAuthority;

        public virtual void OnEnter() { }
        public virtual void OnExit() { }
        public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;
        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;
        public virtual void OnSerialize(NetworkWriter writer) { }
        public virtual void OnDeserialize(NetworkReader reader) { }

        public Transform GetModelTransform() => modelLocator ? modelLocator.modelTransform : null;
        public Animator GetModelAnimator() => GetModelTransform() ? GetModelTransform().GetComponent<Animator>() : null;
        public Ray GetAimRay() => inputBank ? inputBank.GetAimRay() : new Ray(transform.position, transform.forward);

        public void PlayAnimation(string layerName, string animationStateName, string playbackRateParam, float duration, float transition = 0f)
        {
            Animator animator = GetModelAnimator();
            // Plays the named state on layer 0 and ignores layerName, playbackRateParam and
            // duration, unlike the game, which looks up the named layer and sets the rate
            // parameter so that the clip fills the given duration.
            if (animator) animator.Play(animationStateName, 0);
        }
    }

    public class Idle : EntityState { }

    public class BaseState : EntityState
    {
        public float attackSpeedStat = 1f;
        public float damageStat;
        public float critStat;
        public float moveSpeedStat;

        public bool isGrounded => characterMotor && characterMotor.isGrounded;

        public override void OnEnter()
        {
            base.OnEnter();
            if (!characterBody) return;
            attackSpeedStat = characterBody.attackSpeed;
            damageStat = characterBody.damage;
            critStat = characterBody.crit;
            moveSpeedStat = characterBody.moveSpeed;
        }

        public bool HasBuff(BuffDef buffDef) => characterBody && characterBody.HasBuff(buffDef);
        public bool RollCrit() => characterBody && Util.CheckRoll(critStat, characterBody.master);
        /// <summary>
        /// Does nothing in this stub, unlike the game, where recoil kicks the camera's aim by a
        /// random amount within these ranges.
        /// </summary>
        public void AddRecoil(float verticalMin, float verticalMax, float horizontalMin, float horizontalMax) { }

        public HitBoxGroup FindHitBoxGroup(string groupName)
        {
            Transform model = GetModelTransform();
            return model ? model.GetComponents<HitBoxGroup>().FirstOrDefault(g => g.groupName == groupName) : null;
        }
    }

    public class BaseSkillState : BaseState
    {
        public GenericSkill activatorSkillSlot;

        /// <summary>Whether the button of the slot that started this state is still held.</summary>
        public bool IsKeyDownAuthority()
        {
            SkillLocator locator = skillLocator;
            InputBankTest input = inputBank;
            if (!locator || !input || !activatorSkillSlot) return false;
            if (activatorSkillSlot == locator.primary) return input.skill1.down;
            if (activatorSkillSlot == locator.secondary) return input.skill2.down;
            if (activatorSkillSlot == locator.utility) return input.skill3.down;
            return activatorSkillSlot == locator.special && input.skill4.down;
        }
    }

    /// <summary>The "Body" machine's main state: input, skills, jumps and the move wish.</summary>
    public class GenericCharacterMain : BaseState
    {
        public bool jumpInputReceived;
        public bool sprintInputReceived;
        public Vector3 moveVector;

        public bool hasInputBank => inputBank;

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            GatherInputs();
            if (!healthComponent || !healthComponent.alive) return;
            if (hasInputBank && skillLocator)
            {
                HandleSkill(skillLocator.primary, inputBank.skill1);
                HandleSkill(skillLocator.secondary, inputBank.skill2);
                HandleSkill(skillLocator.utility, inputBank.skill3);
                HandleSkill(skillLocator.special, inputBank.skill4);
            }
            if (characterBody) characterBody.isSprinting = sprintInputReceived && moveVector.sqrMagnitude > 0f;
            if (characterMotor) characterMotor.moveDirection = moveVector;
            ProcessJump();
        }

        private static void HandleSkill(GenericSkill skill, ButtonState button)
        {
            if (skill && button.down && (!skill.mustKeyPress || button.justPressed)) skill.ExecuteIfReady();
        }

        public void GatherInputs() => On.EntityStates.GenericCharacterMain.Chain_GatherInputs(GatherInputsOrig)(this);

        private static void GatherInputsOrig(GenericCharacterMain self)
        {
            if (!self.hasInputBank) return;
            self.moveVector = self.inputBank.moveVector;
            self.jumpInputReceived = self.inputBank.jump.justPressed;
            self.sprintInputReceived = self.inputBank.sprint.down;
        }

        public void ProcessJump() => On.EntityStates.GenericCharacterMain.Chain_ProcessJump(ProcessJumpOrig)(this);

        private static void ProcessJumpOrig(GenericCharacterMain self)
        {
            CharacterMotor motor = self.characterMotor;
            if (!self.jumpInputReceived || !motor || !self.characterBody || motor.jumpCount >= self.characterBody.maxJumpCount) return;
            self.jumpInputReceived = false;
            motor.jumpCount++;
            ApplyJumpVelocity(motor, self.characterBody, 1f, 1f, false);
            EventLog.Write($"{self.characterBody.name} jumped: velocity {motor.velocity}");
        }

        public static void ApplyJumpVelocity(CharacterMotor characterMotor, CharacterBody characterBody, float horizontalBonus, float verticalBonus, bool vault = false) =>
            On.EntityStates.GenericCharacterMain.Chain_ApplyJumpVelocity(ApplyJumpVelocityOrig)(characterMotor, characterBody, horizontalBonus, verticalBonus, vault);

        /// <summary>Vertical speed from jumpPower; horizontal speed from the move wish at move speed.</summary>
        private static void ApplyJumpVelocityOrig(CharacterMotor characterMotor, CharacterBody characterBody, float horizontalBonus, float verticalBonus, bool vault)
        {
            Vector3 horizontal = characterMotor.moveDirection * (characterBody.moveSpeed * horizontalBonus);
            characterMotor.velocity = new Vector3(horizontal.x, characterBody.jumpPower * verticalBonus, horizontal.z);
        }
    }
}

namespace EntityStates.Commando.CommandoWeapon
{
    public class FirePistol2 : BaseSkillState
    {
        public static GameObject muzzleEffectPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/MuzzleFlashes/MuzzleflashPistol");
        public static GameObject hitEffectPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/ImpactEffects/HitsparkCommando");
    }
}

namespace EntityStates.VagrantMonster
{
    /// <summary>Nothing here is called; the namespace exists for the mod's using directive.</summary>
    internal static class NamespaceMarker { }
}

namespace RoR2
{
    using EntityStates;

    public class EntityStateMachine : MonoBehaviour
    {
        public string customName;
        public SerializableEntityStateType initialStateType;
        public SerializableEntityStateType mainStateType;
        public EntityState state;
        private EntityState nextState;

        public static EntityStateMachine FindByCustomName(GameObject gameObject, string customName) =>
            gameObject.GetComponents<EntityStateMachine>().FirstOrDefault(m => m.customName == customName);

        public void SetNextState(EntityState newState)
        {
            newState.outer = this;
            nextState = newState;
        }

        public void SetNextStateToMain() => SetNextState(mainStateType.Instantiate());

        public bool SetInterruptState(EntityState newState, InterruptPriority priority)
        {
            if (state != null && state.GetMinimumInterruptPriority() > priority) return false;
            SetNextState(newState);
            return true;
        }

        private void Start()
        {
            if (state == null && nextState == null) SetNextState(initialStateType.Instantiate());
        }

        private void FixedUpdate()
        {
            if (nextState != null)
            {
                EntityState entering = nextState;
                nextState = null;
                state?.OnExit();
                state = entering;
                EventLog.Write($"{name} {customName}: {entering.GetType().Name}");
                entering.OnEnter();
            }
            state?.FixedUpdate();
        }
    }
}
