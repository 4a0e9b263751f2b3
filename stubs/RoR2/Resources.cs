// Stand-in for the game's resources (RoR2.LegacyResourcesAPI and the addressable assets the mod names).
// Not the real game: blank placeholder prefabs holding just the components the mod reads, with the base
// values of ../shared/STANDIN.md (CommandoBody: move speed 7, acceleration 80, jump power 15, one jump,
// crit 1, attack speed 1, mass 100).
using System;
using System.Collections.Generic;
using EntityStates;
using KinematicCharacterController;
using RoR2.Projectile;
using RoR2.Skills;
using UnityEngine;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

namespace RoR2
{
    public static class LegacyResourcesAPI
    {
        private static readonly Dictionary<string, Func<Object>> makers = new Dictionary<string, Func<Object>>
        {
            ["Shaders/Deferred/HGStandard"] = () => new Shader { name = "HGStandard" },
            ["Prefabs/CharacterBodies/CommandoBody"] = MakeCommandoBody,
            ["Prefabs/Projectiles/CommandoGrenadeProjectile"] = MakeGrenade,
            ["Prefabs/NetworkedObjects/WarbannerWard"] = MakeWarbannerWard,
            ["Prefabs/NetworkedObjects/SurvivorPod"] = () => GameObject.CreatePrefab("SurvivorPod"),
            ["Prefabs/Crosshair/StandardCrosshair"] = () => GameObject.CreatePrefab("StandardCrosshair"),
            ["Prefabs/Effects/OmniEffect/OmniImpactVFX"] = () => MakeEffect("OmniImpactVFX"),
            ["Prefabs/Effects/Tracers/TracerGoldGat"] = () => MakeEffect("TracerGoldGat"),
            ["Prefabs/Effects/MuzzleFlashes/MuzzleflashPistol"] = () => MakeEffect("MuzzleflashPistol"),
            ["Prefabs/Effects/ImpactEffects/HitsparkCommando"] = () => MakeEffect("HitsparkCommando"),
            ["RoR2/Junk/Common/bdBodyArmor.asset"] = () => MakeIconBuff("bdBodyArmor"),
            ["RoR2/Base/SprintOutOfCombat/bdWhipBoost.asset"] = () => MakeIconBuff("bdWhipBoost"),
        };

        private static readonly Dictionary<string, Object> loaded = new Dictionary<string, Object>();

        /// <summary>The same asset on every call for a path; null for a path the game doesn't have.</summary>
        public static T Load<T>(string path) where T : Object
        {
            if (!loaded.TryGetValue(path, out Object asset) && makers.TryGetValue(path, out Func<Object> make))
                loaded[path] = asset = make();
            return asset as T;
        }

        private static GameObject MakeEffect(string name)
        {
            GameObject effect = GameObject.CreatePrefab(name);
            effect.AddComponent<EffectComponent>();
            return effect;
        }

        private static BuffDef MakeIconBuff(string name)
        {
            BuffDef buffDef = BuffDef.Make(name);
            buffDef.iconSprite = new Sprite { name = "tex" + name };
            return buffDef;
        }

        private static GameObject Child(GameObject parent, string name, Vector3 localPosition)
        {
            GameObject child = GameObject.CreatePrefab(name);
            child.transform.SetParent(parent.transform, false);
            child.transform.localPosition = localPosition;
            return child;
        }

        private static GameObject MakeCommandoBody()
        {
            GameObject body = GameObject.CreatePrefab("CommandoBody");
            CharacterBody characterBody = body.AddComponent<CharacterBody>();
            characterBody.baseNameToken = "COMMANDO_BODY_NAME";
            characterBody.baseMaxHealth = 110f;
            characterBody.levelMaxHealth = 33f;
            characterBody.baseRegen = 1f;
            characterBody.baseDamage = 12f;
            characterBody.levelDamage = 2.4f;
            characterBody.baseMoveSpeed = 7f;
            characterBody.baseAcceleration = 80f;
            characterBody.baseJumpPower = 15f;
            characterBody.baseJumpCount = 1;
            characterBody.baseCrit = 1f;
            characterBody.baseAttackSpeed = 1f;
            body.AddComponent<InputBankTest>();
            body.AddComponent<TeamComponent>();
            SkillLocator skillLocator = body.AddComponent<SkillLocator>();
            // Each slot gets one skill that enters Idle with default stock and no recharge, so
            // using it fires nothing, unlike Commando's real skills, which have firing states and
            // cooldowns.
            skillLocator.primary = CommandoSkill(body, "CommandoPrimary");
            skillLocator.secondary = CommandoSkill(body, "CommandoSecondary");
            skillLocator.utility = CommandoSkill(body, "CommandoUtility");
            skillLocator.special = CommandoSkill(body, "CommandoSpecial");
            AddMachine(body, "Body", typeof(GenericCharacterMain));
            AddMachine(body, "Weapon", typeof(Idle));
            body.AddComponent<CharacterMotor>().mass = 100f;
            body.AddComponent<KinematicCharacterMotor>();
            body.AddComponent<HealthComponent>();
            body.AddComponent<CameraTargetParams>();
            body.AddComponent<NetworkIdentity>();

            GameObject modelBase = Child(body, "ModelBase", Vector3.zero);
            GameObject model = Child(modelBase, "mdlCommandoDualies", Vector3.zero);
            model.AddComponent<Animator>();
            model.AddComponent<ChildLocator>();
            Renderer renderer = Child(model, "CommandoMesh", Vector3.zero).AddComponent<SkinnedMeshRenderer>();
            GameObject hurtBoxObject = Child(model, "HurtBox", new Vector3(0f, 1f, 0f));
            hurtBoxObject.AddComponent<SphereCollider>().radius = 0.8f;
            HurtBox hurtBox = hurtBoxObject.AddComponent<HurtBox>();
            hurtBox.healthComponent = body.GetComponent<HealthComponent>();
            characterBody.mainHurtBox = hurtBox;

            CharacterModel characterModel = model.AddComponent<CharacterModel>();
            characterModel.body = characterBody;
            characterModel.baseRendererInfos = new[] { new CharacterModel.RendererInfo { renderer = renderer, defaultMaterial = new Material { name = "matCommandoDualies" } } };
            characterModel.itemDisplayRuleSet = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
            characterModel.itemDisplayRuleSet.keyAssetRuleGroups = new[] { DisplayRule(DLC1Content.Items.MoreMissile, "DisplayMoreMissile"), DisplayRule(DLC1Content.Items.BearVoid, "DisplayBearVoid") };

            ModelLocator modelLocator = body.AddComponent<ModelLocator>();
            modelLocator.modelTransform = model.transform;
            modelLocator.modelBaseTransform = modelBase.transform;
            return body;
        }

        private static ItemDisplayRuleSet.KeyAssetRuleGroup DisplayRule(ItemDef item, string displayName) => new ItemDisplayRuleSet.KeyAssetRuleGroup
        {
            keyAsset = item,
            displayRuleGroup = new DisplayRuleGroup { rules = new[] { new ItemDisplayRule { followerPrefab = GameObject.CreatePrefab(displayName), childName = "Chest" } } },
        };

        private static GenericSkill CommandoSkill(GameObject body, string name)
        {
            var skillDef = ScriptableObject.CreateInstance<SkillDef>();
            skillDef.name = skillDef.skillNameToken = name;
            skillDef.activationState = new SerializableEntityStateType(typeof(Idle));
            skillDef.activationStateMachineName = "Weapon";
            var family = ScriptableObject.CreateInstance<SkillFamily>();
            family.variants = new[] { new SkillFamily.Variant { skillDef = skillDef } };
            GenericSkill skill = body.AddComponent<GenericSkill>();
            skill._skillFamily = family;
            return skill;
        }

        private static void AddMachine(GameObject body, string name, Type mainState)
        {
            EntityStateMachine machine = body.AddComponent<EntityStateMachine>();
            machine.customName = name;
            machine.initialStateType = machine.mainStateType = new SerializableEntityStateType(mainState);
        }

        private static GameObject MakeGrenade()
        {
            GameObject grenade = GameObject.CreatePrefab("CommandoGrenadeProjectile");
            grenade.AddComponent<ProjectileController>().ghostPrefab = GameObject.CreatePrefab("CommandoGrenadeGhost");
            grenade.AddComponent<ProjectileDamage>();
            grenade.AddComponent<TeamFilter>();
            grenade.AddComponent<Rigidbody>();
            grenade.AddComponent<ProjectileSimple>().desiredForwardSpeed = 40f;
            grenade.AddComponent<SphereCollider>();
            grenade.AddComponent<ApplyTorqueOnStart>();
            grenade.AddComponent<NetworkIdentity>();
            ProjectileImpactExplosion explosion = grenade.AddComponent<ProjectileImpactExplosion>();
            explosion.blastRadius = 11f;
            explosion.blastDamageCoefficient = 1f;
            explosion.lifetime = 10f;
            return grenade;
        }

        private static GameObject MakeWarbannerWard()
        {
            GameObject ward = GameObject.CreatePrefab("WarbannerWard");
            ward.AddComponent<NetworkIdentity>();
            ward.AddComponent<TeamFilter>();
            // No buff is set on the ward here, unlike the game's Warbanner ward, which grants the
            // Warbanner buff.
            BuffWard buffWard = ward.AddComponent<BuffWard>();
            buffWard.radius = 15f;
            buffWard.interval = 0.5f;
            buffWard.buffDuration = 1.5f;
            Child(ward, "mdlWarbanner", Vector3.zero).AddComponent<MeshRenderer>();
            return ward;
        }
    }
}
