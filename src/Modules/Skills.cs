/*
 * Defines three SkillDef subclasses that refuse to fire while a named state machine on the same
 * body is in certain states. A static helper rebuilds a body prefab's four skill slots with empty
 * families, appends variants to those families, and builds skill definitions. Every family and
 * definition created here is also appended to the static skillFamilies or skillDefs lists.
 * CreateSkillFamilies must run on a prefab before any Add*Skill call for it, since those read the
 * families back through its SkillLocator. The readiness checks look up machines by custom name at
 * call time, so a body without the named machine never blocks a skill.
 */
using EntityStates;
using RoR2;
using RoR2.Skills;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TF2SoldierMod.Modules
{
    /// <summary>
    /// Ready only when the base reload logic allows it and the "Weapon" machine is not in
    /// ShotgunShoot, ReserveShoot, or a subclass of either.
    /// </summary>
    public class SoldierPrimarySkillDef : ReloadSkillDef
    {
        public override bool IsReady(GenericSkill skillSlot)
        {
            return base.IsReady(skillSlot)
                && !Skills.IsMachineInStates(skillSlot, "Weapon", new Type[] {
                    typeof(TF2SoldierMod.SkillStates.ShotgunShoot),
                    typeof(TF2SoldierMod.SkillStates.ReserveShoot)
                });
        }
    }

    /// <summary>
    /// Applies the same Weapon-machine gate as the primary, but on a plain SkillDef with no reload
    /// behaviour.
    /// </summary>
    public class SoldierBazookaSkillDef : SkillDef
    {
        public override bool IsReady(GenericSkill skillSlot)
        {
            return base.IsReady(skillSlot)
                && !Skills.IsMachineInStates(skillSlot, "Weapon", new Type[] {
                    typeof(TF2SoldierMod.SkillStates.ShotgunShoot),
                    typeof(TF2SoldierMod.SkillStates.ReserveShoot)
                });
        }
    }

    /// <summary>
    /// Ready only when the "Slide" machine is idle, in its main state, or in RocketReload; any
    /// other Slide state blocks it.
    /// </summary>
    public class SoldierSecondarySkillDef : ReloadSkillDef
    {
        public override bool IsReady(GenericSkill skillSlot)
        {
            return base.IsReady(skillSlot)
                && !Skills.IsMachineBusy(skillSlot, "Slide", new Type[] { typeof(TF2SoldierMod.SkillStates.TF2Soldier.ReloadStates.RocketReload) });
        }
    }

    static class Skills
	{
		//////////////
		// funcs
		private static EntityStateMachine FindMachine(GenericSkill skillSlot, string machineName)
		{
			// A null slot or a null body yields a null machine, which both checks below treat as
			// not blocking.
			var body = skillSlot ? skillSlot.characterBody : null;
			if (!body) return null;
			return EntityStateMachine.FindByCustomName(body.gameObject, machineName);
		}

		/// <summary>
		/// Returns true if the current state's type equals, or derives from, any listed type. It
		/// returns false when there is no machine, no current state, or an empty list.
		/// </summary>
		internal static bool IsMachineInStates(GenericSkill skillSlot, string machineName, params Type[] states)
		{
			var machine = FindMachine(skillSlot, machineName);
			if (!machine || machine.state == null) return false;

			var current = machine.state.GetType();
			foreach (var t in states)
				if (t.IsAssignableFrom(current)) return true;
			return false;
		}
		/// <summary>
		/// Returns false (not busy) for Idle, for the machine's main state, or for any listed type.
		/// For example, a Slide machine in RocketReload returns false, while one in any unlisted
		/// state returns true.
		/// </summary>
		internal static bool IsMachineBusy(GenericSkill skillSlot, string machineName, params Type[] allowedStates)
		{
			var machine = FindMachine(skillSlot, machineName);
			if (!machine || machine.state == null) return false;

			var current = machine.state.GetType();
			// These are exact type comparisons, so a subclass of Idle or of the main state still
			// counts as busy unless the caller lists it.
			if (current == typeof(EntityStates.Idle) || current == machine.mainStateType.stateType)
				return false;

			// Allow anything the caller explicitly lists as NOT busy
			foreach (var t in allowedStates)
				if (t.IsAssignableFrom(current)) return false;

			return true;
		}


		//////////////
		// skillfamilies
		internal static void CreateSkillFamilies(GameObject targetPrefab)
        {
            // Every GenericSkill on the prefab and its children is destroyed first. Afterwards the
            // prefab root holds exactly the four fresh slots added below.
            foreach (GenericSkill existingSkill in targetPrefab.GetComponentsInChildren<GenericSkill>())
            {
                UnityEngine.Object.DestroyImmediate(existingSkill);
            }
            SkillLocator skillLocator = targetPrefab.GetComponent<SkillLocator>();
            skillLocator.primary = targetPrefab.AddComponent<GenericSkill>();
            // Family names are derived from the prefab name; for example, a prefab named "Foo"
            // gets "FooPrimaryFamily".
            skillLocator.primary._skillFamily = CreateFamily(targetPrefab.name + "PrimaryFamily");
            skillLocator.secondary = targetPrefab.AddComponent<GenericSkill>();
            skillLocator.secondary._skillFamily = CreateFamily(targetPrefab.name + "SecondaryFamily");
            skillLocator.utility = targetPrefab.AddComponent<GenericSkill>();
            skillLocator.utility._skillFamily = CreateFamily(targetPrefab.name + "UtilityFamily");
            skillLocator.special = targetPrefab.AddComponent<GenericSkill>();
            skillLocator.special._skillFamily = CreateFamily(targetPrefab.name + "SpecialFamily");

            // The passive's name and description tokens are set directly to display text rather
            // than to language keys.
            skillLocator.passiveSkill.enabled = true;
            skillLocator.passiveSkill.skillNameToken = "Where Eagles Dare";
            skillLocator.passiveSkill.skillDescriptionToken = "The Soldier is capable of propelling himself away from his rockets by standing within the blast radius, granting <style=cIsUtility>25 armor.</style> He also has Source-like airstrafing, and can conserve horizontal momentum by jumping when hitting the ground.";
            skillLocator.passiveSkill.icon = Assets.mainAssetBundle.LoadAsset<Sprite>("texSoldierPassiveIcon");

        }

		/// <summary>
		/// Holds every family made by CreateFamily, in creation order.
		/// </summary>
		internal static List<SkillFamily> skillFamilies = new List<SkillFamily>();

		private static SkillFamily CreateFamily(string name)
        {
            SkillFamily skillFamily = ScriptableObject.CreateInstance<SkillFamily>();
            skillFamily.name = name;
            // The family starts with no variants; AddSkillToFamily grows the array one entry at a
            // time.
            skillFamily.variants = new SkillFamily.Variant[0];

            skillFamilies.Add(skillFamily);
            return skillFamily;
        }

		private static void AddSkillToFamily(SkillFamily skillFamily, SkillDef skillDef)
		{
			// Each call grows the array by one and writes the new variant into the last slot, so
			// variant order matches call order: the first skill added sits at index 0.
			Array.Resize<SkillFamily.Variant>(ref skillFamily.variants, skillFamily.variants.Length + 1);
			// Variants added here have no unlock requirement. Their viewable node is named after
			// the skill's name token.
			skillFamily.variants[skillFamily.variants.Length - 1] = new SkillFamily.Variant
			{
				skillDef = skillDef,
				unlockableDef = null,
				viewableNode = new ViewablesCatalog.Node(skillDef.skillNameToken, false, null)
			};
		}

        /// <summary>
        /// Reads the slot's family back from the SkillLocator, so CreateSkillFamilies must already
        /// have run on this prefab.
        /// </summary>
        internal static void AddPrimarySkill(GameObject targetPrefab, SkillDef skillDef)
        {
			AddSkillToFamily(targetPrefab.GetComponent<SkillLocator>().primary.skillFamily, skillDef);
        }
        internal static void AddSecondarySkill(GameObject targetPrefab, SkillDef skillDef)
		{
			AddSkillToFamily(targetPrefab.GetComponent<SkillLocator>().secondary.skillFamily, skillDef);
		}
		internal static void AddUtilitySkill(GameObject targetPrefab, SkillDef skillDef)
		{
			AddSkillToFamily(targetPrefab.GetComponent<SkillLocator>().utility.skillFamily, skillDef);
		}

		internal static void AddSpecialSkill(GameObject targetPrefab, SkillDef skillDef)
		{
			AddSkillToFamily(targetPrefab.GetComponent<SkillLocator>().special.skillFamily, skillDef);
		}

		//////////////
		// skilldefs
		internal static SkillDef CreateBazookaSkillDef(
	EntityStates.SerializableEntityStateType state,
	string stateMachine,
	string skillNameToken,
	string skillDescriptionToken,
	Sprite skillIcon,
	bool agile,
	int maxStock,
	int requiredStock,
	bool pastMax,
	string[] keywords)
		{
			// requiredStock is also used as rechargeStock and stockToConsume. With requiredStock 1
			// and maxStock 3, one shot spends one stock and each 1.2-second recharge restores one.
			var def = ScriptableObject.CreateInstance<SoldierBazookaSkillDef>();

			// identity
			def.skillName = skillNameToken;
			// skillName and skillNameToken receive the same string.
			def.skillNameToken = skillNameToken;
			def.skillDescriptionToken = skillDescriptionToken;
			def.icon = skillIcon;

			// execution
			def.activationState = state;
			def.activationStateMachineName = stateMachine;

			// stocks
			def.baseMaxStock = maxStock;
			def.baseRechargeInterval = 1.2f;
			def.beginSkillCooldownOnSkillEnd = false;
			def.canceledFromSprinting = false;
			def.forceSprintDuringState = false;
			def.fullRestockOnAssign = true;
			def.interruptPriority = InterruptPriority.Skill;
			def.resetCooldownTimerOnUse = true;
			def.isCombatSkill = true;
			def.mustKeyPress = false;
			// agile set to true means activating the skill does not cancel sprinting.
			def.cancelSprintingOnActivation = !agile;

			// ammo
			def.rechargeStock = requiredStock;
			def.requiredStock = requiredStock;
			def.stockToConsume = requiredStock;
			// pastMax maps to dontAllowPastMaxStocks, so passing true forbids stock above the
			// maximum.
			def.dontAllowPastMaxStocks = pastMax;

			// keywords
			def.keywordTokens = keywords;

			skillDefs.Add(def);
			return def;
		}

		internal static SkillDef CreateReloadingPrimarySkillDef(
			EntityStates.SerializableEntityStateType state,
			string stateMachine,
			string skillNameToken,
			string skillDescriptionToken,
			Sprite skillIcon,
			bool agile,
			int maxStock,
			int requiredStock,
			bool pastMax,
			string[] keywords)
		{
			// Stock never regenerates on a timer here because rechargeStock is 0. Refills go
			// through the RocketReload state instead, which ReloadSkillDef enters after the
			// graceDuration of 0.92 seconds.
			SoldierPrimarySkillDef skillDef = ScriptableObject.CreateInstance<SoldierPrimarySkillDef>();
			skillDef.skillName = skillNameToken;
			skillDef.skillNameToken = skillNameToken;
			skillDef.skillDescriptionToken = skillDescriptionToken;
			skillDef.icon = skillIcon;

			skillDef.activationState = state;
			skillDef.activationStateMachineName = stateMachine;
			skillDef.baseMaxStock = maxStock;
			skillDef.baseRechargeInterval = 1.2f;
			skillDef.beginSkillCooldownOnSkillEnd = false;
			skillDef.canceledFromSprinting = false;
			skillDef.forceSprintDuringState = false;
			skillDef.fullRestockOnAssign = true;
			skillDef.interruptPriority = InterruptPriority.Skill;
			skillDef.resetCooldownTimerOnUse = true;
			skillDef.isCombatSkill = true;
			skillDef.mustKeyPress = false;
			skillDef.cancelSprintingOnActivation = !agile;
			skillDef.rechargeStock = 0;
			skillDef.requiredStock = requiredStock;
			skillDef.stockToConsume = requiredStock;
			skillDef.dontAllowPastMaxStocks = pastMax;
			skillDef.reloadState = new EntityStates.SerializableEntityStateType(typeof(TF2SoldierMod.SkillStates.TF2Soldier.ReloadStates.RocketReload));
            // Interrupt priority Any lets other states cut the reload short.
            skillDef.reloadInterruptPriority = InterruptPriority.Any;
            skillDef.graceDuration = 0.92f;
            skillDef.keywordTokens = keywords;

            skillDefs.Add(skillDef);
            return skillDef;
        }

        /// <summary>
        /// Copies the shared fields from SkillDefInfo. It does not copy dontAllowPastMaxStocks, so
        /// defs built through Fill keep the SkillDef default for that field.
        /// </summary>
        private static void Fill(SkillDef d, SkillDefInfo info)
        {
            d.skillName = info.skillName;
            d.skillNameToken = info.skillNameToken;
            d.skillDescriptionToken = info.skillDescriptionToken;
            d.icon = info.skillIcon;

            d.activationState = info.activationState;
            d.activationStateMachineName = info.activationStateMachineName;
            d.baseMaxStock = info.baseMaxStock;
            d.baseRechargeInterval = info.baseRechargeInterval;
            d.beginSkillCooldownOnSkillEnd = info.beginSkillCooldownOnSkillEnd;
            d.canceledFromSprinting = info.canceledFromSprinting;
            d.forceSprintDuringState = info.forceSprintDuringState;
            d.fullRestockOnAssign = info.fullRestockOnAssign;
            d.interruptPriority = info.interruptPriority;
            d.resetCooldownTimerOnUse = info.resetCooldownTimerOnUse;
            d.isCombatSkill = info.isCombatSkill;
            d.mustKeyPress = info.mustKeyPress;
            d.cancelSprintingOnActivation = info.cancelSprintingOnActivation;
            d.rechargeStock = info.rechargeStock;
            d.requiredStock = info.requiredStock;
            d.stockToConsume = info.stockToConsume;
            d.keywordTokens = info.keywordTokens;
        }

        internal static SkillDef CreateSkillDef(
            SkillDefInfo info
        )
        {
            // A plain SkillDef with no reload or readiness gating beyond the base class.
            var def = ScriptableObject.CreateInstance<RoR2.Skills.SkillDef>();
            Fill(def, info);

            skillDefs.Add(def);
            return def;
        }

        internal static SkillDef CreateReloadingSecondarySkillDef(
            SkillDefInfo info
            )
        {
            var def = ScriptableObject.CreateInstance<SoldierSecondarySkillDef>();
            // After Fill, rechargeStock is forced to 0 whatever info says. ShotgunReload is used
            // as the reload state, with a one-second grace period.
            Fill(def, info);

            // Reload-specific overrides
            def.rechargeStock = 0;
            def.reloadState = new EntityStates.SerializableEntityStateType(typeof(TF2SoldierMod.SkillStates.TF2Soldier.ReloadStates.ShotgunReload));
            def.reloadInterruptPriority = InterruptPriority.Any;
            def.graceDuration = 1;

            skillDefs.Add(def);
            return def;
        }

        /// <summary>
        /// Receives every def built by the four creator methods above.
        /// </summary>
        internal static List<SkillDef> skillDefs = new List<SkillDef>();
    }
}
