using BepInEx.Configuration;
using EntityStates;
using RoR2;
using System;
using UnityEngine;

namespace TF2SoldierMod.Modules.Survivors
{
    /// <summary>
    /// Shared survivor setup: a subclass describes its body, renderers and skills, and this builds the
    /// body prefab, its display and its SurvivorDef when the character is enabled in the config.
    /// </summary>
    internal abstract class SurvivorBase
    {
        internal static SurvivorBase instance;

        internal abstract GameObject bodyPrefab { get; set; }
        internal abstract GameObject displayPrefab { get; set; }
        internal abstract ConfigEntry<bool> characterEnabled { get; set; }
        internal abstract UnlockableDef characterUnlockableDef { get; set; }
        internal abstract int mainRendererIndex { get; set; }
        internal abstract ItemDisplayRuleSet itemDisplayRuleSet { get; set; }
        internal abstract CustomRendererInfo[] customRendererInfos { get; set; }

        internal abstract string bodyName { get; set; }
        internal abstract float sortPosition { get; set; }
        internal abstract Type characterMainState { get; set; }
        internal abstract BodyInfo bodyInfo { get; set; }

        /// <summary>
        /// The character is built only when its config entry, [bodyName] Enabled, is true.
        /// </summary>
        internal virtual void Initialize()
        {
            instance = this;

            characterEnabled = Config.CharacterEnableConfig(bodyName);

            if (characterEnabled.Value)
            {
                InitializeCharacter();
            }
        }

        internal virtual void InitializeCharacter()
        {
            bodyPrefab = Prefabs.CreatePrefab("mdl" + bodyName, bodyInfo);
            EntityStateMachine.FindByCustomName(bodyPrefab, "Body").mainStateType = new SerializableEntityStateType(characterMainState);

            itemDisplayRuleSet = ScriptableObject.CreateInstance<ItemDisplayRuleSet>();
            Prefabs.SetupCharacterModel(bodyPrefab, customRendererInfos, mainRendererIndex, itemDisplayRuleSet);

            // The display is named bodyName + "Display", which the CharacterModel Awake hook looks for.
            displayPrefab = Prefabs.CreateDisplayPrefab(bodyName + "Display", bodyPrefab);

            Prefabs.RegisterNewSurvivor(bodyPrefab, displayPrefab, bodyInfo.bodyColor, sortPosition, characterUnlockableDef);

            InitializeHitboxes();
            InitializeSkills();
            InitializeSkins();
        }

        internal abstract void InitializeHitboxes();

        internal abstract void InitializeSkills();

        internal abstract void InitializeSkins();

        internal abstract void SetItemDisplays();
    }
}
