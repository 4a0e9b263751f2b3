/*
 * Plain data holder for one skill's settings: tokens, icon, entity state and state machine, stock
 * and recharge values, and sprint and interrupt behaviour. It has no logic, and any field left
 * unset keeps its C# default of null, zero or false.
 */
using RoR2;
using RoR2.Skills;
using EntityStates;
using UnityEngine;
namespace TF2SoldierMod.Modules
{
    internal class SkillDefInfo
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public Sprite skillIcon;

        /// <summary>
        /// The state entered when the skill fires, run on the state machine named by
        /// activationStateMachineName.
        /// </summary>
        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public int baseMaxStock;
        public float baseRechargeInterval;

        public bool beginSkillCooldownOnSkillEnd;
        public bool canceledFromSprinting;
        public bool forceSprintDuringState;
        public bool fullRestockOnAssign;
        public InterruptPriority interruptPriority;

        public bool resetCooldownTimerOnUse;
        public bool isCombatSkill;
        public bool mustKeyPress;
        public bool cancelSprintingOnActivation;

        public int rechargeStock;
        public int requiredStock;
        public int stockToConsume;

        public string[] keywordTokens;
    }
}
