// Stand-in for the game's character model parts (RoR2.CharacterModel, ItemDisplayRuleSet,
// ModelSkinController, SkinDef). Not the real game: renderers get their materials from the renderer
// infos and skins; item displays are only held as rules, nothing is drawn.
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;

namespace RoR2
{
    public class CharacterModel : MonoBehaviour
    {
        public struct RendererInfo
        {
            public Renderer renderer;
            public Material defaultMaterial;
            public bool ignoreOverlays;
        }

        public CharacterBody body;
        public RendererInfo[] baseRendererInfos = new RendererInfo[0];
        public SkinnedMeshRenderer mainSkinnedMeshRenderer;
        public ItemDisplayRuleSet itemDisplayRuleSet;

        private void Awake() => On.RoR2.CharacterModel.Chain_Awake(AwakeOrig)(this);

        /// <summary>Each renderer shows its default material.</summary>
        private static void AwakeOrig(CharacterModel self)
        {
            foreach (RendererInfo info in self.baseRendererInfos)
                if (info.renderer) info.renderer.sharedMaterial = info.defaultMaterial;
        }
    }

    public struct ItemDisplayRule
    {
        public GameObject followerPrefab;
        public string childName;
    }

    public struct DisplayRuleGroup
    {
        public ItemDisplayRule[] rules;
    }

    public class ItemDisplayRuleSet : ScriptableObject
    {
        public struct KeyAssetRuleGroup
        {
            public Object keyAsset;
            public DisplayRuleGroup displayRuleGroup;
        }

        public KeyAssetRuleGroup[] keyAssetRuleGroups = new KeyAssetRuleGroup[0];
        /// <summary>The rules by key asset, built by GenerateRuntimeValues; null before.</summary>
        public Dictionary<Object, DisplayRuleGroup> runtimeRuleGroups;

        public void GenerateRuntimeValues() =>
            runtimeRuleGroups = keyAssetRuleGroups.Where(g => g.keyAsset).ToDictionary(g => g.keyAsset, g => g.displayRuleGroup);
    }

    public class SkinDef : ScriptableObject
    {
        public struct GameObjectActivation { }
        public struct MeshReplacement { }
        public struct ProjectileGhostReplacement { }
        public struct MinionSkinReplacement { }

        public SkinDef[] baseSkins;
        public Sprite icon;
        public string nameToken;
        public UnlockableDef unlockableDef;
        public GameObject rootObject;
        public CharacterModel.RendererInfo[] rendererInfos;
        public GameObjectActivation[] gameObjectActivations;
        public MeshReplacement[] meshReplacements;
        public ProjectileGhostReplacement[] projectileGhostReplacements;
        public MinionSkinReplacement[] minionSkinReplacements;

        /// <summary>
        /// Puts the skin's materials on a model made from rootObject: each renderer of rootObject is found
        /// in the model by its path, and the model's CharacterModel takes the same renderer infos.
        /// </summary>
        public void Apply(GameObject model)
        {
            var infos = rendererInfos.Select(info =>
            {
                Transform found = FindByPath(model.transform, PathOf(info.renderer.transform));
                info.renderer = found ? found.GetComponent<Renderer>() : null;
                if (info.renderer) info.renderer.sharedMaterial = info.defaultMaterial;
                return info;
            }).ToArray();
            CharacterModel characterModel = model.GetComponent<CharacterModel>();
            if (characterModel) characterModel.baseRendererInfos = infos;
            EventLog.Write($"{model.name} skin {nameToken}");
        }

        private string PathOf(Transform transform)
        {
            var names = new List<string>();
            for (Transform t = transform; t && t != rootObject.transform; t = t.parent) names.Insert(0, t.name);
            return string.Join("/", names);
        }

        private static Transform FindByPath(Transform root, string path) => path.Length == 0 ? root : root.Find(path);
    }

    public class ModelSkinController : MonoBehaviour
    {
        public SkinDef[] skins = new SkinDef[0];

        public void ApplySkin(int skinIndex) => skins[skinIndex].Apply(gameObject);
    }
}
