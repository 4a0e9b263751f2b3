/*
 * Defines the Soldier survivor by overriding the SurvivorBase setup methods. Initialize creates
 * the materials and pairs each with a model child name. InitializeCharacter tunes the camera and
 * attaches SoldierBodyController to the body prefab. Two hitbox groups are registered, and the
 * four skill families are filled from SkillDefInfo objects whose localization keys are TokenPrefix
 * plus a slot and weapon name, the same keys Tokens registers text for. Skins are built from the
 * model's base renderer infos, with a BLU copy that swaps one material, and the body's stats come
 * from the bodyInfo property initializer.
 */
using BepInEx.Configuration;
using EntityStates;
using UnityEngine;
using RoR2;
using System;
using System.Collections.Generic;
using R2API;
using UnityEngine.Networking;
using TF2SoldierMod.SkillStates;
using UnityEngine.AddressableAssets;
using System.Linq;
using System.Runtime.CompilerServices;
using RoR2.Skills;
using R2API.Networking.Interfaces;
using HG;
using RoR2.ContentManagement;
using TF2SoldierMod.Modules;
using TF2SoldierMod.Components;

namespace TF2SoldierMod.Modules.Survivors
{
	internal class Soldier : SurvivorBase
	{
		/// <summary>
		/// Static materials, one per model part; Initialize writes them and overwrites them if it
		/// runs again.
		/// </summary>
		internal static Material soldierMat;
		internal static Material rocketLauncherMat;
		internal static Material bazookaMat;
		internal static Material airStrikeMat;
		internal static Material rocketJumperMat;
		internal static Material shotgunMat;
		internal static Material reserveMat;
		internal static Material shovelMat;
		internal static Material katanaMat;
		internal static Material whipMat;
		internal static Material conchPackMat;
		internal static Material baseJumperMat;
		internal static Material buffMat;
		internal static Material battalionMat;

		internal override GameObject bodyPrefab { get; set; }
		internal override GameObject displayPrefab { get; set; }
		internal override ConfigEntry<bool> characterEnabled { get; set; }
		internal override UnlockableDef characterUnlockableDef { get; set; }
		internal override int mainRendererIndex { get; set; }
		internal override ItemDisplayRuleSet itemDisplayRuleSet { get; set; }
		internal override CustomRendererInfo[] customRendererInfos { get; set; }

		internal override void Initialize()
		{
			// Every material must exist before customRendererInfos is built below, because the
			// initializer copies the field values at that moment and would otherwise store null.
			soldierMat = Assets.CreateMaterial("soldier_red_full");
			rocketLauncherMat = Assets.CreateMaterial("w_rocketlauncher01");
			bazookaMat = Assets.CreateMaterial("c_dumpster_device");
			airStrikeMat = Assets.CreateMaterial("c_atom_launcher");
			rocketJumperMat = Assets.CreateMaterial("c_rocketjumper");
			shotgunMat = Assets.CreateMaterial("w_shotgun");
			reserveMat = Assets.CreateMaterial("c_army_shotgun");
			shovelMat = Assets.CreateMaterial("c_etool");
			katanaMat = Assets.CreateMaterial("c_shogun_katana_soldier");
			whipMat = Assets.CreateMaterial("c_riding_crop");
			conchPackMat = Assets.CreateMaterial("c_shogun_warpack_RED");
			baseJumperMat = Assets.CreateMaterial("c_paratrooper_pack");
			buffMat = Assets.CreateMaterial("c_buff_pack");
			battalionMat = Assets.CreateMaterial("c_battalion_pack");

			// Fourteen entries, one per material field above, each pairing a model child name with
			// its material; the child names have to match the model asset.
			customRendererInfos = new CustomRendererInfo[]
			{
				new CustomRendererInfo
				{
					childName = "soldier_model",
					material = soldierMat
				},
				new CustomRendererInfo
				{
					childName = "ConcherorPackModel",
					material = conchPackMat
				},
				new CustomRendererInfo
				{
					childName = "BuffPackModel",
					material = buffMat
				},
				new CustomRendererInfo
				{
					childName = "BattalionPackModel",
					material = battalionMat
				},
				new CustomRendererInfo
				{
					childName = "BaseJumperPackModel",
					material = baseJumperMat
				},
				new CustomRendererInfo
				{
					childName = "MarketGardenerModel",
					material = shovelMat
				},
				new CustomRendererInfo
				{
					childName = "ZatoichiModel",
					material = katanaMat
				},
				new CustomRendererInfo
				{
					childName = "WhipModel",
					material = whipMat
				},
				new CustomRendererInfo
				{
					childName = "ShotgunModel",
					material = shotgunMat
				},
				new CustomRendererInfo
				{
					childName = "ReserveShooterModel",
					material = reserveMat
				},
				new CustomRendererInfo
				{
					childName = "RocketLauncherModel",
					material = rocketLauncherMat
				},
				new CustomRendererInfo
				{
					childName = "RocketJumperModel",
					material = rocketJumperMat
				},
				new CustomRendererInfo
				{
					childName = "AirStrikeModel",
					material = airStrikeMat
				},
				new CustomRendererInfo
				{
					childName = "BeggarsBazookaModel",
					material = bazookaMat
				}
			};
			// The base call comes last, so the materials and customRendererInfos are already set
			// when the base implementation runs.
			base.Initialize();
		}

		internal override void InitializeCharacter()
		{
			// The base call runs first; if bodyPrefab is then null or a destroyed Unity object,
			// the camera and controller setup is skipped.
			base.InitializeCharacter();

			if (!bodyPrefab) return;

			// The prefab must carry a CameraTargetParams; without one, the cameraParams assignment
			// below throws a NullReferenceException.
			CameraTargetParams ctp = bodyPrefab.GetComponent<CameraTargetParams>();
			// A new CharacterCameraParams instance is created at runtime, so the values below
			// change no other body's camera asset.
			CharacterCameraParams camParams = ScriptableObject.CreateInstance<CharacterCameraParams>();

			// Params
			camParams.data.maxPitch = 90f;
			// Pitch limits of -90 and 90 degrees let the view reach straight down and straight up.
			camParams.data.minPitch = -90f;
			camParams.data.wallCushion = 0.1f;
			camParams.data.pivotVerticalOffset = 1.37f;
			// The camera sits 10 units straight behind the pivot, with no sideways or vertical
			// shift, and pivotVerticalOffset raises the pivot itself by 1.37 units.
			camParams.data.idealLocalCameraPos = new Vector3(0, 0, -10f);

			ctp.cameraParams = camParams;

			// Add controller
			bodyPrefab.AddComponent<SoldierBodyController>();
		}

		/// <summary>
		/// The ChildLocator's own GameObject is used as the model root. The children ShovelHitbox
		/// and KatanaHitbox must exist in that locator, or FindChild has nothing to turn into the
		/// Shovel and Katana groups.
		/// </summary>
		internal override void InitializeHitboxes()
		{
			//hitboxes
			var childLocator = bodyPrefab.GetComponentInChildren<ChildLocator>();
			var model = childLocator.gameObject;
			Prefabs.SetupHitbox(model, childLocator.FindChild("ShovelHitbox"), "Shovel");
			Prefabs.SetupHitbox(model, childLocator.FindChild("KatanaHitbox"), "Katana");
		}

		internal override void InitializeSkills()
		{
			// CreateSkillFamilies runs first so the families exist for the Add calls below.
			// Primaries, banners and melee skills run on the Slide state machine, while both
			// shotguns, Mantreads and the parachute run on Weapon, so a skill on one machine can
			// be active while one on the other runs.
			Skills.CreateSkillFamilies(bodyPrefab);

			// Every token key is prefix plus a name such as PRIMARY_ROCKET_NAME, and
			// Tokens.AddTokens registers text under the same keys, so renaming one side alone
			// leaves a raw key in the UI. Mantreads sets baseMaxStock 0 and requiredStock 1000, so
			// its stock can never reach the requirement and it cannot be activated as a skill,
			// which fits its passive-only keyword.
			string prefix = TF2SoldierPlugin.TokenPrefix;

			// R
			Skills.AddPrimarySkill(bodyPrefab, Skills.CreateReloadingPrimarySkillDef(
				new SerializableEntityStateType(typeof(RocketLauncher)),
				"Slide",
				prefix + "PRIMARY_ROCKET_NAME",
				prefix + "PRIMARY_ROCKET_DESCRIPTION",
				Assets.mainAssetBundle.LoadAsset<Sprite>("texRocketLauncherIcon"),
				true, 4, 1, true,
				new[] { "KEYWORD_AGILE", "KEYWORD_ROCKETJUMP", "KEYWORD_SELFDAMAGE" }));

			// Beggar's Bazooka
			Skills.AddPrimarySkill(bodyPrefab, Skills.CreateBazookaSkillDef(
				new SerializableEntityStateType(typeof(BeggarsBazookaChargeUp)),
				"Slide",
				prefix + "PRIMARY_BAZOOKA_NAME",
				prefix + "PRIMARY_BAZOOKA_DESCRIPTION",
				Assets.mainAssetBundle.LoadAsset<Sprite>("texBeggarsBazookaIcon"),
				true, 3, 0, false,
				new[] { "KEYWORD_AGILE", "KEYWORD_ROCKETJUMP", "KEYWORD_SELFDAMAGE", "KEYWORD_LOADING" }));

			// R - Alt
			Skills.AddPrimarySkill(bodyPrefab, Skills.CreateReloadingPrimarySkillDef(
				new SerializableEntityStateType(typeof(RocketJumper)),
				"Slide",
				prefix + "PRIMARY_JUMPER_NAME",
				prefix + "PRIMARY_JUMPER_DESCRIPTION",
				Assets.mainAssetBundle.LoadAsset<Sprite>("texRocketJumperIcon"),
				true, 4, 1, true,
				new[] { "KEYWORD_AGILE", "KEYWORD_ROCKETJUMP" }));

			// Air Strike
			Skills.AddPrimarySkill(bodyPrefab, Skills.CreateReloadingPrimarySkillDef(
				new SerializableEntityStateType(typeof(AirStrike)),
				"Slide",
				prefix + "PRIMARY_AIRSTRIKE_NAME",
				prefix + "PRIMARY_AIRSTRIKE_DESCRIPTION",
				Assets.mainAssetBundle.LoadAsset<Sprite>("texAirStrikeIcon"),
				true, 4, 1, false,
				new[] { "KEYWORD_AGILE", "KEYWORD_ROCKETJUMP", "KEYWORD_SELFDAMAGE" }));

			// Z
			Skills.AddSecondarySkill(bodyPrefab, Skills.CreateReloadingSecondarySkillDef(new SkillDefInfo
			{
				skillName = prefix + "SECONDARY_SHOTGUN_NAME",
				skillNameToken = prefix + "SECONDARY_SHOTGUN_NAME",
				skillDescriptionToken = prefix + "SECONDARY_SHOTGUN_DESCRIPTION",
				skillIcon = Assets.mainAssetBundle.LoadAsset<Sprite>("texShotgunIcon"),
				activationState = new SerializableEntityStateType(typeof(ShotgunShoot)),
				activationStateMachineName = "Weapon",

				baseMaxStock = 6,
				baseRechargeInterval = 1f,
				beginSkillCooldownOnSkillEnd = true,
				canceledFromSprinting = false,
				forceSprintDuringState = false,
				fullRestockOnAssign = true,
				interruptPriority = InterruptPriority.Skill,
				resetCooldownTimerOnUse = true,
				isCombatSkill = true,
				mustKeyPress = false,
				cancelSprintingOnActivation = false,
				rechargeStock = 1,
				requiredStock = 1,
				stockToConsume = 1,
				keywordTokens = new string[] { "KEYWORD_AGILE" }
			}));

			// Reserve Shooter
			Skills.AddSecondarySkill(bodyPrefab, Skills.CreateReloadingSecondarySkillDef(new SkillDefInfo
			{
				skillName = prefix + "SECONDARY_RESERVE_SHOOTER_NAME",
				skillNameToken = prefix + "SECONDARY_RESERVE_SHOOTER_NAME",
				skillDescriptionToken = prefix + "SECONDARY_RESERVE_SHOOTER_DESCRIPTION",
				skillIcon = Assets.mainAssetBundle.LoadAsset<Sprite>("texReserveShooterIcon"),
				activationState = new SerializableEntityStateType(typeof(ReserveShoot)),
				activationStateMachineName = "Weapon",

				baseMaxStock = 4,
				baseRechargeInterval = 1f,
				beginSkillCooldownOnSkillEnd = false,
				canceledFromSprinting = false,
				forceSprintDuringState = false,
				fullRestockOnAssign = true,
				interruptPriority = InterruptPriority.Skill,
				resetCooldownTimerOnUse = true,
				isCombatSkill = true,
				mustKeyPress = false,
				cancelSprintingOnActivation = false,
				rechargeStock = 1,
				requiredStock = 1,
				stockToConsume = 1,
				keywordTokens = new string[] { "KEYWORD_AGILE", "KEYWORD_MINICRIT" }
			}));

			// Mantreads
			Skills.AddSecondarySkill(bodyPrefab, Skills.CreateSkillDef(new SkillDefInfo
			{
				skillName = prefix + "SECONDARY_MANNTREADS_NAME",
				skillNameToken = prefix + "SECONDARY_MANNTREADS_NAME",
				skillDescriptionToken = prefix + "SECONDARY_MANNTREADS_DESCRIPTION",
				skillIcon = Assets.mainAssetBundle.LoadAsset<Sprite>("texMannTreadsIcon"),
				activationState = new SerializableEntityStateType(typeof(Manntreads)),
				activationStateMachineName = "Weapon",
				baseMaxStock = 0,
				baseRechargeInterval = 2.2f,
				beginSkillCooldownOnSkillEnd = false,
				canceledFromSprinting = false,
				forceSprintDuringState = false, 
				fullRestockOnAssign = true,
				interruptPriority = InterruptPriority.Skill,
				resetCooldownTimerOnUse = true,
				isCombatSkill = true, 
				mustKeyPress = false,
				cancelSprintingOnActivation = false,
				rechargeStock = 0,
				requiredStock = 1000,
				stockToConsume = 1,
				keywordTokens = new string[] { "KEYWORD_PASSIVEONLY" }
			}));

			// V
			Skills.AddUtilitySkill(bodyPrefab, Skills.CreateSkillDef(BannerInfo(prefix, "CONCH", typeof(SkillStates.Banners.DeployConchBanner), "texConcherorIcon", 45f, null)));
			// The banners differ only in key, state, icon, cooldown and keywords. Conch recharges
			// in 45 s and passes null keywords, Buff Banner recharges in 35 s and Battalion in 40
			// s.
			Skills.AddUtilitySkill(bodyPrefab, Skills.CreateSkillDef(BannerInfo(prefix, "BUFFBANNER", typeof(SkillStates.Banners.DeployBuffBanner), "texBuffBannerIcon", 35f, new string[] { "KEYWORD_MINICRIT" })));
			Skills.AddUtilitySkill(bodyPrefab, Skills.CreateSkillDef(BannerInfo(prefix, "BATTALION", typeof(SkillStates.Banners.DeployBattalionBanner), "texBattalionIcon", 40f, new string[] { "KEYWORD_DEATHRESIST" })));

			// requiredStock and stockToConsume are both 0, so the toggle can fire whenever it is
			// pressed regardless of stock. mustKeyPress requires a fresh press each time, so
			// holding the key does not flip the parachute repeatedly.
			Skills.AddUtilitySkill(bodyPrefab, Skills.CreateSkillDef(new SkillDefInfo
			{
				skillName = prefix + "UTILITY_CHUTE_TOGGLE_NAME",
				skillNameToken = prefix + "UTILITY_CHUTE_TOGGLE_NAME",
				skillDescriptionToken = prefix + "UTILITY_CHUTE_TOGGLE_DESCRIPTION",
				skillIcon = Assets.mainAssetBundle.LoadAsset<Sprite>("texBaseJumperIcon"),

				activationState = new SerializableEntityStateType(typeof(ParachuteToggle)),
				activationStateMachineName = "Weapon",

				baseMaxStock = 1,
				baseRechargeInterval = 0.2f,
				beginSkillCooldownOnSkillEnd = false,
				canceledFromSprinting = false,
				forceSprintDuringState = false,
				fullRestockOnAssign = true,
				interruptPriority = InterruptPriority.PrioritySkill,
				resetCooldownTimerOnUse = false,
				isCombatSkill = false,
				mustKeyPress = true, 
				cancelSprintingOnActivation = false, 
				rechargeStock = 1, 
				requiredStock = 0,
				stockToConsume = 0
			}));

			// X
			Skills.AddSpecialSkill(bodyPrefab, Skills.CreateSkillDef(MeleeInfo(prefix, "SHOVEL", typeof(MarketGardener), "texMarketGardenerIcon", null)));
			// All three melee specials share MeleeInfo's fixed 1.2 s cooldown and differ only in
			// key, state, icon and keywords; the shovel passes null keywords.
			Skills.AddSpecialSkill(bodyPrefab, Skills.CreateSkillDef(MeleeInfo(prefix, "WHIP", typeof(DisciplinaryAction), "texWhipIcon", new string[] { "KEYWORD_MOTIVATE" })));
			Skills.AddSpecialSkill(bodyPrefab, Skills.CreateSkillDef(MeleeInfo(prefix, "KATANA", typeof(Zatoichi), "texZatoichiIcon", new string[] { "KEYWORD_OVERHEAL", "KEYWORD_DUELING" })));
		}

		/// <summary>
		/// Builds a utility skill whose tokens are prefix + UTILITY_{name}_NAME and _DESCRIPTION;
		/// for example, name BUFFBANNER gives prefix + UTILITY_BUFFBANNER_NAME, the key Tokens
		/// registers. One stock is consumed per use and refilled after cooldown seconds.
		/// mustKeyPress means holding the key does not deploy again once the skill is ready.
		/// </summary>
		private static SkillDefInfo BannerInfo(string prefix, string name, Type state, string icon, float cooldown, string[] keywords)
		{
			return new SkillDefInfo
			{
				skillName = prefix + $"UTILITY_{name}_NAME",
				skillNameToken = prefix + $"UTILITY_{name}_NAME",
				skillDescriptionToken = prefix + $"UTILITY_{name}_DESCRIPTION",
				skillIcon = Assets.mainAssetBundle.LoadAsset<Sprite>(icon),

				activationState = new SerializableEntityStateType(state),
				activationStateMachineName = "Slide",

				baseMaxStock = 1,
				baseRechargeInterval = cooldown,
				beginSkillCooldownOnSkillEnd = false,
				canceledFromSprinting = false,
				forceSprintDuringState = false,
				fullRestockOnAssign = true,
				interruptPriority = InterruptPriority.PrioritySkill,
				resetCooldownTimerOnUse = false,
				isCombatSkill = false,
				mustKeyPress = true,
				cancelSprintingOnActivation = false,
				rechargeStock = 1,
				requiredStock = 1,
				stockToConsume = 1,
				keywordTokens = keywords
			};
		}

		/// <summary>
		/// Same layout as BannerInfo, but with SPECIAL_{name} keys and a fixed 1.2 s cooldown
		/// instead of a parameter. Unlike the banners, it marks the skill as a combat skill and
		/// cancels sprinting on activation.
		/// </summary>
		private static SkillDefInfo MeleeInfo(string prefix, string name, Type state, string icon, string[] keywords)
		{
			return new SkillDefInfo
			{
				skillName = prefix + $"SPECIAL_{name}_NAME",
				skillNameToken = prefix + $"SPECIAL_{name}_NAME",
				skillDescriptionToken = prefix + $"SPECIAL_{name}_DESCRIPTION",
				skillIcon = Assets.mainAssetBundle.LoadAsset<Sprite>(icon),

				activationState = new SerializableEntityStateType(state),
				activationStateMachineName = "Slide",

				baseMaxStock = 1,
				baseRechargeInterval = 1.2f,
				beginSkillCooldownOnSkillEnd = false,
				canceledFromSprinting = false,
				forceSprintDuringState = false,
				fullRestockOnAssign = true,
				interruptPriority = InterruptPriority.PrioritySkill,
				resetCooldownTimerOnUse = false,
				isCombatSkill = true,
				mustKeyPress = true, 
				cancelSprintingOnActivation = true, 
				rechargeStock = 1, 
				requiredStock = 1,
				stockToConsume = 1,
				keywordTokens = keywords
			};
		}

		/// <summary>
		/// Adds a ModelSkinController to the model and gives it two skins: the default skin uses
		/// baseRendererInfos unchanged, and the BLU skin uses a modified copy.
		/// </summary>
		internal override void InitializeSkins()
		{
			// Reaches the model through ModelLocator.modelTransform; its CharacterModel must
			// already hold baseRendererInfos, because both skins are built from that array.
			GameObject model = bodyPrefab.GetComponentInChildren<ModelLocator>().modelTransform.gameObject;
			CharacterModel characterModel = model.GetComponent<CharacterModel>();

			ModelSkinController skinController = model.AddComponent<ModelSkinController>();
			CharacterModel.RendererInfo[] rendererInfos = characterModel.baseRendererInfos;

			List<SkinDef> skins = new List<SkinDef>();

			#region default
			// The skin name keys are written out in full rather than built from TokenPrefix, so
			// they resolve only if they equal TokenPrefix plus DEFAULT_SKIN_NAME and BLU_SKIN_NAME
			// as registered in Tokens.
			skins.Add(Skins.CreateSkinDef("SYTAVIO_SOLDIERTF2_BODY_DEFAULT_SKIN_NAME",
				Assets.mainAssetBundle.LoadAsset<Sprite>("texSoldierREDPortraitIcon"),
				rendererInfos,
				model));
			#endregion

			#region BLU
			Material bluMat = Assets.CreateMaterial("soldier_blu_full");

			// CharacterModel.RendererInfo is a struct, so CopyTo gives BLU its own values, and
			// editing index 0 below leaves the default skin's array untouched.
			CharacterModel.RendererInfo[] bluRendererInfos = new CharacterModel.RendererInfo[rendererInfos.Length];
			rendererInfos.CopyTo(bluRendererInfos, 0);

			// Only the first renderer gets a new material; every other renderer in the BLU skin
			// keeps the default materials.
			bluRendererInfos[0].defaultMaterial = bluMat;

			skins.Add(Skins.CreateSkinDef("SYTAVIO_SOLDIERTF2_BODY_BLU_SKIN_NAME",
				Assets.mainAssetBundle.LoadAsset<Sprite>("texSoldierBLUPortraitIcon"),
				bluRendererInfos,
				model));
			#endregion

			// The skins are stored in the order they were added, so the default skin is index 0
			// and BLU is index 1.
			skinController.skins = skins.ToArray();
		}

		internal override void SetItemDisplays()
		{
			// The rule group array is empty, so this set places no item displays on the model.
			// GenerateRuntimeValues is called after the assignment so its runtime data reflects
			// that array.
			itemDisplayRuleSet.keyAssetRuleGroups = new ItemDisplayRuleSet.KeyAssetRuleGroup[]
			{
			};

			itemDisplayRuleSet.GenerateRuntimeValues();
		}

		#region general stats
		internal override string bodyName { get; set; } = "SoldierTF2";

		internal override float sortPosition { get; set; } = 100f;

		// Body
		internal override Type characterMainState { get; set; } = typeof(EntityStates.GenericCharacterMain);

		/// <summary>
		/// Property initializers run when a Soldier is constructed, so the icon, crosshair and pod
		/// loads happen then and need their assets available at that point. Health grows linearly
		/// per level: 200 at level 1, 233 at level 2 and 530 at level 11.
		/// </summary>
		internal override BodyInfo bodyInfo { get; set; } = new BodyInfo
		{
			armor = 0f,
			armorGrowth = 0f,
			bodyName = "TF2SollyBody",
			bodyNameToken = "SYTAVIO_SOLDIERTF2_BODY_NAME",

			bodyColor = Color.grey,
			characterPortrait = Assets.LoadCharacterIcon("Soldier"),
			crosshair = Assets.LoadCrosshair("Standard"),
			damage = 12f,

			healthGrowth = 33f,
			healthRegen = 1.5f,
			jumpCount = 1,
			maxHealth = 200f,

			subtitleNameToken = "SYTAVIO_SOLDIERTF2_BODY_SUBTITLE",

			podPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/NetworkedObjects/SurvivorPod"),
		};

		#endregion
	}
}
