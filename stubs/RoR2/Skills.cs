// Stand-in for the game's skills (RoR2.GenericSkill, SkillLocator, RoR2.Skills.SkillDef, ReloadSkillDef,
// SkillFamily, SkillCatalog). Not the real game: plain stock, recharge and reload grace, and execution
// of a skill's state on its named state machine.
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.Skills
{
    public class SkillDef : ScriptableObject
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public Sprite icon;
        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public int baseMaxStock = 1;
        public float baseRechargeInterval;
        public bool beginSkillCooldownOnSkillEnd;
        public bool canceledFromSprinting;
        public bool forceSprintDuringState;
        public bool fullRestockOnAssign = true;
        public InterruptPriority interruptPriority = InterruptPriority.Any;
        public bool resetCooldownTimerOnUse;
        public bool isCombatSkill;
        public bool mustKeyPress;
        public bool cancelSprintingOnActivation;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;
        public bool dontAllowPastMaxStocks;
        public string[] keywordTokens;
        public int skillIndex = -1;

        public virtual bool IsReady(GenericSkill skillSlot) => skillSlot.stock >= requiredStock;
        public virtual void OnExecute(GenericSkill skillSlot) { }
        public virtual void OnFixedUpdate(GenericSkill skillSlot) { }
    }

    /// <summary>After graceDuration without firing, while not full, enters reloadState when its machine allows.</summary>
    public class ReloadSkillDef : SkillDef
    {
        public SerializableEntityStateType reloadState;
        public InterruptPriority reloadInterruptPriority;
        public float graceDuration;

        public override void OnExecute(GenericSkill skillSlot) => skillSlot.reloadGraceStopwatch = 0f;

        public override void OnFixedUpdate(GenericSkill skillSlot)
        {
            if (skillSlot.stock >= skillSlot.maxStock)
            {
                skillSlot.reloadGraceStopwatch = 0f;
                return;
            }
            skillSlot.reloadGraceStopwatch += Time.fixedDeltaTime;
            EntityStateMachine machine = skillSlot.stateMachine;
            if (skillSlot.reloadGraceStopwatch >= graceDuration && machine && machine.SetInterruptState(reloadState.Instantiate(), reloadInterruptPriority))
                skillSlot.reloadGraceStopwatch = 0f;
        }
    }

    public class SkillFamily : ScriptableObject
    {
        public struct Variant
        {
            public SkillDef skillDef;
            public UnlockableDef unlockableDef;
            public ViewablesCatalog.Node viewableNode;
        }

        public Variant[] variants = new Variant[0];
        public int defaultVariantIndex;
    }

    public static class SkillCatalog
    {
        public static SkillDef[] allSkillDefs = new SkillDef[0];

        public static void SetSkillDefs(SkillDef[] skillDefs)
        {
            allSkillDefs = skillDefs;
            for (int i = 0; i < skillDefs.Length; i++) skillDefs[i].skillIndex = i;
        }
    }
}

namespace RoR2
{
    public class UnlockableDef : ScriptableObject { }

    public static class ViewablesCatalog
    {
        public class Node
        {
            /// <summary>
            /// Keeps none of its arguments in this stub, unlike the game's node, which stores its
            /// name and links to its parent.
            /// </summary>
            public Node(string name, bool isFolder, Node parent = null) { }
        }
    }

    public class GenericSkill : MonoBehaviour
    {
        public SkillFamily _skillFamily;
        public SkillDef skillDef;
        public int stock;
        public int bonusStockFromBody;
        public float rechargeStopwatch;
        public float reloadGraceStopwatch;

        public SkillFamily skillFamily => _skillFamily;
        public int maxStock => skillDef ? skillDef.baseMaxStock + bonusStockFromBody : 0;
        public bool mustKeyPress => skillDef && skillDef.mustKeyPress;
        public CharacterBody characterBody => GetComponent<CharacterBody>();
        public EntityStateMachine stateMachine => skillDef ? EntityStateMachine.FindByCustomName(gameObject, skillDef.activationStateMachineName) : null;

        private void Awake()
        {
            if (_skillFamily && _skillFamily.variants.Length > 0) SetBaseSkill(_skillFamily.variants[_skillFamily.defaultVariantIndex].skillDef);
        }

        /// <summary>The loadout's choice for this slot.</summary>
        public void SetBaseSkill(SkillDef newSkillDef)
        {
            skillDef = newSkillDef;
            stock = newSkillDef.fullRestockOnAssign ? maxStock : 0;
            rechargeStopwatch = 0f;
            reloadGraceStopwatch = 0f;
        }

        public void SetBonusStockFromBody(int bonus) => bonusStockFromBody = bonus;
        public void DeductStock(int count) => stock = Mathf.Max(0, stock - count);

        public void AddOneStock()
        {
            stock++;
            if (skillDef && skillDef.dontAllowPastMaxStocks) stock = System.Math.Min(stock, maxStock);
        }

        public bool ExecuteIfReady()
        {
            if (!skillDef || !skillDef.IsReady(this)) return false;
            EntityStateMachine machine = stateMachine;
            EntityState state = skillDef.activationState.Instantiate();
            if (state is BaseSkillState skillState) skillState.activatorSkillSlot = this;
            if (!machine || !machine.SetInterruptState(state, skillDef.interruptPriority)) return false;
            DeductStock(skillDef.stockToConsume);
            if (skillDef.resetCooldownTimerOnUse) rechargeStopwatch = 0f;
            skillDef.OnExecute(this);
            return true;
        }

        private void FixedUpdate()
        {
            if (!skillDef) return;
            skillDef.OnFixedUpdate(this);
            // The base interval is used as is in this stub, unlike the game, which scales it by
            // the body's cooldown reductions.
            if (stock >= maxStock || skillDef.rechargeStock <= 0 || skillDef.baseRechargeInterval <= 0f) return;
            rechargeStopwatch += Time.fixedDeltaTime;
            if (rechargeStopwatch < skillDef.baseRechargeInterval) return;
            rechargeStopwatch = 0f;
            stock = System.Math.Min(maxStock, stock + skillDef.rechargeStock);
        }
    }

    public class SkillLocator : MonoBehaviour
    {
        public struct PassiveSkill
        {
            public bool enabled;
            public string skillNameToken;
            public string skillDescriptionToken;
            public Sprite icon;
        }

        public GenericSkill primary, secondary, utility, special;
        public PassiveSkill passiveSkill;
    }
}
