// Stand-in for the game's content loading and catalogs (RoR2.ContentManagement.*, BuffCatalog,
// BodyCatalog, SurvivorCatalog, Language, the game's own buffs and items, HG.ReadOnlyArray). Not the real
// game: it collects the content pack providers, runs their steps, indexes what they give and announces it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RoR2.ContentManagement;
using RoR2.Skills;
using UnityEngine;

namespace HG
{
    /// <summary>
    /// Builds the catalogs the mod reads. ContentManager.LoadContent gathers providers through
    /// collectContentPackProviders and drives each provider's coroutine steps synchronously. It
    /// then gives buffs, sound events, effects and skills their indices, fills the body and
    /// survivor lists, and fires onContentPacksAssigned. The game's own eight buffs come first in
    /// BuffCatalog, so a mod's first buff gets index 8.
    /// </summary>
    public struct ReadOnlyArray<T> : IEnumerable<T>
    {
        private readonly T[] array;

        public ReadOnlyArray(T[] array) { this.array = array; }

        public int Length => array.Length;
        public T this[int index] => array[index];
        public IEnumerator<T> GetEnumerator() => ((IEnumerable<T>)array).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => array.GetEnumerator();
    }
}

namespace HG.BlendableTypes
{
    /// <summary>Nothing here is called; the namespace exists for the mod's using directive.</summary>
    internal static class NamespaceMarker { }
}

namespace RoR2.CharacterAI
{
    /// <summary>Nothing here is called; the namespace exists for the mod's using directive.</summary>
    internal static class NamespaceMarker { }
}

namespace RoR2
{
    public class EliteDef : ScriptableObject { }

    public enum BuffIndex { None = -1 }

    public class BuffDef : ScriptableObject
    {
        public BuffIndex buffIndex = BuffIndex.None;
        public Color buffColor;
        public bool canStack;
        public bool isDebuff;
        public bool isCooldown;
        public EliteDef eliteDef;
        public Sprite iconSprite;

        public static BuffDef Make(string name, bool canStack = false, bool isDebuff = false, bool isCooldown = false, bool elite = false)
        {
            var buffDef = CreateInstance<BuffDef>();
            buffDef.name = name;
            buffDef.canStack = canStack;
            buffDef.isDebuff = isDebuff;
            buffDef.isCooldown = isCooldown;
            buffDef.eliteDef = elite ? CreateInstance<EliteDef>() : null;
            return buffDef;
        }
    }

    public static class BuffCatalog
    {
        private static BuffDef[] buffDefs = new BuffDef[0];
        public static BuffIndex[] eliteBuffIndices = new BuffIndex[0];

        public static int buffCount => buffDefs.Length;

        public static void SetBuffDefs(BuffDef[] newBuffDefs)
        {
            buffDefs = newBuffDefs;
            for (int i = 0; i < buffDefs.Length; i++) buffDefs[i].buffIndex = (BuffIndex)i;
            eliteBuffIndices = buffDefs.Where(b => b.eliteDef).Select(b => b.buffIndex).ToArray();
        }

        public static BuffDef GetBuffDef(BuffIndex buffIndex) => buffIndex >= 0 && (int)buffIndex < buffDefs.Length ? buffDefs[(int)buffIndex] : null;

        public static BuffIndex FindBuffIndex(string name) => buffDefs.FirstOrDefault(b => b.name == name)?.buffIndex ?? BuffIndex.None;
    }

    /// <summary>The game's own buffs and items that the mod names.</summary>
    public static class RoR2Content
    {
        public static class Buffs
        {
            public static readonly BuffDef BanditSkull = BuffDef.Make("BanditSkull", canStack: true);
            public static readonly BuffDef DeathMark = BuffDef.Make("DeathMark", isDebuff: true);
            public static readonly BuffDef Slow50 = BuffDef.Make("Slow50", isDebuff: true);
            public static readonly BuffDef AffixRed = BuffDef.Make("AffixRed", elite: true);
            public static readonly BuffDef AffixBlue = BuffDef.Make("AffixBlue", elite: true);
        }
    }

    public static class DLC1Content
    {
        public static class Buffs
        {
            public static readonly BuffDef EliteVoid = BuffDef.Make("EliteVoid", elite: true);
            public static readonly BuffDef BearVoidReady = BuffDef.Make("BearVoidReady");
            public static readonly BuffDef BearVoidCooldown = BuffDef.Make("BearVoidCooldown", canStack: true, isCooldown: true);
        }

        public static class Items
        {
            public static readonly ItemDef MoreMissile = MakeItem("MoreMissile");
            public static readonly ItemDef BearVoid = MakeItem("BearVoid");

            private static ItemDef MakeItem(string name)
            {
                var itemDef = ScriptableObject.CreateInstance<ItemDef>();
                itemDef.name = name;
                return itemDef;
            }
        }
    }

    public static class ItemCatalog
    {
        /// <summary>
        /// Only these two items can be found in this stub, unlike the game's catalog of every item.
        /// </summary>
        public static ItemDef FindItemDef(string name) => new[] { DLC1Content.Items.MoreMissile, DLC1Content.Items.BearVoid }.FirstOrDefault(i => i.name == name);
    }

    public class SurvivorDef : ScriptableObject
    {
        public GameObject bodyPrefab;
        public GameObject displayPrefab;
        public UnlockableDef unlockableDef;
        public string displayNameToken;
        public string descriptionToken;
        public string outroFlavorToken;
        public string mainEndingEscapeFailureFlavorToken;
        public float desiredSortPosition;
        public Color primaryColor;
        public string cachedName;
    }

    public static class SurvivorCatalog
    {
        public static SurvivorDef[] allSurvivorDefs = new SurvivorDef[0];
    }

    public static class BodyCatalog
    {
        public static GameObject[] bodyPrefabs = new GameObject[0];

        public static GameObject FindBodyPrefab(string name) => bodyPrefabs.FirstOrDefault(b => b.name == name);
    }

    public static class Language
    {
        public static readonly Dictionary<string, string> strings = new Dictionary<string, string>();

        public static string GetString(string token) => token != null && strings.TryGetValue(token, out string text) ? text : token;
    }
}

namespace RoR2.ContentManagement
{
    public class NamedAssetCollection<T> : IEnumerable<T>
    {
        private readonly List<T> items = new List<T>();

        public int Length => items.Count;
        public T this[int index] => items[index];
        public void Add(T[] newItems) => items.AddRange(newItems);
        public IEnumerator<T> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class ContentPack
    {
        public string identifier;
        public NamedAssetCollection<GameObject> bodyPrefabs = new NamedAssetCollection<GameObject>();
        public NamedAssetCollection<GameObject> masterPrefabs = new NamedAssetCollection<GameObject>();
        public NamedAssetCollection<GameObject> projectilePrefabs = new NamedAssetCollection<GameObject>();
        public NamedAssetCollection<BuffDef> buffDefs = new NamedAssetCollection<BuffDef>();
        public NamedAssetCollection<EffectDef> effectDefs = new NamedAssetCollection<EffectDef>();
        public NamedAssetCollection<Type> entityStateTypes = new NamedAssetCollection<Type>();
        public NamedAssetCollection<NetworkSoundEventDef> networkSoundEventDefs = new NamedAssetCollection<NetworkSoundEventDef>();
        public NamedAssetCollection<SkillDef> skillDefs = new NamedAssetCollection<SkillDef>();
        public NamedAssetCollection<SkillFamily> skillFamilies = new NamedAssetCollection<SkillFamily>();
        public NamedAssetCollection<SurvivorDef> survivorDefs = new NamedAssetCollection<SurvivorDef>();

        public static void Copy(ContentPack from, ContentPack to)
        {
            to.identifier = from.identifier;
            to.bodyPrefabs.Add(from.bodyPrefabs.ToArray());
            to.masterPrefabs.Add(from.masterPrefabs.ToArray());
            to.projectilePrefabs.Add(from.projectilePrefabs.ToArray());
            to.buffDefs.Add(from.buffDefs.ToArray());
            to.effectDefs.Add(from.effectDefs.ToArray());
            to.entityStateTypes.Add(from.entityStateTypes.ToArray());
            to.networkSoundEventDefs.Add(from.networkSoundEventDefs.ToArray());
            to.skillDefs.Add(from.skillDefs.ToArray());
            to.skillFamilies.Add(from.skillFamilies.ToArray());
            to.survivorDefs.Add(from.survivorDefs.ToArray());
        }
    }

    /// <summary>A loaded pack, as the game hands it on.</summary>
    public readonly struct ReadOnlyContentPack
    {
        public readonly ContentPack contentPack;

        public ReadOnlyContentPack(ContentPack contentPack) { this.contentPack = contentPack; }

        public string identifier => contentPack.identifier;
    }

    public class ContentPackLoadArgs
    {
        public float progress;

        public void ReportProgress(float value) => progress = value;
    }

    public class LoadStaticContentAsyncArgs : ContentPackLoadArgs { }

    public class GetContentPackAsyncArgs : ContentPackLoadArgs
    {
        public ContentPack output = new ContentPack();
    }

    public class FinalizeAsyncArgs : ContentPackLoadArgs { }

    public interface IContentPackProvider
    {
        string identifier { get; }
        IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args);
        IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args);
        IEnumerator FinalizeAsync(FinalizeAsyncArgs args);
    }

    public static class ContentManager
    {
        public delegate void AddContentPackProviderDelegate(IContentPackProvider contentPackProvider);
        public delegate void CollectContentPackProvidersDelegate(AddContentPackProviderDelegate addContentPackProvider);

        public static event CollectContentPackProvidersDelegate collectContentPackProviders;
        public static event Action<HG.ReadOnlyArray<ReadOnlyContentPack>> onContentPacksAssigned;

        public static ReadOnlyContentPack[] allLoadedContentPacks = new ReadOnlyContentPack[0];

        /// <summary>
        /// The game's load: collect the providers, run each one's steps to the end, give the catalogs
        /// their indices, then announce the packs.
        /// </summary>
        public static void LoadContent()
        {
            var providers = new List<IContentPackProvider>();
            collectContentPackProviders?.Invoke(providers.Add);
            var packs = new List<ContentPack>();
            foreach (IContentPackProvider provider in providers)
            {
                var generate = new GetContentPackAsyncArgs();
                Run(provider.LoadStaticContentAsync(new LoadStaticContentAsyncArgs()));
                Run(provider.GenerateContentPackAsync(generate));
                Run(provider.FinalizeAsync(new FinalizeAsyncArgs()));
                packs.Add(generate.output);
            }
            var gameBuffs = new[]
            {
                RoR2Content.Buffs.BanditSkull, RoR2Content.Buffs.DeathMark, RoR2Content.Buffs.Slow50, RoR2Content.Buffs.AffixRed,
                RoR2Content.Buffs.AffixBlue, DLC1Content.Buffs.EliteVoid, DLC1Content.Buffs.BearVoidReady, DLC1Content.Buffs.BearVoidCooldown,
            };
            BuffCatalog.SetBuffDefs(gameBuffs.Concat(packs.SelectMany(p => p.buffDefs)).ToArray());
            NetworkSoundEventCatalog.SetNetworkSoundEventDefs(packs.SelectMany(p => p.networkSoundEventDefs).ToArray());
            EffectCatalog.SetEffectDefs(packs.SelectMany(p => p.effectDefs).ToArray());
            SkillCatalog.SetSkillDefs(packs.SelectMany(p => p.skillDefs).ToArray());
            // Only Commando's body joins the packs' bodies here, and survivors come only from the
            // packs; the game's catalogs list all of its own bodies and survivors.
            BodyCatalog.bodyPrefabs = new[] { LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody") }.Concat(packs.SelectMany(p => p.bodyPrefabs)).ToArray();
            SurvivorCatalog.allSurvivorDefs = packs.SelectMany(p => p.survivorDefs).ToArray();
            foreach (SurvivorDef survivorDef in SurvivorCatalog.allSurvivorDefs) survivorDef.cachedName = survivorDef.name;
            allLoadedContentPacks = packs.Select(p => new ReadOnlyContentPack(p)).ToArray();
            onContentPacksAssigned?.Invoke(new HG.ReadOnlyArray<ReadOnlyContentPack>(allLoadedContentPacks));
        }

        private static void Run(IEnumerator steps)
        {
            while (steps.MoveNext())
                if (steps.Current is IEnumerator inner) Run(inner);
        }
    }
}
