/*
 * Loads the mod's embedded asset bundle and sound bank from the assembly's manifest resources,
 * then builds effect prefabs and collects their EffectDefs and NetworkSoundEventDefs in static
 * lists for registration elsewhere. Initialize runs the steps in a fixed order: fetch the shader,
 * open the bundle and cache its asset names, add the sound bank, then populate the effects.
 * LoadEffect relies on that cached name list. The icon, shader and material helpers read the same
 * static bundle and shader fields, so they depend on Initialize having run.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using RoR2;
using System.IO;
using R2API;
using UnityEngine.Networking;

namespace TF2SoldierMod.Modules
{
    internal static class Assets
    {
        /// <summary>
        /// Opened at most once from the embedded resource, because LoadAssetBundle checks for null
        /// first; other modules such as Buffs load their sprites from it too.
        /// </summary>
        internal static AssetBundle mainAssetBundle;

        /// <summary>
        /// Filled by CreateNetworkSoundEventDef; this class only collects the definitions and does
        /// not register them itself.
        /// </summary>
        internal static List<NetworkSoundEventDef> networkSoundEventDefs = new List<NetworkSoundEventDef>();

        /// <summary>
        /// Filled by AddNewEffectDef for both the bundle effects and the built stomp effect.
        /// </summary>
        internal static  List<EffectDef> effectDefs = new List<EffectDef>();

        internal static GameObject rocketExplosionEffect;

        internal static GameObject rocketJumperExplosionEffect;

        internal static GameObject airStrikeExplosionEffect;

        internal static GameObject stompShakeEffect;

        internal static GameObject meleeHitEffect;

        /// <summary>
        /// Null until Initialize has run; ConvertAllRenderersToHopooShader assigns it to every
        /// renderer it converts.
        /// </summary>
        internal static Shader hotpoo;

        /// <summary>
        /// Cached lazily by the first CreateMaterial call and reused as the template for every
        /// later material.
        /// </summary>
        internal static Material commandoMat;

        internal static void Initialize()
        {
            hotpoo = LegacyResourcesAPI.Load<Shader>("Shaders/Deferred/HGStandard");

            // The bundle has to be open before PopulateAssets, which returns early without it and
            // checks effect names against the list filled here.
            LoadAssetBundle();

            LoadSoundbank();

            PopulateAssets();
        }

        internal static void LoadAssetBundle()
        {
            // A second call keeps the existing bundle but still refreshes assetNames below.
            if (mainAssetBundle == null)
            {
                using (var assetStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("TF2SoldierMod.soldierassets"))
                {
                    mainAssetBundle = AssetBundle.LoadFromStream(assetStream);
                }
            }

            // Unity returns these names in lowercase, which is why LoadEffect lowercases the name
            // it searches for.
            assetNames = mainAssetBundle.GetAllAssetNames();
        }

        internal static void LoadSoundbank()
        {
            using (Stream manifestResourceStream = Assembly.GetExecutingAssembly().GetManifestResourceStream("TF2SoldierMod.TF2SoldierModSFX.bnk"))
            {
                // The buffer is sized to the full stream length, so the whole bank is passed to
                // SoundAPI in one array.
                byte[] bankBytes = new byte[manifestResourceStream.Length];
                manifestResourceStream.Read(bankBytes, 0, bankBytes.Length);
                SoundAPI.SoundBanks.Add(bankBytes);
            }
        }

        internal static void PopulateAssets()
        {
            if (!mainAssetBundle)
            {
                Debug.LogError("There is no AssetBundle to load assets from.");
                return;
            }
            
            // LoadEffect returns null for a name missing from the bundle, so any of these fields
            // can end up null.
            rocketExplosionEffect = LoadEffect("RocketExplosionEffect", "RocketExplodeSound");
            rocketJumperExplosionEffect = LoadEffect("RocketJumperExplosionEffect", "RocketJumperExplodeSound");
            airStrikeExplosionEffect = LoadEffect("AirStrikeExplosionEffect", "RocketExplodeSound");
            // Only the rocket explosion gets a camera shake; the null check skips it when that
            // effect failed to load.
            if (rocketExplosionEffect)
            {
                AddShake(rocketExplosionEffect, 0f, 50f);
            }

            stompShakeEffect = CreateStompShakeEffect();

            // Taken from the base game's resources, so it gets no EffectDef in effectDefs.
            meleeHitEffect = LegacyResourcesAPI.Load<GameObject>("Prefabs/Effects/OmniEffect/OmniImpactVFX");


        }
        /// <summary>
        /// Adds a ShakeEmitter that fires when the object starts, with amplitude fading over time
        /// on a 40 Hz wave of amplitude 1; the radius is not scaled by the object's local scale.
        /// </summary>
        private static void AddShake(GameObject effect, float duration, float radius)
        {
            ShakeEmitter shakeEmitter = effect.AddComponent<ShakeEmitter>();
            shakeEmitter.shakeOnStart = true;
            shakeEmitter.amplitudeTimeDecay = true;
            shakeEmitter.duration = duration;
            shakeEmitter.radius = radius;
            shakeEmitter.scaleShakeRadiusWithLocalScale = false;
            shakeEmitter.wave = new Wave
            {
                amplitude = 1f,
                frequency = 40f,
                cycleOffset = 0f
            };

        }
        /// <summary>
        /// Builds the stomp effect in code on a temporary GameObject: a 1 second lifetime and a 0.4
        /// second shake reaching 100 units. The object is then cloned into a prefab with PrefabAPI
        /// without network registration. The temporary object is destroyed, and only the clone is
        /// kept and given an EffectDef.
        /// </summary>
        private static GameObject CreateStompShakeEffect()
        {
            var newStompShakeEffect = new GameObject("SoldierStompShakeEffect");
            newStompShakeEffect.AddComponent<DestroyOnTimer>().duration = 1;
            newStompShakeEffect.AddComponent<NetworkIdentity>();
            newStompShakeEffect.AddComponent<VFXAttributes>().vfxPriority = VFXAttributes.VFXPriority.Always;
            var effect = newStompShakeEffect.AddComponent<EffectComponent>();
            effect.effectIndex = EffectIndex.Invalid;
            effect.applyScale = false;
            effect.positionAtReferencedTransform = true;
            AddShake(newStompShakeEffect, 0.4f, 100);

            var effectPrefab = PrefabAPI.InstantiateClone(newStompShakeEffect, "SoldierStompShakeEffect",false);

            UnityEngine.Object.Destroy(newStompShakeEffect);
            AddNewEffectDef(effectPrefab);
            return effectPrefab;

        }
        /// <summary>
        /// Creates the definition with the name "nse" plus the event name (for example "Fire"
        /// becomes "nseFire") and records it in networkSoundEventDefs.
        /// </summary>
        internal static NetworkSoundEventDef CreateNetworkSoundEventDef(string eventName)
        {
            NetworkSoundEventDef networkSoundEventDef = ScriptableObject.CreateInstance<NetworkSoundEventDef>();
            networkSoundEventDef.name = "nse" + eventName;
            networkSoundEventDef.eventName = eventName;
            networkSoundEventDefs.Add(networkSoundEventDef);
            return networkSoundEventDef;
        }

        internal static void ConvertAllRenderersToHopooShader(GameObject objectToConvert)
        {
            if (!objectToConvert) return;

            // Reading renderer.material gives each renderer its own material instance, so the
            // shared material is left unchanged; GetComponentsInChildren without arguments skips
            // inactive children.
            foreach (MeshRenderer renderer in objectToConvert.GetComponentsInChildren<MeshRenderer>())
            {
                if (renderer && renderer.material)
                {
                    renderer.material.shader = hotpoo;
                }
            }
            foreach (SkinnedMeshRenderer renderer in objectToConvert.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                if (renderer && renderer.material)
                {
                    renderer.material.shader = hotpoo;
                }
            }
        }

        internal static Texture LoadCharacterIcon(string characterName)
        {
            // The asset name is built as "tex" + name + "Icon"; for example "Soldier" looks up
            // "texSoldierIcon".
            return mainAssetBundle.LoadAsset<Texture>("tex" + characterName + "Icon");
        }

        internal static GameObject LoadCrosshair(string crosshairName)
        {
            GameObject crosshair = LegacyResourcesAPI.Load<GameObject>("Prefabs/Crosshair/" + crosshairName + "Crosshair");
            // Any crosshair name that is not found falls back to the standard crosshair, so the
            // result is non-null as long as that prefab exists.
            if (!crosshair) crosshair = LegacyResourcesAPI.Load<GameObject>("Prefabs/Crosshair/StandardCrosshair");
            return crosshair;
        }

        /// <summary>
        /// Stays empty until LoadAssetBundle runs, and while it is empty every LoadEffect call
        /// fails its name check.
        /// </summary>
        private static string[] assetNames = new string[0];

        private static GameObject LoadEffect(string resourceName, string soundName)
        {
            bool effectFound = false;
            for(int i = 0; i < assetNames.Length; i++)
            {
                // This is a substring test on the lowercased name, so it matches any asset path
                // that contains the name.
                if (assetNames[i].Contains(resourceName.ToLower()))
                {
                    effectFound = true;
                    break;
                }
            }

            if (!effectFound)
            {
                Debug.LogError("Failed to load effect: " + resourceName + " because it does not exist in the AssetBundle");
                return null;
            }
            // Components are added directly to the prefab loaded from the bundle, so each spawned
            // instance carries them.
            GameObject newEffect = mainAssetBundle.LoadAsset<GameObject>(resourceName);

            // Each spawned explosion removes itself after 12 seconds.
            newEffect.AddComponent<DestroyOnTimer>().duration = 12;
            newEffect.AddComponent<NetworkIdentity>();
            newEffect.AddComponent<VFXAttributes>().vfxPriority = VFXAttributes.VFXPriority.Always;
            var effect = newEffect.AddComponent<EffectComponent>();
            effect.effectIndex = EffectIndex.Invalid;
            effect.applyScale = false;
            // The effect is placed at the referenced transform but not parented to it, so it stays
            // where it spawned.
            effect.parentToReferencedTransform = false;
            effect.positionAtReferencedTransform = true;
            effect.soundName = soundName;

            AddNewEffectDef(newEffect, soundName);

            return newEffect;
        }

        /// <summary>
        /// Copies the prefab's name, EffectComponent and VFXAttributes into a new EffectDef; the
        /// stomp effect passes no sound, so its spawn sound name is the empty default.
        /// </summary>
        private static void AddNewEffectDef(GameObject effectPrefab, string soundName = "")
        {

            EffectDef effectDef = new EffectDef();
            effectDef.prefab = effectPrefab;
            effectDef.prefabEffectComponent = effectPrefab.GetComponent<EffectComponent>();
            effectDef.prefabName = effectPrefab.name;
            effectDef.prefabVfxAttributes = effectPrefab.GetComponent<VFXAttributes>();
            effectDef.spawnSoundEventName = soundName;
            effectDefs.Add(effectDef);
        }
        /// <summary>
        /// Clones a material taken from the base game's CommandoBody prefab and copies in the
        /// bundle material's color, main texture and emission map, together with the given emission
        /// color, emission power and normal strength. When the bundle has no material with that
        /// name, the method returns the cached template itself rather than the clone.
        /// </summary>
        public static Material CreateMaterial(string materialName, float emission, Color emissionColor, float normalStrength)
        {
            if (!commandoMat)
            {
                commandoMat = LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody").GetComponentInChildren<CharacterModel>().baseRendererInfos[0].defaultMaterial;
            }
            Material mat = Object.Instantiate<Material>(commandoMat);
            Material tempMat = mainAssetBundle.LoadAsset<Material>(materialName);

            if (!tempMat)
            {
                Debug.LogError("Failed to load material: " + materialName + " - Check to see that the name in your Unity project matches the one in this code");
                return commandoMat;
            }

            mat.name = materialName;
            mat.SetColor("_Color", tempMat.GetColor("_Color"));
            mat.SetTexture("_MainTex", tempMat.GetTexture("_MainTex"));
            mat.SetColor("_EmColor", emissionColor);
            mat.SetFloat("_EmPower", emission);
            mat.SetTexture("_EmTex", tempMat.GetTexture("_EmissionMap"));
            mat.SetFloat("_NormalStrength", normalStrength);

            return mat;
        }
        public static Material CreateMaterial(string materialName)
        {
            // Defaults to no emission, white emission color and zero normal strength.
            return CreateMaterial(materialName, 0f, Color.white, 0f);
        }
    }
}
