/*
 * Builds the survivor from the game's CommandoBody: CreatePrefab clones the body and puts the
 * bundle's model in place of Commando's, SetupCharacterModel wires that model's renderers,
 * CreateDisplayPrefab copies the model for character select, and RegisterNewSurvivor makes the
 * SurvivorDef. The last three read modelLocator.modelTransform, so they must run after
 * CreatePrefab has set it. CreateDisplayPrefab clones the model as it stands when called, so
 * anything added to the model afterwards is not on the display. Created bodies and SurvivorDefs
 * are only collected in the static lists here for the content pack to register.
 */
using EntityStates;
using R2API;
using RoR2;
using System.Collections.Generic;
using UnityEngine;

namespace TF2SoldierMod.Modules
{
    /// <summary>
    /// Builds the survivor's prefabs and collects everything the content pack registers.
    /// </summary>
    internal static class Prefabs
    {
        /// <summary>
        /// Gets one entry for each CreatePrefab call.
        /// </summary>
        internal static List<GameObject> bodyPrefabs = new List<GameObject>();
        internal static List<GameObject> masterPrefabs = new List<GameObject>();
        internal static List<GameObject> projectilePrefabs = new List<GameObject>();
        /// <summary>
        /// Gets one entry for each RegisterNewSurvivor call.
        /// </summary>
        internal static List<SurvivorDef> survivorDefinitions = new List<SurvivorDef>();

        /// <summary>
        /// Clones the game's CommandoBody, swaps its model for the bundle's model, and gives it the
        /// stats and name from bodyInfo, a hurtbox from the model's MainHurtbox child and the "Slide"
        /// state machine the skills run on.
        /// </summary>
        internal static GameObject CreatePrefab(string modelName, BodyInfo bodyInfo)
        {
            GameObject newPrefab = PrefabAPI.InstantiateClone(LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody"), bodyInfo.bodyName);
            // The false argument leaves the model clone unregistered for networking. It becomes a
            // child of the networked body below.
            GameObject model = PrefabAPI.InstantiateClone(Assets.mainAssetBundle.LoadAsset<GameObject>(modelName), modelName, false);

            ModelLocator modelLocator = newPrefab.GetComponent<ModelLocator>();
            // Commando's model is removed at once, so the locator never points at two models.
            Object.DestroyImmediate(modelLocator.modelTransform.gameObject);
            // worldPositionStays false keeps the model's own local position and rotation under the
            // model base.
            model.transform.SetParent(modelLocator.modelBaseTransform, false);
            // Later calls find the new model through this reference, so it must be set before
            // SetupCharacterModel or CreateDisplayPrefab.
            modelLocator.modelTransform = model.transform;

            CharacterBody body = newPrefab.GetComponent<CharacterBody>();
            body.baseNameToken = bodyInfo.bodyNameToken;
            body.subtitleNameToken = bodyInfo.subtitleNameToken;
            body.portraitIcon = bodyInfo.characterPortrait;
            body.bodyColor = bodyInfo.bodyColor;
            body.defaultCrosshairPrefab = bodyInfo.crosshair;
            body.preferredPodPrefab = bodyInfo.podPrefab;
            body.baseMaxHealth = bodyInfo.maxHealth;
            body.levelMaxHealth = bodyInfo.healthGrowth;
            body.baseRegen = bodyInfo.healthRegen;
            body.baseDamage = bodyInfo.damage;
            body.baseArmor = bodyInfo.armor;
            body.levelArmor = bodyInfo.armorGrowth;
            body.baseJumpCount = bodyInfo.jumpCount;

            // The model must carry a ChildLocator exposing a child named MainHurtbox. If it does
            // not, this line throws.
            HurtBox hurtBox = model.GetComponent<ChildLocator>().FindChild("MainHurtbox").gameObject.AddComponent<HurtBox>();
            // Links the hurtbox to the body's HealthComponent, so hits on the model's collider
            // damage this body.
            hurtBox.healthComponent = newPrefab.GetComponent<HealthComponent>();
            body.mainHurtBox = hurtBox;

            // Each call adds a separate state machine named Slide, which starts in Idle and falls
            // back to Idle.
            EntityStateMachine slide = newPrefab.AddComponent<EntityStateMachine>();
            slide.customName = "Slide";
            slide.initialStateType = new SerializableEntityStateType(typeof(Idle));
            slide.mainStateType = new SerializableEntityStateType(typeof(Idle));

            bodyPrefabs.Add(newPrefab);
            return newPrefab;
        }

        /// <summary>
        /// Renderer infos follow the order of customRendererInfos; a child name the model does not
        /// expose is left out.
        /// </summary>
        internal static void SetupCharacterModel(GameObject prefab, CustomRendererInfo[] customRendererInfos, int mainRendererIndex, ItemDisplayRuleSet itemDisplayRuleSet)
        {
            GameObject model = prefab.GetComponent<ModelLocator>().modelTransform.gameObject;
            ChildLocator childLocator = model.GetComponent<ChildLocator>();
            CharacterModel characterModel = model.GetComponent<CharacterModel>();
            // A CharacterModel already on the bundle's model is reused rather than a second one
            // being added.
            if (!characterModel)
            {
                characterModel = model.AddComponent<CharacterModel>();
            }
            characterModel.body = prefab.GetComponent<CharacterBody>();

            List<CharacterModel.RendererInfo> rendererInfos = new List<CharacterModel.RendererInfo>();
            foreach (CustomRendererInfo info in customRendererInfos)
            {
                // A missing child or a child without a Renderer is skipped, which shifts later
                // entries down. With three infos where the second is missing, the third becomes
                // index 1, and mainRendererIndex counts in that shifted list.
                Transform child = childLocator.FindChild(info.childName);
                Renderer renderer = child ? child.GetComponent<Renderer>() : null;
                if (!renderer) continue;

                rendererInfos.Add(new CharacterModel.RendererInfo
                {
                    renderer = renderer,
                    defaultMaterial = info.material,
                    ignoreOverlays = info.ignoreOverlays
                });
            }
            characterModel.baseRendererInfos = rendererInfos.ToArray();
            // The main renderer must be a SkinnedMeshRenderer. Otherwise the "as" cast leaves
            // mainSkinnedMeshRenderer null. An index beyond the kept renderers throws.
            characterModel.mainSkinnedMeshRenderer = characterModel.baseRendererInfos[mainRendererIndex].renderer as SkinnedMeshRenderer;
            characterModel.itemDisplayRuleSet = itemDisplayRuleSet;
        }

        /// <summary>
        /// The character select screen shows a copy of the body's model.
        /// </summary>
        internal static GameObject CreateDisplayPrefab(string displayName, GameObject prefab)
        {
            // Only the model is cloned, not the body, so the display has no CharacterBody or
            // skills.
            return PrefabAPI.InstantiateClone(prefab.GetComponent<ModelLocator>().modelTransform.gameObject, displayName, false);
        }

        /// <summary>
        /// All four text tokens are TF2SoldierPlugin.TokenPrefix followed by a fixed suffix. A body
        /// named SoldierTF2 gives a SurvivorDef named SoldierTF2Survivor.
        /// </summary>
        internal static void RegisterNewSurvivor(GameObject bodyPrefab, GameObject displayPrefab, Color charColor, float sortPosition, UnlockableDef unlockableDef)
        {
            SurvivorDef survivorDef = ScriptableObject.CreateInstance<SurvivorDef>();
            survivorDef.name = bodyPrefab.name + "Survivor";
            survivorDef.bodyPrefab = bodyPrefab;
            survivorDef.displayPrefab = displayPrefab;
            survivorDef.primaryColor = charColor;
            survivorDef.displayNameToken = TF2SoldierPlugin.TokenPrefix + "NAME";
            survivorDef.descriptionToken = TF2SoldierPlugin.TokenPrefix + "DESCRIPTION";
            survivorDef.outroFlavorToken = TF2SoldierPlugin.TokenPrefix + "OUTRO_FLAVOR";
            survivorDef.mainEndingEscapeFailureFlavorToken = TF2SoldierPlugin.TokenPrefix + "OUTRO_FAILURE";
            survivorDef.desiredSortPosition = sortPosition;
            survivorDef.unlockableDef = unlockableDef;

            survivorDefinitions.Add(survivorDef);
        }

        /// <summary>
        /// Gives the model a HitBoxGroup named groupName holding one HitBox on hitboxTransform.
        /// </summary>
        internal static void SetupHitbox(GameObject prefab, Transform hitboxTransform, string hitboxName)
        {
            // The group goes on the GameObject passed as prefab and the HitBox on hitboxTransform.
            // Each call adds one more group, even when the same prefab is passed again.
            HitBoxGroup hitBoxGroup = prefab.AddComponent<HitBoxGroup>();
            HitBox hitBox = hitboxTransform.gameObject.AddComponent<HitBox>();

            hitBoxGroup.hitBoxes = new HitBox[] { hitBox };
            hitBoxGroup.groupName = hitboxName;
        }
    }
}
